/*
 * Takes a file uploaded in chunks, checks the sender's key version, and joins the chunks into a
 * uniquely named file under a per-sender data folder. The key version comes from MySQL when a
 * connection is given, otherwise from a per-sender file. On the last chunk, the finished file's
 * size is added to a per-domain daily statistics file through KStatisticsUpdater. Alongside this,
 * it sends one-time codes by SMS through the MessageBird client and routes log messages through
 * log4net, with an optional second copy under the syslog audit facility. It also defines
 * serializable data classes for a document to be signed, its signatories and its stamp placements.
 * SOTProcessingClass.store_data drives the upload path and reports every outcome as a result XML
 * string.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Security.Authentication;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using MessageBird;
using MessageBird.Objects;
using ConfigReader;
using System.ComponentModel.DataAnnotations;

using log4net;
using log4net.Appender;
using log4net.Core;
using Google.Authenticator;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using Microsoft.Exchange.WebServices.Data;
using KSecure;
using Newtonsoft.Json;

namespace KHelperFunctions
{  
    #region 2FA
    /// <summary>
    /// One signatory of a SecureSignDocument, held as a plain property bag. Serializable so that
    /// serializers honoring that attribute accept it along with its document.
    /// </summary>
    [Serializable]
    public class SignatoryInfo
    {
        public string SignatoryName { get; set; }
        public string SignatoryEmail { get; set; }
        public int SignatoryOrderforNotification { get; set; }
        public string SignStatus { get; set; }
        public bool HasDeclined { get; set; }
        public string DeclineReason { get; set; }
        public string SignDateTime { get; set; }
        public int NotificationReminderCount { get; set; }
        public bool QuatefenUser { get; set; }
    }

    /// <summary>
    /// One stamp placed on a document page: position and size as doubles, then page, file and
    /// styling values as strings. Nothing here checks ranges or units.
    /// </summary>
    [Serializable]
    public class StampInfo
    {          
        public double XAxis { get; set; }
        public double YAxis { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int Page { get; set; }
        public string FileName { get; set; }
        public double Ratio { get; set; }
        public string ImgName { get; set; }
        public string Itype { get; set; }
        public string Signatory { get; set; }
        public string FontWieght { get; set; }
        public string FontStyle { get; set; }
        public string FontText { get; set; }
        public string FontColor { get; set; }
        public string FontSize { get; set; }
        public string StampType { get; set; }
    }
    /// <summary>
    /// The Required, Display and StringLength attributes take effect only where a DataAnnotations
    /// validator or model binder reads them. Setting the properties directly enforces none of them.
    /// </summary>
    [Serializable]
    public class SecureSignDocument
    {
        /// <summary>
        /// Not initialized here, so this list is null until a caller assigns one; the same holds
        /// for lstStampInfo.
        /// </summary>
        public List<SignatoryInfo> lstSignatoryInfo { get; set; }

        public string doc_id { get; set; }

        [Required(ErrorMessage = "Please select PDF file")]
        [Display(Name = "File")]
        public string document_file_name { get; set; }        

        public string strContactsCacheList { get; set; }     

        public string document_file_extension{ get; set; }

        public string document_Reference { get; set; }

        [Display(Name = "Name")]
        [Required(ErrorMessage = "Please enter document message")]
        [StringLength(2048, ErrorMessage = "Name must not be more than 2028 char")]
        public string document_message { get; set; }

        [Display(Name = "Subject")]
        [Required(ErrorMessage = "Please enter document subject")]
        [StringLength(50, ErrorMessage = "Name must not be more than 260 char")]
        public string document_subject { get; set; }

        [Required]
        public string allow_Expiry { get; set; }

        public string document_path { get; set; }

        [Required(ErrorMessage = "Please choose sign method")]
        [Display(Name = "Sign Method")]
        public string sign_method { get; set; }

        public string document_status { get; set; }

        public string document_owner { get; set; }

        /// <summary>
        /// Unset DateTime properties keep DateTime.MinValue, since nothing here gives them a value.
        /// </summary>
        public DateTime expiry_date { get; set; }

        public DateTime from_expiry_date { get; set; }

        public DateTime CreationDate { get; set; }

        public List<StampInfo> lstStampInfo { get; set; }
    }

    class SendSMS
    {
        /// <summary>
        /// Returns true when the first recipient's status is anything other than expired or
        /// delivery_failed, so any status reported right after sending counts as success. Every
        /// exception is logged and yields false, including one from a number that is not all
        /// digits.
        /// </summary>
        public static bool sendSMS_for2FA(string mobileno, string message)
        {
            bool _ret = false;
            try
            {
                KHelper.fnCaptureInfoToLogs("Starting to send OTP to mobile: " + mobileno);

                MessageBird.Client client = MessageBird.Client.CreateDefault("YOUR_MESSAGEBIRD_ACCESS_KEY");
                // Only '+' is removed before the Int64 conversion. For example, "+31612345678"
                // becomes 31612345678, while spaces or dashes make Convert throw and the method
                // return false.
                long _mobileno = Convert.ToInt64(mobileno.Replace("+", ""));                
                Message _msg = client.SendMessage("QUATEFEN",message, new [] {_mobileno});
                // Only the first recipient is inspected, which matches the single number passed
                // in.
                string _code = _msg.Recipients.Items[0].Status.ToString();
                if (! (_code.Equals("expired", StringComparison.OrdinalIgnoreCase) || (_code.Equals("delivery_failed", StringComparison.OrdinalIgnoreCase)) ))
                {
                    _ret = true;
                }
                else
                {
                    KHelper.fnCaptureInfoToLogs("Unable to send SMS to " + mobileno + ". Result:" + _code);
                }
            }
            catch (Exception es)
            {
                KHelper.fnCaptureExceptionToLogs("GWPSecureService", "Application", MethodBase.GetCurrentMethod().ToString(), es);
            }
            return _ret;
        }
        
    }
    #endregion


    ///////// GWPSecureService
    #region GWPSecureService
    public class SOTProcessingClass
    {
        /// <summary>
        /// Handles one chunk per call. strXMLParameters must hold /parameters/sp, /parameters/iv
        /// and /parameters/d. sp is restored with this server's private key into an info packet
        /// giving the sender (lid), the file name (fn) and a last-part flag (lp). iv must equal the
        /// sender's current key version, and d is appended to a work file. A null connection
        /// switches the key-version lookup to files. Result codes: 2 bad packet or names, 3 no key
        /// version, 4 no data folder, 5 version mismatch, 6 key missing or inactive.
        /// </summary>
        public static string store_data(string strXMLParameters, string strPrivateKeyForThisServer, MySqlConnection connection, out string strIdentityEmail, string strSOTDataFolder = "", string strTemporaryWorkFolder = "")
        {
            string strFinalReturnString = "";
            strIdentityEmail = "";

            try
            {
                // Lets read the SOT Configs (Get the storage folder) 
                if (String.IsNullOrEmpty(strSOTDataFolder))
                {
                    // An empty argument falls back to the configured sotdatafolder value.
                    strSOTDataFolder = ConfigReader.ConfigReader.fnReadWebConfigData("sotdatafolder");
                }


                // Without a data folder nothing is parsed and the caller gets code 4.
                if (!String.IsNullOrEmpty(strSOTDataFolder))
                {
                    if (!Directory.Exists(strSOTDataFolder))
                    {
                        Directory.CreateDirectory(strSOTDataFolder);
                    }

                    // Lets extract the parameters..
                    XmlDocument m_xmlDoc = new XmlDocument();
                    m_xmlDoc.LoadXml(strXMLParameters);
                    // SelectSingleNode returns null for a missing element, so reading InnerText
                    // then throws; the outer handler logs that exception and rethrows it.
                    string captured_sp = m_xmlDoc.SelectSingleNode("/parameters/sp").InnerText;
                    string captured_iv = m_xmlDoc.SelectSingleNode("/parameters/iv").InnerText;
                    string captured_data = m_xmlDoc.SelectSingleNode("/parameters/d").InnerText;

                    // Lets extract the captured_sp..
                    string strExtractedInfoPacket = "";
                    KSecure.Asymm oExtractor = new KSecure.Asymm();
                    // An empty restored packet (for example, when restoring with this key fails to
                    // produce text) is answered with code 2.
                    oExtractor.fnRestoreString(captured_sp, strPrivateKeyForThisServer, ref strExtractedInfoPacket);
                    if (!String.IsNullOrEmpty(strExtractedInfoPacket))
                    {
                        //Load the Info
                        XmlDocument oTempXmlDoc = new XmlDocument();
                        oTempXmlDoc.LoadXml(strExtractedInfoPacket);
                        // The out parameter is set here, so the caller sees the sender even when a
                        // later check fails.
                        strIdentityEmail = oTempXmlDoc.SelectSingleNode("/info/lid").InnerText;
                        string captured_filename = oTempXmlDoc.SelectSingleNode("/info/fn").InnerText;
                        string captured_lastpart = oTempXmlDoc.SelectSingleNode("/info/lp").InnerText;
                        // Convert.ToBoolean accepts only "true" or "false" (any case); any other
                        // text throws.
                        bool bLastPartDetected = Convert.ToBoolean(captured_lastpart);

                        bool bFilenameValidated = true;
                        string[] strIdentityEmailParts = strIdentityEmail.Split('@');
                        // The name is checked both lowercased and as sent, because the work path
                        // uses the lowercase form and the final file uses the original. The email
                        // becomes a folder name, and its domain part becomes the statistics folder
                        // name, so both must also stay inside the data folder. A failure gives
                        // code 2 and skips the key lookup below.
                        if (!fnIsNameInsideFolder(strSOTDataFolder, captured_filename.ToLower()) ||
                            !fnIsNameInsideFolder(strSOTDataFolder, captured_filename) ||
                            !fnIsNameInsideFolder(strSOTDataFolder, strIdentityEmail) ||
                            (strIdentityEmailParts.Length > 1 && strIdentityEmailParts[1].Length > 0 && !fnIsNameInsideFolder(strSOTDataFolder, strIdentityEmailParts[1])))
                        {
                            bFilenameValidated = false;
                            strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "Cannot extract info packet", "2");
                        }
                        // Now lets get the key version for this email....
                        int nKeyVersion = -1;
                        if (!bFilenameValidated)
                        {
                        }
                        else if (connection != null)
                        {
                            string sqlkeyversion = "SELECT key_version,keysdata.status as status from sot_data,keysdata WHERE sot_data.keys_id=keysdata.keys_id AND keysdata.email like @email";
                            MySqlCommand comkeyversion = new MySqlCommand(sqlkeyversion, connection);
                            comkeyversion.Parameters.AddWithValue("@email", strIdentityEmail);
                            // ExecuteReader needs the caller's connection to be open with no other
                            // reader active on it. Only the first matching row is used.
                            MySqlDataReader rowsReader1 = comkeyversion.ExecuteReader();

                            if (rowsReader1.Read())
                            {
                                string key_status = rowsReader1["status"].ToString();
                                // A row whose status is not Active gives code 6. No row at all
                                // leaves -1 and so gives code 3.
                                if (key_status.Equals("Active", StringComparison.OrdinalIgnoreCase))
                                {
                                    nKeyVersion = Convert.ToInt32(rowsReader1["key_version"].ToString());
                                }
                                else
                                {
                                    bFilenameValidated = false;
                                    strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "KEY VERSION FILE NOT FOUND", "6");
                                }
                            }

                            if (rowsReader1 != null)
                            {
                                // The reader is closed so that the caller's connection can run
                                // further commands.
                                rowsReader1.Close();
                                rowsReader1 = null;
                            }
                        }
                        else
                        {
                            // This where will get the key version from the file itself..
                            string strKeyVersionFolder = Path.Combine(strSOTDataFolder, "keyversions");
                            if (!Directory.Exists(strKeyVersionFolder))
                            {
                                Directory.CreateDirectory(strKeyVersionFolder);
                            }

                            string strKeyVersionFile = Path.Combine(strKeyVersionFolder, strIdentityEmail + ".ver");
                            if (!fnIsNameInsideFolder(strKeyVersionFolder, strIdentityEmail + ".ver"))
                            {
                                bFilenameValidated = false;
                                strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "KEY VERSION FILE NOT FOUND", "6");
                            }
                            else if (File.Exists(strKeyVersionFile))
                            {
                                string strKeyVersionFileContent = File.ReadAllText(strKeyVersionFile);
                                if (!String.IsNullOrEmpty(strKeyVersionFileContent))
                                {
                                    // An empty file leaves -1 (code 3); non-numeric content throws
                                    // and is rethrown.
                                    nKeyVersion = Convert.ToInt32(strKeyVersionFileContent);
                                }
                            }
                            else
                            {
                                bFilenameValidated = false;
                                strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "KEY VERSION FILE NOT FOUND", "6");
                            }
                        }

                        if (bFilenameValidated)
                        {
                            if (nKeyVersion != -1)
                            {
                                // iv carries the version the client encrypted with. If the client
                                // sends "3" while the stored version is 4, the reply is code 5,
                                // asking for fresh keys.
                                if (nKeyVersion == Convert.ToInt32(captured_iv))
                                {
                                    // Now everything is fine..   
                                    // Append the received chunk to the temporary work file
                                    if (String.IsNullOrEmpty(strTemporaryWorkFolder))
                                    {
                                        // If the configured value is empty as well, Path.Combine
                                        // yields a path relative to the current directory.
                                        strTemporaryWorkFolder = ConfigReader.ConfigReader.fnReadWebConfigData("temporaryworkfolder");
                                    }
                                    string strTemporaryWorkFilePath = Path.Combine(strTemporaryWorkFolder, strIdentityEmail.ToLower(), captured_filename.ToLower());
                                    // CreateDirectory does nothing when the folder already exists,
                                    // so this runs on every chunk.
                                    Directory.CreateDirectory(Path.GetDirectoryName(strTemporaryWorkFilePath));
                                    // Each call appends one chunk to the same work file, so chunks
                                    // must arrive in order and one upload per sender and lowercased
                                    // name may be in progress at a time. The data is written as
                                    // received, without being decoded.
                                    File.AppendAllText(strTemporaryWorkFilePath, captured_data); // Let it flush it to disk..
                                    if (bLastPartDetected)
                                    {
                                        // We need to copy this file to the SOT storage folder with the captured filename
                                        // since there can be many users per server, lets move the file to data/email folder...
                                        string strPermanentWorkFolder = Path.Combine(strSOTDataFolder, "data");
                                        // This folder uses the email as sent, not lowercased,
                                        // unlike the work path above.
                                        strPermanentWorkFolder = Path.Combine(strPermanentWorkFolder, strIdentityEmail);

                                        // Lastly lets add a datetime and random code to the end to ensure uniqueness....
                                        string captured_filename_with_date = captured_filename + "_" + KHelper.fnRandomString(5) + "_" + DateTime.UtcNow.ToString("yyyy-MM-dd-hh-mm-ss") + ".dat";

                                        if (!Directory.Exists(strPermanentWorkFolder))
                                        {
                                            Directory.CreateDirectory(strPermanentWorkFolder);
                                        }
                                        File.Move(strTemporaryWorkFilePath, Path.Combine(strPermanentWorkFolder, captured_filename_with_date));

                                        // Update statistics....
                                        string strStatsFolder = Path.Combine(strSOTDataFolder, "statistics");
                                        if (!Directory.Exists(strStatsFolder))
                                        {
                                            Directory.CreateDirectory(strStatsFolder);
                                        }
                                        // Extract domain
                                        string strDomain = strIdentityEmail.Split('@')[1];
                                        strStatsFolder = Path.Combine(strStatsFolder, strDomain);
                                        if (!Directory.Exists(strStatsFolder))
                                        {
                                            Directory.CreateDirectory(strStatsFolder);
                                        }

                                        KStatisticsUpdater oStats = new KStatisticsUpdater(strStatsFolder);
                                        // The size is measured on the moved file, so it counts
                                        // every appended chunk.
                                        long nNewBytesUploaded = new FileInfo(Path.Combine(strPermanentWorkFolder, captured_filename_with_date)).Length;
                                        // Adds this one file and its bytes to today's totals for
                                        // the sender's domain.
                                        oStats.fnUpdateStatistics(nNewBytesUploaded, 1);
                                        try
                                        {
                                            System.IO.File.Delete(strTemporaryWorkFilePath);
                                        }
                                        catch(Exception)
                                        {

                                        }

                                        // The last chunk replies "Upload completed". Earlier
                                        // chunks reply success with an empty message, so the
                                        // client goes on sending.
                                        strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "true", "Upload completed", "");
                                    }
                                    else
                                    {
                                        strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "true", "", "");
                                    }
                                }
                                else
                                {
                                    strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "The key version is not matching, please flush and get keys again", "5");
                                }
                            }
                            else
                            {
                                strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "Unable to validate key version", "3");
                            }
                        }
                    }
                    else
                    {
                        strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "Cannot extract info packet", "2");
                    }
                }
                else
                {
                    strFinalReturnString = KHelper.fnGenerateReturnXML("gwp", "false", "Server configuration error", "4");
                }
            }
            catch (Exception es)
            {
                KHelper.fnCaptureExceptionToLogs("SOT Processing", "Application", MethodBase.GetCurrentMethod().ToString(), es);
                // Exceptions reach the caller after logging instead of becoming a result XML, and
                // strIdentityEmail may already be set.
                throw;
            }

            return strFinalReturnString;
        }

        /// <summary>
        /// True only when strName resolves to a direct entry inside strFolder. With folder
        /// "/srv/sot", "a.txt" gives "/srv/sot/a.txt" and passes. ".." resolves to "/srv" and
        /// fails. Empty names and names containing invalid file-name characters, including the
        /// platform's directory separator, fail before any path is built.
        /// </summary>
        private static bool fnIsNameInsideFolder(string strFolder, string strName)
        {
            if (String.IsNullOrEmpty(strName) || strName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            // The base is normalized to end in exactly one separator, so folder "/srv/sot" cannot
            // match the sibling "/srv/sotx". An empty folder means the current directory.
            string strBase = Path.GetFullPath(String.IsNullOrEmpty(strFolder) ? "." : strFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, so a result that differs from the base only in letter
            // case still counts as inside.
            return Path.GetFullPath(Path.Combine(strBase, strName)).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }
    }
    #endregion


    #region GWPSecureService : StatisticsUpdater Class

    /// <summary>
    /// Keeps daily upload totals for one folder, one file per UTC day. Each file holds two lines:
    /// the file count, then the byte count.
    /// </summary>
    public class KStatisticsUpdater
    {
        string m_strStatisticsFolder;
        /// <summary>
        /// Static, so every instance shares this one lock and writes to any statistics folder are
        /// serialized across the whole process.
        /// </summary>
        public static object m_toLock = new object();
        /// <summary>
        /// These stream fields live only within one fnUpdateStatistics call and are set back to
        /// null after closing.
        /// </summary>
        FileStream m_oFileStream;
        StreamWriter m_oStreamWriter;
        // KStatisticsUpdater - Constructor
        //---------------------------------
        public KStatisticsUpdater(string strStatisticsFolder)
        {
            m_strStatisticsFolder = strStatisticsFolder;
            m_oFileStream = null;
            m_oStreamWriter = null;
        }
        //--------------------------------------------------

        // ~KStatisticsUpdater - Destructor
        //---------------------------------
        ~KStatisticsUpdater()
        {
            if (m_oStreamWriter != null)
            {
                m_oStreamWriter = null;
            }
        }
        //--------------------------------------------------

        // fnUpdateStatistics
        //--------------------
        public void fnUpdateStatistics(long nNewBytesUploaded, long nNewFileIncrement)
        {
            try
            {
                if (!Directory.Exists(m_strStatisticsFolder))
                {
                    Directory.CreateDirectory(m_strStatisticsFolder);
                }


                long nTotalFilesUploaded = 0;
                long nTotalBytesUploaded = 0;

                // The name uses the UTC date, so calls on either side of UTC midnight go to
                // different files.
                string strTodayStatisticsFilename = Path.Combine(m_strStatisticsFolder, (DateTime.UtcNow.ToString("yyyy-MM-dd") + ".csv"));

                if (!System.IO.File.Exists(strTodayStatisticsFilename))
                {
                    nTotalFilesUploaded = nNewFileIncrement;
                    nTotalBytesUploaded = nNewBytesUploaded;
                }
                else
                {
                    // The file needs at least two lines, both integers. Otherwise the exception is
                    // logged below and the totals stay as they were.
                    string[] lines = System.IO.File.ReadAllLines(strTodayStatisticsFilename);
                    string strFilesUploaded = lines[0];
                    string strBytesUploaded = lines[1];

                    nTotalFilesUploaded = System.Convert.ToInt64(strFilesUploaded);
                    nTotalBytesUploaded = System.Convert.ToInt64(strBytesUploaded);

                    // Add new increments..
                    nTotalFilesUploaded = nTotalFilesUploaded + nNewFileIncrement;
                    long nNewBytes = nNewBytesUploaded;
                    nTotalBytesUploaded = nTotalBytesUploaded + nNewBytes;
                }

                lock (m_toLock)
                {
                    if (m_oFileStream == null)
                    {
                        // FileMode.Create truncates an existing file, so it is rewritten whole
                        // with the new totals. FileShare.ReadWrite lets fnReadStatistics open it
                        // at the same time.
                        m_oFileStream = new FileStream(strTodayStatisticsFilename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        m_oStreamWriter = new StreamWriter(m_oFileStream);
                        m_oStreamWriter.AutoFlush = true;
                    }

                    m_oStreamWriter.WriteLine(nTotalFilesUploaded.ToString());
                    m_oStreamWriter.WriteLine(nTotalBytesUploaded.ToString());

                    // Closing the stream flushes the writer's output and releases the file, and
                    // the fields are reset so the next call opens it again.
                    m_oFileStream.Close();
                    m_oStreamWriter = null;
                    m_oFileStream = null;

                }
                
            }
            catch (Exception es)
            {
                // Failures are only logged; the caller receives no signal.
                KHelper.fnCaptureInfoToLogs("ERROR: " + es.Message);
            }
        }
        //--------------------------------------------------

        // fnReadStatistics
        //--------------------
        public string fnReadStatistics(int nDay)
        {
            string strOutput = "";
            try
            {
                DateTime oDateUtchCurrrent = DateTime.UtcNow;
                DateTime oStatDate = oDateUtchCurrrent.Subtract(new TimeSpan(nDay, 0, 0, 0, 0));
                string strTargetStatisticsFilename = Path.Combine(m_strStatisticsFolder, (oStatDate.ToString("yyyy-MM-dd") + ".csv"));
                {
                    string strFilesUploaded = "0";
                    string strBytesUploaded = "0";
                    if (System.IO.File.Exists(strTargetStatisticsFilename))
                    {
                        try
                        {
                            string[] lines = System.IO.File.ReadAllLines(strTargetStatisticsFilename);
                            strFilesUploaded = lines[0];
                            strBytesUploaded = lines[1];
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The result is one stat element with day, total_files_uploaded and
                    // total_bytes_uploaded, for example
                    // <total_files_uploaded>4</total_files_uploaded>.
                    strOutput = "<stat>";
                    strOutput = strOutput + "<day>" + oStatDate.ToString("yyyy-MM-dd") + "</day>";
                    strOutput = strOutput + "<total_files_uploaded>" + strFilesUploaded + "</total_files_uploaded>";
                    strOutput = strOutput + "<total_bytes_uploaded>" + strBytesUploaded + "</total_bytes_uploaded>";
                    strOutput = strOutput + "</stat>";
                }
            }
            catch (Exception)
            {
            }

            return strOutput;
        }
        //--------------------------------------------------

    }

    #endregion


    #region SysLogger
    /// <summary>
    /// Sends messages to a named log4net logger, which is configured on first use of the class.
    /// </summary>
    public class SysLogger
    {
        private static readonly ILog logger = LogManager.GetLogger("Quatefen");

        /// <summary>
        /// The static constructor runs fnInitialize once, before any member of the class is first
        /// used.
        /// </summary>
        static SysLogger()
        {
            fnInitialize();
        }

        /// <summary>
        /// Uses Log4Net.config.xml from the configured appliance folder when that file exists.
        /// Otherwise it uses log4net's default configuration, taken from the application
        /// configuration file.
        /// </summary>
        public static void fnInitialize()
        {
            // Search for sys log config file....
            string strAppliancePath = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");
            if (!String.IsNullOrEmpty(strAppliancePath))
            {
                // A Windows-style separator is appended so the file name can be joined by plain
                // concatenation.
                if (!strAppliancePath.EndsWith("\\"))
                {
                    strAppliancePath = strAppliancePath + "\\";
                }
                string strFilename = strAppliancePath + "Log4Net.config.xml";
                if (System.IO.File.Exists(strFilename))
                {
                    // Load file....
                    log4net.Config.XmlConfigurator.ConfigureAndWatch(new System.IO.FileInfo(strFilename));
                    
                    FileLog.fnLogToFile("Syslog Initialized From File:" + strFilename);
                }
                else
                {
                    log4net.Config.XmlConfigurator.Configure();
                    FileLog.fnLogToFile("Syslog Initialized");
                }
            }
            else
            {
                log4net.Config.XmlConfigurator.Configure();
            }
        }

        /// <summary>
        /// Logs once at the given severity. An audit message is logged a second time under the
        /// syslog Audit facility, so it appears twice in total.
        /// </summary>
        public static void fnLog(string strMessage, int nSeverity = (int)KSysLogSeverity.Info, bool bIsAudit = false)
        {
            string _strFinalMessage = strMessage;
            fnSysLog(_strFinalMessage, nSeverity);
            
            if(bIsAudit)
            {
                // The repository's first appender must be a RemoteSyslogAppender, or this cast
                // throws. Its facility is switched to Audit for one message and then restored, so
                // other messages keep the configured facility.
                log4net.Appender.RemoteSyslogAppender _rs = (log4net.Appender.RemoteSyslogAppender) logger.Logger.Repository.GetAppenders()[0];
                log4net.Appender.RemoteSyslogAppender.SyslogFacility _old = _rs.Facility;
                _rs.Facility = log4net.Appender.RemoteSyslogAppender.SyslogFacility.Audit;
                fnSysLog(_strFinalMessage, nSeverity);
                _rs.Facility = _old;
            }
            
        }

        /// <summary>
        /// Only the Error, Warning and Info severities map to a log call; any other value is
        /// dropped without logging.
        /// </summary>
        private static void fnSysLog(string strFinalMessage, int nSeverity = (int)KSysLogSeverity.Info)
        {
            switch (nSeverity)
            {
                case (int)KSysLogSeverity.Error:
                    logger.Error(strFinalMessage);
                    break;
                case (int)KSysLogSeverity.Warning:
                    logger.Warn(strFinalMessage);
                    break;
                case (int)KSysLogSeverity.Info:
                    logger.Info(strFinalMessage);
                    break;
            }

        }
    }
    #endregion
}
