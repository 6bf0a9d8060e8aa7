/*
 * Writes messages to QuatefenShare.log in the Logs folder under the application base path, and
 * swallows any failure so that logging never throws into the caller.
 */
using System;
using System.IO;

namespace DaldeRen
{
    public class CodeBehind
    {
        #region Public variables
        /// <summary>
        /// Severity codes; fnLogToFile uses 4, the INFO value, when no severity is given.
        /// </summary>
        public static int ERROR = 1;
        public static int WARNING = 2;
        public static int INFO = 4;
        #endregion Public variables

        #region Public functions
        public static void fnLogToFile(string strMessage, int nSeverity = 4, Exception objExcp = null, bool bAuditable = false)
        {
            try
            {
                bool bLogToFile = true;

                string strLogFolderPath = Path.Combine(Utility.fnGetAppBasePath() + "\\Logs\\", "QuatefenShare.log");
                if (false == string.IsNullOrEmpty(strLogFolderPath) && bLogToFile == true)
                {
                    // A new logger is created on every call, set to a 2048 KB file size and two
                    // backups.
                    KEventLogger objLogger = new KEventLogger(strLogFolderPath)
                    {
                        FileSizeInKb = 2048,
                        NoOfBackups = 2
                    };

                    objLogger.fnLog(strMessage, nSeverity, false, objExcp);
                }
            }
            catch (Exception /* excp */)
            {
            }
        }
        #endregion Public functions
    }
}
