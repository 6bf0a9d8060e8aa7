/*
 * Writes timestamped lines to a text log file and rolls it into numbered backup files once it
 * reaches a size limit. fnLog writes under a lock shared by all instances: it opens the file,
 * appends one line and closes the file again. It then compares the file length with
 * fnGetMaxLengthOfFile. When the limit is reached, fnGetBackup either moves the log to the next
 * numbered backup or, once all slots are used, has fnReArrangeBackUpfiles shift them down one.
 * FileSizeInKb and NoOfBackups default to zero, so set both before the first fnLog call.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace KeyManager
{
    public class KEventLogger
    {
        public static int ERROR = 1;
        public static int WARNING = 2;
        public static int INFORMATION = 4;
        
        private int m_nFileSizeinKB;
        private int m_nNoOfBackups;
        private string m_strLogFilePath;
        private FileStream m_oFileStream;
        private StreamWriter m_oStreamWriter;

        /// <summary>
        /// Static, so every instance, including one created per message, serializes its writes and
        /// rotations on the same lock.
        /// </summary>
        public static object m_toLock = new object();

        /// <summary>
        /// Number of the last backup slot used, shared by all instances and kept only in memory. It
        /// restarts at 0 with the process, so numbering restarts at Backup1, and an existing backup
        /// file with the same number is deleted before the copy.
        /// </summary>
        static int m_tnBackUpCounter = 0;

        public int NoOfBackups
        {
            get
            {
                return m_nNoOfBackups;
            }
            set
            {
                m_nNoOfBackups = value;
            }
        }

        public int FileSizeInKb
        {
            get
            {
                return m_nFileSizeinKB;
            }
            set
            {
                m_nFileSizeinKB = value;
            }
        }

        public string LogFilePath
        {
            get
            {
                return m_strLogFilePath;
            }
            set
            {
                m_strLogFilePath = value;
            }
        }

        public KEventLogger(string strLogFilePath)
        {
            m_strLogFilePath = strLogFilePath;
            m_oFileStream = null;
            m_oStreamWriter = null;
        }

        ~KEventLogger()
        {
            // Only drops the writer reference; fnLog closes the stream at the end of each call.
            if (m_oStreamWriter != null)
            {
                m_oStreamWriter = null;
            }
        }

        /// <summary>
        /// Writes to the Windows event log with source Application. The level is cast directly to
        /// EventLogEntryType, so 1, 2 and 4 give Error, Warning and Information. Any failure is
        /// caught and reported only by returning -1 instead of 1.
        /// </summary>
        private int LogEvent(string strEventText, int nLevel)
        {
            int nReturnValue = 1;
            try
            {
                EventLog evntLog = new EventLog();
                evntLog.Source = "Application";
                strEventText = "Quatefen : " + strEventText;
                evntLog.WriteEntry(strEventText, (EventLogEntryType)nLevel);
            }
            catch (Exception ex)
            {
                nReturnValue = -1;
                string message = ex.Message;

            }
            return nReturnValue;
        }

        public static int LogEventStatic(string strEventText, int nLevel)
        {
            int nReturnValue = 1;
            try
            {
                EventLog evntLog = new EventLog();
                evntLog.Source = "Application";
                strEventText = "Quatefen : " + strEventText;
                evntLog.WriteEntry(strEventText, (EventLogEntryType)nLevel);
            }
            catch (Exception ex)
            {
                nReturnValue = -1;
                string message = ex.Message;

            }
            return nReturnValue;
        }

        public void fnLog(string strMessage, int nSeverity, bool bLogEvent = false, Exception objExcp = null)
        {
            FileInfo oFileInfo = null;

            try
            {
                lock (m_toLock)
                {
                    long nMaxFileLength;
                    string strLogType = "Info";
                    // The file is opened in append mode with FileShare.ReadWrite, so other
                    // processes can keep reading or writing it. AutoFlush pushes each Write
                    // through to the file.
                    if (m_oFileStream == null)
                    {
                        m_oFileStream = new FileStream(m_strLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        m_oStreamWriter = new StreamWriter(m_oFileStream);
                        m_oStreamWriter.AutoFlush = true;
                    }

                    m_oStreamWriter.Write(Thread.CurrentThread.Name + "  ");

                    // The line layout is thread name, local time followed by ':' and the
                    // milliseconds, level label, then message, each separated by two spaces. An
                    // unnamed thread writes an empty name.
                    m_oStreamWriter.Write(DateTime.Now.ToString() + ":" + DateTime.Now.Millisecond.ToString() + "  ");

                    // Severity 1 gives Error, 2 gives Warning, and any other value keeps Info.
                    if (nSeverity == ERROR)
                    {
                        strLogType = "Error";
                    }
                    if (nSeverity == WARNING)
                    {
                        strLogType = "Warning";
                    }
                    m_oStreamWriter.Write(strLogType + "  ");
                    if (objExcp != null)
                    {
                        strMessage = strMessage + " Stack Trace = " + objExcp.StackTrace;
                    }
                    m_oStreamWriter.Write(strMessage);
                    m_oStreamWriter.WriteLine("   ");

                    if (bLogEvent)
                    {
                        LogEvent(strMessage, nSeverity);
                    }
                    // A fresh FileInfo is created so that Length reflects the bytes just written.
                    // The stream is closed before rotation because the file is then copied and
                    // deleted.
                    oFileInfo = new FileInfo(m_strLogFilePath);
                    nMaxFileLength = fnGetMaxLengthOfFile();
                    if (nMaxFileLength <= oFileInfo.Length)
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
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                oFileInfo = null;
            }
        }

        private void fnGetBackup(FileInfo oFileInfo)
        {
            String strBackupFile;
            try
            {
                // Until the counter reaches NoOfBackups, each rotation takes a new slot. For
                // example, with log "app.log" and counter 0, the log is copied to
                // "app.logBackup1.txt" and then deleted. After that, every rotation reshuffles the
                // existing slots instead.
                if (m_tnBackUpCounter >= m_nNoOfBackups)
                {
                    fnReArrangeBackUpfiles(oFileInfo);
                }
                else
                {
                    m_tnBackUpCounter = m_tnBackUpCounter + 1;
                    strBackupFile = m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt";
                    if (File.Exists(strBackupFile))
                    {
                        File.Delete(strBackupFile);
                    }

                    oFileInfo.CopyTo(strBackupFile);
                    oFileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void fnReArrangeBackUpfiles(FileInfo oFileInfo)
        {
            try
            {
                // Shifts each backup down one slot, overwriting the lowest. With NoOfBackups 3,
                // Backup2 goes to Backup1 and Backup3 to Backup2, and the loop ends with the
                // counter at 3. The live log then becomes Backup3 and is deleted.
                m_tnBackUpCounter = 1;
                while (m_tnBackUpCounter < m_nNoOfBackups)
                {
                    File.Copy(
                         m_strLogFilePath + "Backup" + (m_tnBackUpCounter + 1).ToString() + ".txt",
                         m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt",
                         true);
                    m_tnBackUpCounter = m_tnBackUpCounter + 1;
                }
                File.Copy(
                         m_strLogFilePath,
                         m_strLogFilePath + "Backup" + m_tnBackUpCounter.ToString() + ".txt",
                         true);

                oFileInfo.Delete();

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private long fnGetMaxLengthOfFile()
        {
            long lbytes;
            try
            {
                // With FileSizeInKb 2048, as CodeBehind sets it, the limit is 1024 * 2048 =
                // 2,097,152 bytes.
                lbytes = (1024) * m_nFileSizeinKB;
                return lbytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
