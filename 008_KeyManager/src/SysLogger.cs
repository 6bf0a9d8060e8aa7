/*
 * Sends messages to a log4net logger named by a fixed string. It is configured once, from
 * Log4Net.config.xml in the configured appliance folder or else from the application config. The
 * static constructor runs fnInitialize before first use. fnLog prefixes the session ID and maps
 * severity to a log4net level through fnSysLog. For audit messages it sends a second copy with the
 * first appender's syslog facility switched to Audit.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;

namespace KeyManager
{
    public class SysLogger
    {
        static SysLogger()
        {
            fnInitialize();
        }

        public static void fnInitialize()
        {
            string strApplianceFolderPath = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");
            if (!string.IsNullOrEmpty(strApplianceFolderPath))
            {
                if (!strApplianceFolderPath.EndsWith("\\"))
                {
                    strApplianceFolderPath += "\\";
                }

                // A folder value "Appliance" becomes "Appliance\Log4Net.config.xml". The
                // trailing-backslash check above keeps "Appliance\" from gaining a second
                // separator.
                string sysLogPath = strApplianceFolderPath = strApplianceFolderPath + "Log4Net.config.xml";

                if (File.Exists(sysLogPath))
                {
                    // ConfigureAndWatch also reloads the logger configuration whenever this file
                    // changes.
                    log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(sysLogPath)); //Log4Net.config.xml
                    CodeBehind.fnLogToFile("Syslog Initialized From File:" + sysLogPath, CodeBehind.INFO); //log4net doesnt give exception if this xml cannot be read. It starts logging to file supplied with log4net installation. So it is a good idea to test it.
                }
                else
                {
                    log4net.Config.XmlConfigurator.Configure();
                    CodeBehind.fnLogToFile("Syslog Initialized", CodeBehind.INFO);
                }
            }
            else
            {
                log4net.Config.XmlConfigurator.Configure();     //Without configuration the  log4net  logger is disabled so always require to initialize it
            }
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this logger already
        /// exists when fnInitialize runs.
        /// </summary>
        private static ILog logger = LogManager.GetLogger("Quatefen");

        public static void fnLog(string strMessage, int nSeverity = 4, string strSessionID = "NO SESSION", Exception objExcp = null, bool bIsAudit = false)
        {
            string strFinalMessage = "SESSION ID:" + strSessionID + " " + strMessage;
            fnSysLog(strFinalMessage, nSeverity, strSessionID, objExcp);

            if (bIsAudit)
            {
                // Assumes the repository's first appender is a RemoteSyslogAppender. If it is not,
                // or there are no appenders, this throws, and CodeBehind.fnLogToFile catches the
                // exception. The facility is restored after the second send, so only that copy is
                // marked Audit.
                RemoteSyslogAppender auditSyslog = (RemoteSyslogAppender)logger.Logger.Repository.GetAppenders()[0];
                RemoteSyslogAppender.SyslogFacility saveFacility = auditSyslog.Facility;
                auditSyslog.Facility = log4net.Appender.RemoteSyslogAppender.SyslogFacility.Audit;
                fnSysLog(strFinalMessage, nSeverity, strSessionID, objExcp);
                auditSyslog.Facility = saveFacility;
            }
        }

        private static void fnSysLog(string strFinalMessage, int nSeverity = 4, string strSessionID = "NO SESSION", Exception objExcp = null)
        {
            // Only severities 1, 2 and 4 produce output; any other value is logged nowhere.
            if (nSeverity == CodeBehind.ERROR)
            {
                if (objExcp != null)
                {
                    logger.Error(strFinalMessage, objExcp);
                }
                else
                {
                    logger.Error(strFinalMessage);
                }
            }
            else if (nSeverity == CodeBehind.WARNING)
            {
                if (objExcp != null)
                {
                    logger.Warn(strFinalMessage, objExcp);
                }
                else
                {
                    logger.Warn(strFinalMessage);
                }
            }
            else if (nSeverity == CodeBehind.INFO)
            {
                if (objExcp != null)
                {
                    logger.Info(strFinalMessage, objExcp);
                }
                else
                {
                    logger.Info(strFinalMessage);
                }
            }
        }
    }
}
