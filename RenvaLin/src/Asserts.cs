/*
 * Argument checks that log the exception before throwing it: notNull throws ArgumentNullException
 * on null, and assertTrue throws ArgumentException on false.
 */
using System;

namespace RenvaLin
{
    class Asserts {
        public static void notNull(Object obj) {
            if (obj == null) {
                ArgumentNullException e = new ArgumentNullException("value cannot be null");
                Logger.log(e);
                throw e;
            }
        }

        public static void assertTrue(bool b)  {
            if (!b) {
                ArgumentException e = new ArgumentException("assertion failed");
                Logger.log(e);
                throw e;
            }
        }
    }
}
