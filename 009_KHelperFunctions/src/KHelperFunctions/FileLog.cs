/*
 * Writes a message to a rotating log file, to syslog, or both, as three config settings direct,
 * and never lets a failure reach the caller. Settings are reread on each call.
 */
namespace KHelperFunctions
{
    using System;

    internal class FileLog
    {
        public static int ERROR = 1;
        public static int INFO = 4;
        public static int WARNING = 2;

        /// <summary>
        /// Returns the configured path whenever that key exists, even with logging off, and empty
        /// text otherwise.
        /// </summary>
        public static string fnLogToFile(string strMessage, int nSeverity = 4, bool bAuditable = false)
        {
            string strReturnedPath = "";
            try
            {
                bool bSyslogEnabled = false;
                bool bEnablelogging = false;
                string strLogFilePath = "";
                // A missing key keeps the default false or empty value, while text that
                // Convert.ToBoolean cannot parse throws and ends the call.
                if (ConfigReader.ConfigReader.fnReadWebConfigData("enablelogging") != null)
                {
                    bEnablelogging = Convert.ToBoolean(ConfigReader.ConfigReader.fnReadWebConfigData("enablelogging"));
                }
                if (ConfigReader.ConfigReader.fnReadWebConfigData("logfilepath") != null)
                {
                    strLogFilePath = ConfigReader.ConfigReader.fnReadWebConfigData("logfilepath");
                    strReturnedPath = strLogFilePath;
                }
                if (ConfigReader.ConfigReader.fnReadWebConfigData("syslogenabled") != null)
                {
                    bSyslogEnabled = Convert.ToBoolean(ConfigReader.ConfigReader.fnReadWebConfigData("syslogenabled"));
                }
                if (bEnablelogging && !string.IsNullOrEmpty(strLogFilePath))
                {
                    // 2048 KB per file, keeping up to 100 backups.
                    KeyManager.KEventLogger log = new KeyManager.KEventLogger(strLogFilePath) {
                        FileSizeInKb = 2048,
                        NoOfBackups = 100
                    };
                    log.fnLog(strMessage, nSeverity, false, null);
                }
                // Runs independently of the file sink and is the only sink given bAuditable.
                if (bSyslogEnabled)
                {
                    SysLogger.fnLog(strMessage, nSeverity, bAuditable);
                }
            }
            catch (Exception)
            {
            }
            // If an exception occurs after the path is read, that path is still returned.
            return strReturnedPath;
        }
    }
}
