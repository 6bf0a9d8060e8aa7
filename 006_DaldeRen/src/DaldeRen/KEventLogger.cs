/*
 * Appends formatted lines to a text log file and can also copy messages to the Windows Application
 * event log. fnLog opens the file, writes one line, then checks the file size against
 * FileSizeInKb. Once the file reaches that limit it is moved into numbered backup files, and later
 * backups shift the older ones down so at most NoOfBackups are kept. The lock object and backup
 * counter are static, so every instance in the process shares them and writes from all instances
 * are serialized. LogEventStatic is the static entry point other classes use for event log
 * entries.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace DaldeRen
{
    public class KEventLogger
    {
        #region Data Members
        private Int32       m_nFileSizeinKB;
        private Int32       m_nNoOfBackups;
        /// <summary>
        /// Shared by all instances: the number of the last backup written, from 0 up to
        /// NoOfBackups.
        /// </summary>
        private static int  m_tnBackUpCounter = 0;

        private string      m_strLogFilePath;

        private FileStream  m_oFileStream;
        private StreamWriter m_oStreamWriter;

        /// <summary>
        /// Severity codes are the integer values of EventLogEntryType and are cast back when event
        /// log entries are written.
        /// </summary>
        public static int   ERROR       = (int)System.Diagnostics.EventLogEntryType.Error;
        public static int   WARNING     = (int)System.Diagnostics.EventLogEntryType.Warning;
        public static int   INFORMATION = (int)System.Diagnostics.EventLogEntryType.Information;

        public static System.Object m_toLock = new System.Object();
        #endregion

        #region Constructor

        public KEventLogger(string strLogFilePath)
        {
            m_strLogFilePath = strLogFilePath;
            m_oFileStream = null;
            m_oStreamWriter = null;
        }

        /// <summary>
        /// The stream is not closed here, because fnLog closes it after each message.
        /// </summary>
        ~KEventLogger()
        {
            if (m_oStreamWriter != null)
            {
                m_oStreamWriter = null;
            }
        }
        #endregion

        #region Logging Functions
        private Int32 LogEvent(string strEventText, int nLevel)
        {
            int nRetVal = 1;

            try
            {
                EventLog objEventLog = new EventLog();
                objEventLog.Source = "Application";
                strEventText = "Quatefen : " + strEventText;
                objEventLog.WriteEntry(strEventText, (EventLogEntryType)(nLevel));
            }
            catch (Exception excep)
            {
                nRetVal = -1;
                string strMsg = excep.Message;
            }
            return nRetVal;
        }

        /// <summary>
        /// Writes under the event source "Application" with a fixed prefix added. It returns 1 on
        /// success; any failure is swallowed and reported only as -1.
        /// </summary>
        public static Int32 LogEventStatic(string strEventText, int nLevel)
        {
            int nRetVal = 1;

            try
            {
                EventLog objEventLog    = new EventLog();
                objEventLog.Source      = "Application";
                strEventText            = "Quatefen : " + strEventText;
                objEventLog.WriteEntry(strEventText, (EventLogEntryType)(nLevel));
            }
            catch (Exception excep)
            {
                nRetVal                 = -1;
                string strMsg           = excep.Message;
            }
            return nRetVal;
        }

        public void fnLog(string strMessage, int nSeverity, bool bLogEvent = false, Exception objExcp = null)
        {
            FileInfo oFileInfo = null;

            long nMaxLengthOfFile;

            string strErrorType = "Info";
            try
            {
                lock (m_toLock)
                {
                    if (m_oFileStream == null)
                    {
                        m_oFileStream = new FileStream(m_strLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        m_oStreamWriter = new StreamWriter(m_oFileStream);
                        m_oStreamWriter.AutoFlush = true;
                    }
                    // A line holds the thread name, the local time with milliseconds after a
                    // colon, the severity word and the message, separated by two spaces. An
                    // unnamed thread contributes an empty name.
                    m_oStreamWriter.Write(Thread.CurrentThread.Name + "  "); //To print the thread name
                    m_oStreamWriter.Write(System.DateTime.Now.ToString() + ":" + System.DateTime.Now.Millisecond.ToString() + "  "); // To Print the time and date
                    // Only ERROR and WARNING get their own word. INFORMATION and any other code
                    // are written as Info.
                    if (nSeverity == ERROR)
                    {
                        strErrorType = "Error";
                    }
                    if (nSeverity == WARNING)
                    {
                        strErrorType = "Warning";
                    }
                    m_oStreamWriter.Write(strErrorType + "  "); //Type of message ie: Warning or Error etc
                    if (objExcp != null)
                    {
                        strMessage = strMessage + " Stack Trace = " + objExcp.StackTrace;
                    }
                    m_oStreamWriter.Write(strMessage); //ActionName
                    m_oStreamWriter.WriteLine("   ");

                    if (bLogEvent)
                    {
                        LogEvent(strMessage, nSeverity);
                    }

                    oFileInfo           = new FileInfo(m_strLogFilePath);
                    nMaxLengthOfFile    = fnGetMaxLengthOfFile();
                    // The length is measured after the write, so the line that crosses the limit
                    // stays in the file being backed up. With FileSizeInKb 100 the limit is 102400
                    // bytes; left at 0, every message triggers a backup.
                    if (nMaxLengthOfFile <= oFileInfo.Length)
                    {

                        m_oFileStream.Close();
                        m_oFileStream = null;
                        m_oStreamWriter = null;
                        fnGetBackup(oFileInfo);

                    }
                    // The stream is closed after each message too, so no handle stays open between
                    // calls and a new logger per message leaves none behind.
                    if (m_oFileStream != null)
                    {
                        m_oFileStream.Close();
                        m_oFileStream = null;
                        m_oStreamWriter = null;
                    }
                }
            }
            catch (Exception a_exception)
            {
                // Errors from opening, writing or rotating reach the caller.
                throw a_exception;
            }
            finally
            {
                oFileInfo = null;
            }
        }

        private void fnGetBackup(FileInfo oFileInfo)
        {
            try
            {
                // Backup names add Backup, the number and .txt to the full log path, so app.log
                // gives app.logBackup1.txt, then app.logBackup2.txt, until the counter reaches
                // NoOfBackups. From then on, each rotation shifts the existing backups instead.
                if (m_tnBackUpCounter >= m_nNoOfBackups)
                {
                    fnReArrangeBackUpfiles(oFileInfo);
                }
                else
                {
                    m_tnBackUpCounter = m_tnBackUpCounter + 1;
                    string      strBackupFilePath = m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt";
                    // The counter starts at 0 in each process, so an older file with the same name
                    // is deleted and replaced.
                    if (File.Exists(strBackupFilePath))
                    {
                        File.Delete(strBackupFilePath);
                    }

                    // The log is copied and then deleted, so the next fnLog call starts a new
                    // file.
                    oFileInfo.CopyTo(strBackupFilePath);

                    oFileInfo.Delete();
                }
            }
            catch (Exception a_excep)
            {
                throw a_excep;
            }
        }



        private void fnReArrangeBackUpfiles(FileInfo oFileInfo)
        {
            try
            {
                m_tnBackUpCounter = 1;
                // With NoOfBackups 3, Backup2 is copied over Backup1 and Backup3 over Backup2,
                // dropping the oldest, and then the current log becomes Backup3. With 0 or 1, only
                // Backup1 exists and it is overwritten each time. The counter is left at
                // NoOfBackups, or at 1 when that is 0.
                while (m_tnBackUpCounter < m_nNoOfBackups)
                {
                    File.Copy(m_strLogFilePath + "Backup" + (m_tnBackUpCounter + 1).ToString() + ".txt", m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt", true);
                    m_tnBackUpCounter = m_tnBackUpCounter + 1;
                }
                File.Copy(m_strLogFilePath, m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt", true);

                oFileInfo.Delete();

            }
            catch (Exception a_exception)
            {
                throw a_exception;
            }

        }

        private long fnGetMaxLengthOfFile()
        {
            try
            {
                // Converts the configured size from kilobytes to bytes. Both the size and the
                // backup count are 0 until their properties are set.
                return (1024) * (m_nFileSizeinKB);
            }
            catch (Exception a_exception)
            {
                throw a_exception;
            }
        }

        public Int32 NoOfBackups
        {
            get { return m_nNoOfBackups; }
            set { m_nNoOfBackups = value; }
        }

        public Int32 FileSizeInKb
        {
            get { return m_nFileSizeinKB; }
            set { m_nFileSizeinKB = value; }
        }

        public string LogFilePath
        {
            get { return m_strLogFilePath; }
            set { m_strLogFilePath = value; }
        }
        #endregion

    }

}
