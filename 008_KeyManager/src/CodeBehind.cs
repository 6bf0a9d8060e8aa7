/*
 * Routes one log message to up to two sinks chosen by web config settings: a rolling text file
 * written through a fresh KEventLogger, and syslog through SysLogger. The settings are read again
 * on every call, so changes take effect without a restart. Every failure is swallowed, so logging
 * never throws into the caller.
 */
using System;
using KSecure;

namespace KeyManager
{
    public class CodeBehind
    {
        /// <summary>
        /// Severity codes shared with KEventLogger and SysLogger. The values 1, 2 and 4 equal the
        /// Windows EventLogEntryType values Error, Warning and Information.
        /// </summary>
        public static int ERROR = 1;
        public static int WARNING = 2;
        public static int INFO = 4;

        public static void fnLogToFile(string strMessage, int nSeverity = 4, string strSessionID = "NO SESSION", Exception objExcp = null, bool bAuditable = false)
        {
            try
            {
                bool bSyslogEnabled = false;
                bool bEnablelogging = false;
                string strLogFilePath = "";

                if (ConfigReader.ConfigReader.fnReadWebConfigData("enablelogging") != null)
                {
                    // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any
                    // other text throws, and the catch below then drops the whole message.
                    bEnablelogging = Convert.ToBoolean(ConfigReader.ConfigReader.fnReadWebConfigData("enablelogging"));
                }
                if (ConfigReader.ConfigReader.fnReadWebConfigData("logfilepath") != null)
                {
                    strLogFilePath = ConfigReader.ConfigReader.fnReadWebConfigData("logfilepath");
                }
                if (ConfigReader.ConfigReader.fnReadWebConfigData("syslogenabled") != null)
                {
                    bSyslogEnabled = Convert.ToBoolean(ConfigReader.ConfigReader.fnReadWebConfigData("syslogenabled"));

                }

                if (bEnablelogging && !string.IsNullOrEmpty(strLogFilePath))
                {
                    KEventLogger objLogEvent = new KEventLogger(strLogFilePath);  //create an object of KEventLogger with the filepath specified
                    objLogEvent.FileSizeInKb = 2048;    //Specify the size of the log file
                    objLogEvent.NoOfBackups = 100;      //Specify the no of backups that you want to keep

                    objLogEvent.fnLog("[" + strSessionID + "] " + strMessage, nSeverity, false, objExcp);   //log the error
                }

                if (bSyslogEnabled)
                {
                    SysLogger.fnLog(strMessage, nSeverity, strSessionID, objExcp, bAuditable);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
