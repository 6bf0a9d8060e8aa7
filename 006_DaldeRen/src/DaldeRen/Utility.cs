using System;
using System.IO;

namespace DaldeRen
{
    /// <summary>
    /// Folder helpers.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The application's base folder, without a trailing separator.
        /// </summary>
        public static string fnGetAppBasePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        /// <summary>
        /// Creates the folder when it is missing.
        /// </summary>
        public static void fnCheckDirectory(string strPath)
        {
            if (!Directory.Exists(strPath))
                Directory.CreateDirectory(strPath);
        }
    }
}
