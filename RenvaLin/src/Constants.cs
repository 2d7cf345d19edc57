using System;
using System.IO;

namespace RenvaLin
{
    class Constants {
        public static String USER_HOME_RAW = Environment.GetEnvironmentVariable("USERPROFILE");
        public static String USER_HOME;
        public static String APP_SETTINGS_DIR;

        /// <summary>
        /// TORDAZA_HOME takes priority over USERPROFILE; the settings directory is ".ynp" under
        /// the chosen home.
        /// </summary>
        static Constants() {
            String homeVar = Environment.GetEnvironmentVariable("TORDAZA_HOME");
            if (String.IsNullOrEmpty(homeVar)) {
                homeVar = USER_HOME_RAW;
            }
            USER_HOME = homeVar;
            APP_SETTINGS_DIR = Path.Combine(USER_HOME, ".ynp");        
        }
    }
}
