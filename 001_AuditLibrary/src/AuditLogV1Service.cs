/*
 * Writes audit records either to dated append-only files or to a MySQL audits table, and reads
 * them back from either store. Each file record is one line: a Base64 string of a
 * binary-serialized object, with a serialized VersionInfo header as the file's first line. File
 * writes are serialized through the shared static lock m_toLock. Database reads return the
 * matching rows as a Base64 list that is then compressed. KConfigMgr keeps an XML settings
 * document in memory and creates any missing key on first read, saving it and rewriting a log4net
 * syslog config next to the settings file.
 */
using KHelperFunctions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using ConfigReader;

namespace AuditLibrary
{
    /// <summary>
    /// Static helpers only. Files are written by fnWriteToAuditFileWithDate and read by
    /// fnReadLogToList. The database is written by fnWriteToAuditDatabase and read by
    /// fnReadFromAuditDatabase.
    /// </summary>
    public class AuditLogV1Service
    {
        /// <summary>
        /// Appends one record to a file named from the date in yyyy_MM_dd form with the suffix
        /// _V1.audit, inside the given folder. It returns true or throws; it never returns false.
        /// </summary>
        public static bool fnWriteToAuditFileWithDate(string strAuditFolderPath, DateTime date, AuditLogV1 auditLogV1)
        {
            bool bAuditTrailed = false;
            try
            {
                // Every record for the same calendar day goes to one file, whatever the time part
                // of the date.
                string strAuditFilePath = Path.Combine(strAuditFolderPath, date.ToString("yyyy_MM_dd") + "_V1.audit");
                // Holding the lock across the existence check and the write stops two threads from
                // both finding the file empty and both writing a header. The lock is static, so it
                // covers threads in this process only.
                lock(m_toLock)
                {
                    
                    // A missing or zero-length file gets the version header first, so that the
                    // first line is always the header fnReadLogToList skips.
                    if(File.Exists(strAuditFilePath) && new FileInfo(strAuditFilePath).Length > 0)
                    {
                        // Base64 output has no line breaks, so each WriteLine produces exactly one
                        // record line.
                        string strSeralisedData = Common.fnSeraliseIntoBase64Object(auditLogV1);
                        StreamWriter sr = File.AppendText(strAuditFilePath);
                        sr.WriteLine(strSeralisedData);
                        sr.Close();
                    }
                    else
                    {
                        // Only version "1" is written. The second argument stays empty.
                        VersionInfo versionInfo = new VersionInfo("1", "");

                        string strVersionInfoSeralisedData = Common.fnSeraliseIntoBase64Object(versionInfo);
                        string strSeralisedData = Common.fnSeraliseIntoBase64Object(auditLogV1);
                        StreamWriter sr = File.AppendText(strAuditFilePath);
                        sr.WriteLine(strVersionInfoSeralisedData);
                        sr.WriteLine(strSeralisedData);
                        sr.Close();
                    }
                }
                bAuditTrailed = true;
            }
            catch (Exception)
            {
                throw;
            }
            return bAuditTrailed;
        }

        /// <summary>
        /// Inserts one audit row. Before the insert it looks up a corporate id and, when nUserID is
        /// -1, a user id, using strLoggedInUser. It returns true only when the insert reports
        /// exactly one affected row.
        /// </summary>
        public static bool fnWriteToAuditDatabase(AuditLogV1 auditLogV1, long nUserID)
        {
            bool bAuditTrailed = false;
            MySqlConnection connection = null;
            MySqlCommand command = null;
            MySqlDataReader dataReader = null;
            try
            {
                // The connection is opened here and closed in finally, so this method owns it,
                // unlike fnReadFromAuditDatabase.
                string str_Connection = ConfigReader.ConfigReader.fnReadConnectionString("quatefendb");
                connection = new MySqlConnection(str_Connection);
                connection.Open();
                // -1 means "not found". It is inserted as-is when no lookup matches.
                long nCorpID = -1;
                long nCorpUserID = nUserID;
                // First lookup: the account that owns a domain linked to a key whose email equals
                // the logged-in user. Only the first matching row is read.
                string query = "SELECT domains.user_master_id FROM domains, r_domain_keys, keysdata WHERE r_domain_keys.keys_id=keysdata.keys_id AND domains.domain_id=r_domain_keys.domain_id AND keysdata.email=@email";
                command = new MySqlCommand(query, connection);
                command.Parameters.Add("@email", MySqlDbType.VarString).Value = auditLogV1.strLoggedInUser;
                dataReader = command.ExecuteReader();
                if (dataReader.Read())
                {
                    // Going through ToString means a NULL column gives "", and Convert.ToInt64("")
                    // throws a FormatException, which propagates to the caller.
                    nCorpID = Convert.ToInt64(dataReader["user_master_id"].ToString());
                }
                // The reader must be closed before the next command runs on the same connection,
                // because the MySQL connector allows only one open reader per connection.
                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader = null;
                }

                // Fallback: treat the logged-in user as a login id when no domain key matched.
                if (nCorpID == -1)
                {
                    query = "SELECT user_master.user_master_id from user_master WHERE loginid=@loginid";
                    command = new MySqlCommand(query, connection);
                    command.Parameters.Add("@loginid", MySqlDbType.VarString).Value = auditLogV1.strLoggedInUser;
                    dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        nCorpID = Convert.ToInt64(dataReader["user_master_id"].ToString());
                    }
                    if (dataReader != null)
                    {
                        dataReader.Close();
                        dataReader = null;
                    }
                }

                // A retail user id is looked up only when the caller passed -1 and there is a user
                // to search by. Otherwise the caller's id is inserted unchanged.
                if (!string.IsNullOrEmpty(auditLogV1.strLoggedInUser) && nCorpUserID == -1)
                {
                    query = "select user_master_id from r_retail_users_keys, keysdata WHERE r_retail_users_keys.keys_id=keysdata.keys_id AND keysdata.email=@email";
                    command = new MySqlCommand(query, connection);
                    command.Parameters.Add("@email", MySqlDbType.VarString).Value = auditLogV1.strLoggedInUser;
                    dataReader = command.ExecuteReader();
                    if (dataReader.Read())
                    {
                        nCorpUserID = Convert.ToInt64(dataReader["user_master_id"].ToString());
                    }
                    if (dataReader != null)
                    {
                        dataReader.Close();
                        dataReader = null;
                    }
                }

                // Column order and parameter names must match pairwise. AddWithValue below binds
                // by name, so the order in which the parameters are added does not matter.
                query = "INSERT INTO quatefen_audits " +
                        "(user_master_id, loggedinuser, owneridentity,  corporate_id, action,  agent,  recipients,  securedobject,  details,  oldvalue,  newvalue,  affectedidentity,  datetime) " +
                        "VALUES " +
                        "(@user_master_id, @loggedinuser, @owneridentity,  @corporate_id, @action,  @agent,  @recipients,  @securedobject,  @details,  @oldvalue,  @newvalue,  @affectedidentity,  @datetime)";
                command = new MySqlCommand(query, connection);
                command.Parameters.AddWithValue("@loggedinuser", auditLogV1.strLoggedInUser);
                command.Parameters.AddWithValue("@owneridentity", auditLogV1.strOwnerIdentity);
                command.Parameters.AddWithValue("@user_master_id", nCorpUserID);
                command.Parameters.AddWithValue("@corporate_id", nCorpID);
                command.Parameters.AddWithValue("@action", auditLogV1.strAction);
                command.Parameters.AddWithValue("@agent", auditLogV1.strAgent);
                command.Parameters.AddWithValue("@recipients", auditLogV1.strRecipients);
                command.Parameters.AddWithValue("@securedobject", auditLogV1.strSecuredObject);
                command.Parameters.AddWithValue("@details", auditLogV1.strDetails);
                command.Parameters.AddWithValue("@oldvalue", auditLogV1.strOldValue);
                command.Parameters.AddWithValue("@newvalue", auditLogV1.strNewValue);
                command.Parameters.AddWithValue("@affectedidentity", auditLogV1.strAffectedIdentity);
                // The timestamp is bound as the record's string. Its format must therefore be one
                // MySQL accepts for the datetime column, or the insert fails or stores a wrong
                // value.
                command.Parameters.AddWithValue("@datetime", auditLogV1.strDateTime);
                if (command.ExecuteNonQuery() == 1)
                {
                    bAuditTrailed = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This covers readers left open when a lookup threw part-way. On the normal path
                // each reader was already closed and set to null.
                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader = null;
                }
                if(connection != null)
                {
                    connection.Close();
                }
            }
            return bAuditTrailed;
        }

        /// <summary>
        /// Despite the parameter name, the argument is opened as a file path. It is normally one
        /// dated file written by fnWriteToAuditFileWithDate. It returns the decoded records in file
        /// order, without the header line.
        /// </summary>
        public static List<AuditLogV1> fnReadLogToList(string strAuditFolderPath)
        {
            List<AuditLogV1> lAuditLogs = new List<AuditLogV1>();
            // Every exception is swallowed. A missing file gives an empty list, and a bad line
            // keeps only the records read before it.
            try
            {
                bool bReadVersionSoFar = false;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(strAuditFolderPath))
                {
                    string strCurrentLine = sr.ReadLine();
                    // Reading stops at end of file and also at the first blank line. Any records
                    // after a blank line are never read.
                    while (!string.IsNullOrEmpty(strCurrentLine))
                    {
                        if (!bReadVersionSoFar)
                        {
                            // The header is skipped without being decoded, so its version is never
                            // checked.
                            bReadVersionSoFar = true;//1st line is version info
                        }
                        else
                        {
                            //Deseralise 1 to N lines to get list of objects
                            AuditLogV1 auditLogV1 = (AuditLogV1)Common.fnDeSearaliseFromBase64String(strCurrentLine);
                            // Null or empty fields are normalised to "", so callers can use every
                            // string field without null checks.
                            if (string.IsNullOrEmpty(auditLogV1.strLoggedInUser))
                            {
                                auditLogV1.strLoggedInUser = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strOwnerIdentity))
                            {
                                auditLogV1.strOwnerIdentity = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strAction))
                            {
                                auditLogV1.strAction = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strAgent))
                            {
                                auditLogV1.strAgent = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strRecipients))
                            {
                                auditLogV1.strRecipients = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strSecuredObject))
                            {
                                auditLogV1.strSecuredObject = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strDetails))
                            {
                                auditLogV1.strDetails = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strOldValue))
                            {
                                auditLogV1.strOldValue = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strNewValue))
                            {
                                auditLogV1.strNewValue = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strAffectedIdentity))
                            {
                                auditLogV1.strAffectedIdentity = "";
                            }
                            if (string.IsNullOrEmpty(auditLogV1.strDateTime))
                            {
                                auditLogV1.strDateTime = "";
                            }
                            lAuditLogs.Add(auditLogV1);
                        }
                        strCurrentLine = sr.ReadLine();
                    }
                }
            }
            catch (Exception)
            {
            }
            return lAuditLogs;
        }

        /// <summary>
        /// Returns audit rows whose datetime falls inside the inclusive day range, newest first.
        /// The result is compressed Base64 of the serialized List&lt;AuditLogV1&gt;, or "" when
        /// nothing matches. The caller owns the connection, and it must already be open; only the
        /// reader is closed here.
        /// </summary>
        public static string fnReadFromAuditDatabase(string strCondition, string strStartDate, string strEndDate, MySqlConnection connection)
        {
            string strSerialisedAuditLogs = "";
            MySqlDataReader dataReader = null;
            MySqlCommand command = null;
            try
            {
                // The two times widen the strings to whole days. For example, the same date passed
                // as start and end covers 00:00:00 through 23:59:59 of that day. The date strings
                // are parsed with the current culture, and a string that does not parse throws.
                DateTime startDate = Convert.ToDateTime(strStartDate + " 00:00:00");
                DateTime endDate = Convert.ToDateTime(strEndDate + " 23:59:59");

                string query = "SELECT * FROM quatefen_audits WHERE datetime>=@startdate AND datetime<=@enddate";
                // strCondition is inserted into the SQL text verbatim and combined with AND. The
                // caller must supply a complete expression over the table's columns.
                if (!string.IsNullOrEmpty(strCondition))
                {
                    query = query + " AND  " + strCondition;
                }
                query += " ORDER BY datetime DESC";
                command = new MySqlCommand(query, connection);
                command.Parameters.AddWithValue("@startdate", startDate);
                command.Parameters.AddWithValue("@enddate", endDate);
                dataReader = command.ExecuteReader();
                List<AuditLogV1> auditLogs = new List<AuditLogV1>();
                // Every column is read through ToString, so NULL values become "" and datetime
                // values take the current culture's text form.
                while (dataReader.Read())
                {
                    //Deseralise 1 to N DataBase Rows lines to get list of Audit Objects
                    string strLoggedInUser = dataReader["loggedinuser"].ToString();
                    string strOwnerIdentity = dataReader["owneridentity"].ToString();
                    string strAction = dataReader["action"].ToString();
                    string strAgent = dataReader["agent"].ToString();
                    string strRecipients = dataReader["recipients"].ToString();
                    string strSecuredObject = dataReader["securedobject"].ToString();
                    string strDetails = dataReader["details"].ToString();
                    string strOldValue = dataReader["oldvalue"].ToString();
                    string strNewValue = dataReader["newvalue"].ToString();
                    string strAffectedIdentity = dataReader["affectedidentity"].ToString();
                    string strDateTime = dataReader["datetime"].ToString();
                    auditLogs.Add(new AuditLogV1(strLoggedInUser, strOwnerIdentity, strAction, strAgent, strRecipients,
                        strSecuredObject, strDetails, strOldValue, strNewValue, strAffectedIdentity, strDateTime));
                }
                // An empty result skips both serialization and compression, so callers must test
                // for "" before decompressing.
                if (auditLogs.Count > 0)
                {
                    strSerialisedAuditLogs = Common.fnSeraliseIntoBase64Object(auditLogs);
                    // The list is first serialized to Base64 and then passed through KZip.
                    // Decoding needs both steps in reverse order.
                    strSerialisedAuditLogs = KZip.fnCompressStringData(strSerialisedAuditLogs, null);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader = null;
                }
            }
            return strSerialisedAuditLogs;
        }

        /// <summary>
        /// This one object guards all file writes. It is public, so other code can take the same
        /// lock to coordinate with the audit writers.
        /// </summary>
        public static object m_toLock = new object();
    }

    /// <summary>
    /// Written as the first line of every audit file. [Serializable] is required because
    /// BinaryFormatter refuses types that lack it.
    /// </summary>
    [Serializable]
    public class VersionInfo
    {
        /// <summary>
        /// BinaryFormatter stores the compiler-generated backing fields, so these values are kept
        /// in the file even though the properties are private.
        /// </summary>
        private string strVersion
        {
            get;
            set;
        }
        private string strOtherInfo
        {
            get;
            set;
        }
        public VersionInfo(string _strVersion, string _strOtherInfo)
        {
            strVersion = _strVersion;
            strOtherInfo = _strOtherInfo;
        }
    }

    /// <summary>
    /// Converts between objects and Base64 text via BinaryFormatter. Both the file format and the
    /// database export depend on it.
    /// </summary>
    class Common
    {
        /// <summary>
        /// The object and everything it references must be [Serializable], or Serialize throws and
        /// the catch rethrows it unchanged.
        /// </summary>
        public static string fnSeraliseIntoBase64Object(Object objectToSeralise)
        {
            string strBase64SeralisedObject = "";
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                MemoryStream ms = new MemoryStream();
                bf.Serialize(ms, objectToSeralise);
                byte[] bytesToSeralise = ms.ToArray();
                strBase64SeralisedObject = Convert.ToBase64String(bytesToSeralise);
            }
            catch (Exception)
            {
                throw;
            }
            return strBase64SeralisedObject;
        }

        /// <summary>
        /// The caller casts the result. Text that is not valid Base64 throws a FormatException
        /// before BinaryFormatter is reached.
        /// </summary>
        public static Object fnDeSearaliseFromBase64String(string base64StringOfObjectWhichIsSearlised)
        {
            Object objDeserialisedOject = null;
            try
            {
                byte[] bytes = Convert.FromBase64String(base64StringOfObjectWhichIsSearlised);
                MemoryStream ms = new MemoryStream(bytes);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                objDeserialisedOject = bf.Deserialize(ms);
            }
            catch (Exception)
            {
                throw;
            }
            return objDeserialisedOject;
        }
    }

    /// <summary>
    /// Holds an XML settings document in memory. Keys are located by descendant XPath as
    /// top//first[//second]. Reads create missing keys, and fnUpdate writes the document back to
    /// m_strPath.
    /// </summary>
    class KConfigMgr
    {

        /// <summary>
        /// Stays null when there is no content to load. Every read then returns its default and
        /// every write does nothing.
        /// </summary>
        private System.Xml.XmlDocument m_objXML;
        /// <summary>
        /// Empty when the manager was built from XML text. fnReload then does nothing, and
        /// fnUpdate's Save on "" throws and is swallowed.
        /// </summary>
        private string m_strPath = "";
        /// <summary>
        /// When bPath is true, strPath is a file to load; a missing file gives a document with just
        /// the root element. When bPath is false, strPath is itself the XML text.
        /// </summary>
        public KConfigMgr(string strPath, bool bPath = true)
        {
            try
            {
                string strContent = "";
                if (bPath)
                {
                    m_strPath = strPath;
                    if (File.Exists(strPath))
                    {
                        strContent = File.ReadAllText(strPath);
                    }
                    else
                    {
                        strContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?><quatefen_config></quatefen_config>";
                    }
                }
                else
                {
                    strContent = strPath;
                }

                if (strContent.Length > 0)
                {
                    m_objXML = new System.Xml.XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities
                    // referenced by the document.
                    m_objXML.XmlResolver = null;
                    m_objXML.LoadXml(strContent);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Replaces the in-memory document with the file's current contents, discarding any changes
        /// that were not saved. Unlike the constructor, parse errors here propagate to the caller.
        /// </summary>
        public void fnReload()
        {
            // A manager built from XML text has no file behind it; the loaded document stays.
            if (string.IsNullOrEmpty(m_strPath))
            {
                return;
            }
            string strContent = "";
            if (File.Exists(m_strPath))
            {
                strContent = File.ReadAllText(m_strPath);
            }
            else
            {
                strContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?><quatefen_config></quatefen_config>";
            }
            if (!string.IsNullOrEmpty(strContent))
            {
                m_objXML = new System.Xml.XmlDocument();
                m_objXML.XmlResolver = null;
                m_objXML.LoadXml(strContent);
            }
        }
        /// <summary>
        /// Returns -1 when the key is missing, empty, or not a valid Int32. Reading a missing key
        /// also creates it through fnGetStringValue.
        /// </summary>
        public int fnGetIntValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            int nKeyValue = -1;
            string strKeyValue = fnGetStringValue(strTopLevelKey, strFirstLevelKey, strSecondLevelKey);
            if (!string.IsNullOrEmpty(strKeyValue))
            {
                try
                {
                    nKeyValue = Convert.ToInt32(strKeyValue);
                }
                catch
                {
                }
            }
            return nKeyValue;
        }
        /// <summary>
        /// Returns the inner text of the first match in document order, or "" when there is none. A
        /// missing key is created empty, saved and reloaded, so a later read finds it. Example:
        /// ("syslog","syslogserver") searches //syslog//syslogserver.
        /// </summary>
        public string fnGetStringValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            string strKeyValue = "";
            try
            {
                if (m_objXML != null)
                {
                    string strXPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                    if ((strSecondLevelKey != null) && (strSecondLevelKey.Length > 0))
                    {
                        strXPath = strXPath + "//" + strSecondLevelKey;
                    }
                    System.Xml.XmlNode objNode = m_objXML.SelectSingleNode(strXPath);
                    if (objNode != null)
                    {
                        strKeyValue = objNode.InnerText;
                    }
                    else
                    {
                        // Recursion through fnUpdate ends. On a file without syslog keys, reading
                        // syslogserver creates it, and fnUpdate reads it back, now present. It
                        // then reads syslogserverport, which is missing, so that key is created
                        // and a nested fnUpdate finds both.
                        fnSetValue("", strTopLevelKey, strFirstLevelKey, strSecondLevelKey);
                        fnUpdate();
                        fnReload();
                    }
                }
            }
            catch (Exception e)
            {
                KHelper.fnCaptureExceptionToLogs("HybridTools", "Application", "fnGetStringValue", e, strTopLevelKey);
            }
            return strKeyValue;
        }
        /// <summary>
        /// Changes only the in-memory document; fnUpdate must be called to save. It returns false
        /// only when an exception occurs, for example when the root element is missing and
        /// AppendChild is called on null.
        /// </summary>
        public bool fnSetValue(string strValue, string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            bool bKeyValueSet = true;
            try
            {
                if (m_objXML != null)
                {
                    // New top-level keys are appended under this root element. The lookup of an
                    // existing top-level key searches the whole document.
                    System.Xml.XmlNode objRootNode = m_objXML.SelectSingleNode("//quatefen_config");

                    string strXPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                    if ((strSecondLevelKey != null) && (strSecondLevelKey.Length > 0))
                    {
                        strXPath = strXPath + "//" + strSecondLevelKey;
                    }

                    System.Xml.XmlNode objSecondNode = m_objXML.SelectSingleNode(strXPath);
                    if (objSecondNode != null)
                    {
                        objSecondNode.InnerText = strValue;
                    }
                    else
                    {
                        // Each missing level is created in turn. Existing levels are reused, so
                        // repeated calls do not add duplicate elements.
                        strXPath = "//" + strTopLevelKey;

                        System.Xml.XmlNode objThirdNode = null;
                        System.Xml.XmlNode objNewThirdNode = null;
                        System.Xml.XmlNode objSecondNode2 = null;

                        objThirdNode = m_objXML.SelectSingleNode(strXPath);
                        if (objThirdNode == null)
                        {
                            objThirdNode = m_objXML.CreateNode(System.Xml.XmlNodeType.Element, strTopLevelKey, null);
                            objRootNode.AppendChild(objThirdNode);
                        }
                        strXPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                        objSecondNode2 = m_objXML.SelectSingleNode(strXPath);
                        if (objSecondNode2 == null)
                        {
                            objSecondNode2 = m_objXML.CreateNode(System.Xml.XmlNodeType.Element, strFirstLevelKey, null);
                            objThirdNode.AppendChild(objSecondNode2);
                        }

                        if ((strSecondLevelKey != null) && (strSecondLevelKey.Length > 0))
                        {
                            strXPath = strXPath + "//" + strSecondLevelKey;
                            System.Xml.XmlNode objNewNode = m_objXML.SelectSingleNode(strXPath);
                            if (objNewNode == null)
                            {
                                objNewNode = m_objXML.CreateNode(System.Xml.XmlNodeType.Element, strSecondLevelKey, null);
                                objSecondNode2.AppendChild(objNewNode);
                            }
                            objNewThirdNode = objNewNode;
                        }
                        else
                        {
                            objNewThirdNode = objSecondNode2;
                        }

                        // Setting InnerText replaces any child elements of the target node with a
                        // single text node.
                        objNewThirdNode.InnerText = strValue;

                        objThirdNode = null;
                        objSecondNode2 = null;
                        objNewThirdNode = null;
                    }
                }
            }
            catch (Exception)
            {
                bKeyValueSet = false;
            }

            return bKeyValueSet;
        }

        /// <summary>
        /// Saves the document to m_strPath, then regenerates the log4net file from the current
        /// syslog server and port keys. All failures are swallowed, so callers cannot tell whether
        /// either write happened.
        /// </summary>
        public void fnUpdate()
        {
            try
            {
                if (m_objXML != null)
                {
                    m_objXML.Save(m_strPath);

                    // These reads can create missing syslog keys, which re-enters fnUpdate and
                    // saves again before this call continues.
                    string strServer = fnGetStringValue("syslog", "syslogserver");
                    string strPort = fnGetStringValue("syslog", "syslogserverport");

                    string strLog4Net = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><log4net><appender name=\"QuatefenSyslogAppender\" type=\"log4net.Appender.RemoteSyslogAppender\"><facility value=\"Local7\" /><identity value=\"Quatefen\" /><layout type=\"log4net.Layout.PatternLayout\" value=\"%level %message%newline\" /><remoteAddress value=\"" + strServer + "\" /><remotePort value=\"" + strPort + "\" /></appender><root><priority value=\"DEBUG\" /><appender-ref ref=\"QuatefenSyslogAppender\" /></root></log4net>";
                    // The log4net file goes in the settings file's folder. For example,
                    // C:\app\cfg.xml gives C:\app\Log4Net.config.xml. A path without a backslash
                    // makes Substring throw, after the settings have already been saved.
                    string strPath = m_strPath.Substring(0, m_strPath.LastIndexOf("\\"));
                    strPath += "\\Log4Net.config.xml";
                    System.IO.File.WriteAllText(strPath, strLog4Net);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false", ignoring case and surrounding
        /// whitespace. Any other text throws and yields false. A missing key is created as "false",
        /// saved and reloaded. Unlike fnGetStringValue, failures here are not logged.
        /// </summary>
        internal bool fnGetBooleanValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            bool bKeyValue = false;
            try
            {
                if (m_objXML != null)
                {
                    string strXPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                    if ((strSecondLevelKey != null) && (strSecondLevelKey.Length > 0))
                    {
                        strXPath = strXPath + "//" + strSecondLevelKey;
                    }
                    System.Xml.XmlNode objNode = m_objXML.SelectSingleNode(strXPath);
                    if (objNode != null)
                    {
                        bKeyValue = Convert.ToBoolean(objNode.InnerText);
                    }
                    else
                    {
                        fnSetValue("false", strTopLevelKey, strFirstLevelKey, strSecondLevelKey);
                        fnUpdate();
                        fnReload();
                    }
                }
            }
            catch (Exception)
            {
            }
            return bKeyValue;
        }
    }
}
