/*
 * Appends timestamped lines to vs-plugin.log in the log folder under the settings directory, each
 * tagged with the plugin version and the calling type's name; the static constructor creates that
 * folder first. Exceptions are logged as type, message and stack trace.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace RenvaLin
{
    class Logger {
        static Logger() {
            DirectoryInfo dir = new DirectoryInfo(Constants.APP_SETTINGS_DIR);
            dir.CreateSubdirectory(LOG_DIR_NAME);
        }

        private const String LOG_DIR_NAME = "log";
        private const String LOG_FILE_NAME = "vs-plugin.log";
        private const String version = "TordaZa.VSPlugin.2016.2.45.0";

        public static void log(Exception e) {
            log(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
        }

        public static void log(String msg)
        {
            String text = "[" + version + "] " + DateTime.Now + " " + getCallerName() + ": " + msg + "\n";
            File.AppendAllText(Constants.APP_SETTINGS_DIR + "\\" + LOG_DIR_NAME + "\\" + LOG_FILE_NAME, text);
        }

        /// <summary>
        /// Frame 0 is this method. The walk skips every Logger frame, so a call through
        /// log(Exception) still reports the outside caller's type, or "" when there is none.
        /// </summary>
        private static String getCallerName()
        {
            StackTrace st = new StackTrace();
            StackFrame[] sfs = st.GetFrames();

            for (int i = 1; i < sfs.Length; i++)
            {
                Type type = sfs[i].GetMethod().ReflectedType;
                if (!type.Equals(typeof(Logger))) {
                    return type.Name;
                }
            }
            return "";
        }
    }
}
