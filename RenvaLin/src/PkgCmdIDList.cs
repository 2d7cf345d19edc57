/*
 * Defines one integer command identifier, written in hexadecimal, as a shared constant.
 */
namespace RenvaLin
{
    internal static class PkgCmdIDList
    {
        public const int cmdidMyGraph = 0x2002;
    }
}
