/*
 * Shares the package and command-set identifiers as static members.
 */
using System;

namespace RenvaLin
{
    internal static class GuidsList
    {
        public const string PackageGuidString = "7614ca39-37a9-4751-b5d8-1147f8a3111b";
        /// <summary>
        /// Readonly rather than const, because a Guid cannot be a compile-time constant.
        /// </summary>
        public static readonly Guid guidMenuAndCommandsCmdSet =
                                                                  new Guid("{19492BCB-32B3-4EC3-8826-D67CD5526653}");
    }
}
