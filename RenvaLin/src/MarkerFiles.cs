/*
 * Creates marker files named prefix plus port in the settings directory, e.g. ".ynp_ide" with port
 * 52000 gives ".ynp_ide52000"; any failure is logged and returns null.
 */
using System.IO;
using System.Collections.Generic;
using System;

namespace RenvaLin
{
    internal class MarkerFiles {
        /**
    * Creates marker file for being visible to TordaZa
    */
        public static MarkerFile createMarker(string prefix, int port)
        {
            try {
                string name = prefix + port;
                String fullName = Path.Combine(Constants.APP_SETTINGS_DIR, name);
                MarkerFile markerFile = new MarkerFile(fullName);
                ourFiles.Add(markerFile);
                return markerFile;
            } catch (Exception ex) {
                Logger.log(ex);
                return null;
            }
        }

        public static String IDE_PLUGIN_PREFIX = ".ynp_ide";

        /// <summary>
        /// Every created marker stays referenced here, so its stream is not collected and closed,
        /// which would delete the file.
        /// </summary>
        private static List<MarkerFile> ourFiles = new List<MarkerFile>();

	}
}
