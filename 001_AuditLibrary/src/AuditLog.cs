/*
 * Records audit entries and reads them back, choosing the store from how the host is set up.
 * fnMakeLogEntry asks fnIsApplianceServer whether the configured appliance folder holds the config
 * file. On an appliance it writes either a dated audit file in the folder from fnGetAuditPath or,
 * when SQL logging is requested, a row in MySQL or SQL Server. fnGetDBServerType and
 * fnGetDBConnectionString pick that database, and the entry falls back to the file when either
 * setting is unusable. On other hosts the entry and user id go to AuditLogV1Service's database
 * writer. fnGDPRMakeLogEntry writes per-identity files only, and fnGetAuditLisingForSecureSign
 * reads rows back from the SQL table; every helper rereads the configuration on each call, so
 * nothing is cached.
 */
using KHelperFunctions;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace AuditLibrary
{
    /// <summary>
    /// Has only static members and no fields, so every call works from the configuration and
    /// storage as they are at that moment.
    /// </summary>
    public class AuditLog
    {
        /// <summary>
        /// Returns true only when the chosen store reports success: the file writer's result, the
        /// cloud writer's result, or exactly one inserted SQL row. nUserID defaults to -1 and is
        /// used only on the non-appliance path. Errors inside the SQL branches are logged and
        /// become false. Other exceptions propagate to the caller, such as those from
        /// fnGetAuditPath or the file writer.
        /// </summary>
        public static bool fnMakeLogEntry(
                                        string strLoggedInUser,
                                        string strOwnerIdentity,
                                        string strAction,
                                        string strAgent,
                                        string strRecipients,
                                        string strSecuredObject,
                                        string strDetails,
                                        string strOldValue,
                                        string strNewValue,
                                        string strAffectedIdentity,
                                        string strDateTime,
                                        bool bLogToSQL,
                                        long nUserID = -1
                                        )
        {
            bool bReturn = false;
            try
            {
                DateTime date1;
                // TryParse leaves date1 at DateTime.MinValue when strDateTime is empty or cannot
                // be parsed. date1 only selects the dated audit file; the raw string is what gets
                // stored in the entry object and the SQL row.
                DateTime.TryParse(strDateTime, out date1);

                // Evaluated before the appliance test, so on an appliance it also creates the gss
                // folder and its audit subfolder even when the entry ends up in SQL. When the
                // setting is empty or the config file is absent, it returns an empty string.
                string strAuditPath = AuditLog.fnGetAuditPath();

                // The entry object gets the same eleven strings passed in, with nulls turned into
                // empty strings by its constructor. The SQL inserts below bind the raw parameters,
                // not this object.
                AuditLogV1 objAuditLog = new AuditLogV1(strLoggedInUser,
                                                        strOwnerIdentity,
                                                        strAction,
                                                        strAgent,
                                                        strRecipients,
                                                        strSecuredObject,
                                                        strDetails,
                                                        strOldValue,
                                                        strNewValue,
                                                        strAffectedIdentity,
                                                        strDateTime);

                // This test alone decides where an entry can go: on an appliance it stays local (a
                // file or the configured SQL server); on any other host it goes to
                // AuditLogV1Service.
                if (fnIsApplianceServer())
                {
                    KHelper.fnCaptureInfoToLogs("Server is an appliacne hence making entry in audits folder", false);
                    // bLogToSQL only matters on an appliance; when it is false the entry goes
                    // straight to the audit folder, with the file chosen by date1.
                    if (!bLogToSQL)
                    {
                        bReturn = AuditLogV1Service.fnWriteToAuditFileWithDate(strAuditPath, date1, objAuditLog);
                    }
                    else
                    {
                        // login in SQL database
                        string strDBConnectionString = AuditLog.fnGetDBConnectionString();
                        // -1 means the appliance setting or config file is missing. 0 selects
                        // MySQL and 1 selects SQL Server; any other number falls through to the
                        // file writer further down.
                        int nDbType = AuditLog.fnGetDBServerType();
                        // An empty connection string sends the entry to the file instead. This
                        // covers a missing config file as well as a stored value that comes back
                        // empty.
                        if (!string.IsNullOrEmpty(strDBConnectionString))
                        {
                            // supported server type?
                            if (nDbType == 0 || nDbType == 1)
                            {
                                // mysql
                                if (nDbType == 0)
                                {
                                    // Declared outside the try so the finally block can close a
                                    // connection that opened before a later step threw.
                                    MySqlConnection objMySQLConn = null;

                                    try
                                    {
                                        // Uses the connection string exactly as returned from
                                        // fnGetDBConnectionString, so its credentials and database
                                        // name decide where the table is created.
                                        objMySQLConn = new MySqlConnection(strDBConnectionString);
                                        objMySQLConn.Open();

                                        // check if table exist or not
                                        string strQuery = "CREATE TABLE IF NOT EXISTS `quatefen_secure_sign_audit` " +
                                                        "(`quatefen_secure_sign_audit_id` BIGINT NOT NULL AUTO_INCREMENT," +
                                                        "`loggedinuser` VARCHAR(1024) NULL," +
                                                        "`owneridentity` VARCHAR(1024) NULL," +
                                                        "`action` VARCHAR(1024) NULL," +
                                                        "`agent` VARCHAR(1024) NULL," +
                                                        "`recipients` VARCHAR(1024) NULL," +
                                                        "`securedobject` VARCHAR(1024) NULL," +
                                                        "`details` VARCHAR(1024) NULL," +
                                                        "`oldvalue` VARCHAR(1024) NULL," +
                                                        "`newvalue` VARCHAR(1024) NULL," +
                                                        "`affectedidentity` VARCHAR(1024) NULL," +
                                                        "`datetime` DATETIME NULL,PRIMARY KEY (`quatefen_secure_sign_audit_id`));";

                                        MySqlCommand objMySQLQuery = new MySqlCommand(strQuery, objMySQLConn);
                                        // Runs for every SQL-logged entry, so the first write
                                        // against a new database creates the table. The
                                        // 1024-character columns match the cut Audit.log applies
                                        // to each text field before it calls here.
                                        objMySQLQuery.ExecuteNonQuery();

                                        // Ok insert values now
                                        strQuery = "INSERT INTO quatefen_secure_sign_audit (loggedinuser, owneridentity, " +
                                                    " action, " +
                                                    " agent, " +
                                                    " recipients, " +
                                                    " securedobject, " +
                                                    " details, " +
                                                    " oldvalue, " +
                                                    " newvalue, " +
                                                    " affectedidentity, " +
                                                    " datetime) " +
                                                    "VALUES (@loggedinuser, @owneridentity, " +
                                                    " @action, " +
                                                    " @agent, " +
                                                    " @recipients, " +
                                                    " @securedobject, " +
                                                    " @details, " +
                                                    " @oldvalue, " +
                                                    " @newvalue, " +
                                                    " @affectedidentity, " +
                                                    " @datetime)";

                                        // A fresh command is built for the insert on the same open
                                        // connection. Values are bound as parameters, so quotes or
                                        // other SQL characters in audit text are sent as data, not
                                        // as statement text.
                                        objMySQLQuery = new MySqlCommand(strQuery, objMySQLConn);

                                        objMySQLQuery.Parameters.AddWithValue("@loggedinuser", strLoggedInUser);
                                        objMySQLQuery.Parameters.AddWithValue("@owneridentity", strOwnerIdentity);
                                        objMySQLQuery.Parameters.AddWithValue("@action", strAction);
                                        objMySQLQuery.Parameters.AddWithValue("@agent", strAgent);
                                        objMySQLQuery.Parameters.AddWithValue("@recipients", strRecipients);
                                        objMySQLQuery.Parameters.AddWithValue("@securedobject", strSecuredObject);
                                        objMySQLQuery.Parameters.AddWithValue("@details", strDetails);
                                        objMySQLQuery.Parameters.AddWithValue("@oldvalue", strOldValue);
                                        objMySQLQuery.Parameters.AddWithValue("@newvalue", strNewValue);
                                        objMySQLQuery.Parameters.AddWithValue("@affectedidentity", strAffectedIdentity);
                                        // The date is bound as the original string, so turning it
                                        // into a DATETIME value is left to the database server.
                                        objMySQLQuery.Parameters.AddWithValue("@datetime", strDateTime);

                                        // Exactly one affected row counts as success; any other
                                        // count leaves bReturn false.
                                        if (objMySQLQuery.ExecuteNonQuery() == 1)
                                        {
                                            bReturn = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The failure is logged and reported as false, and no file
                                        // entry is written in its place.
                                        KHelper.fnCaptureExceptionToLogs("AuditLog", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                                        bReturn = false;
                                    }
                                    finally
                                    {
                                        // Closes the connection whether the insert succeeded or
                                        // threw.
                                        if (objMySQLConn != null)
                                        {
                                            objMySQLConn.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    // sql server
                                    // Log To SQL server
                                    SqlConnection objSQLServerConn = null;

                                    try
                                    {
                                        // Same sequence as the MySQL branch in SQL Server syntax:
                                        // a guarded table creation, a parameterised insert, and
                                        // success only on one affected row.
                                        objSQLServerConn = new SqlConnection(strDBConnectionString);
                                        objSQLServerConn.Open();
                                        // check if table exist or not
                                        string strQuery = "IF NOT EXISTS (select * from sysobjects where name='quatefen_secure_sign_audit' and xtype='U')" +
                                                            "CREATE TABLE [quatefen_secure_sign_audit](" +
                                                        "[quatefen_secure_sign_audit_id] [bigint] IDENTITY(1,1) NOT NULL," +
                                                        "[loggedinuser] [varchar](1024) NULL," +
                                                        "[owneridentity] [varchar](1024) NULL," +
                                                        "[action] [varchar](1024) NULL," +
                                                        "[agent] [varchar](1024) NULL," +
                                                        "[recipients] [varchar](1024) NULL," +
                                                        "[securedobject] [varchar](1024) NULL," +
                                                        "[details] [varchar](1024) NULL," +
                                                        "[oldvalue] [varchar](1024) NULL," +
                                                        "[newvalue] [varchar](1024) NULL," +
                                                        "[affectedidentity] [varchar](1024) NULL," +
                                                        "[datetime] [datetime] NULL," +
                                                    "CONSTRAINT [PK_quatefen_secure_sign_audit] PRIMARY KEY CLUSTERED " +
                                                    "(" +
                                                        "[quatefen_secure_sign_audit_id] ASC" +
                                                    ")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]" +
                                                    ") ON [PRIMARY]";

                                        SqlCommand objSQLQuery = new SqlCommand(strQuery, objSQLServerConn);
                                        // The IF NOT EXISTS test against sysobjects, restricted to
                                        // user tables by xtype 'U', makes the create statement do
                                        // nothing once the table exists.
                                        objSQLQuery.ExecuteNonQuery();

                                        // Ok insert values now
                                        strQuery = "INSERT INTO quatefen_secure_sign_audit (loggedinuser, owneridentity, " +
                                                    " action, " +
                                                    " agent, " +
                                                    " recipients, " +
                                                    " securedobject, " +
                                                    " details, " +
                                                    " oldvalue, " +
                                                    " newvalue, " +
                                                    " affectedidentity, " +
                                                    " datetime) " +
                                                    "VALUES (@loggedinuser, @owneridentity, " +
                                                    " @action, " +
                                                    " @agent, " +
                                                    " @recipients, " +
                                                    " @securedobject, " +
                                                    " @details, " +
                                                    " @oldvalue, " +
                                                    " @newvalue, " +
                                                    " @affectedidentity, " +
                                                    " @datetime)";

                                        objSQLQuery = new SqlCommand(strQuery, objSQLServerConn);

                                        objSQLQuery.Parameters.AddWithValue("@loggedinuser", strLoggedInUser);
                                        objSQLQuery.Parameters.AddWithValue("@owneridentity", strOwnerIdentity);
                                        objSQLQuery.Parameters.AddWithValue("@action", strAction);
                                        objSQLQuery.Parameters.AddWithValue("@agent", strAgent);
                                        objSQLQuery.Parameters.AddWithValue("@recipients", strRecipients);
                                        objSQLQuery.Parameters.AddWithValue("@securedobject", strSecuredObject);
                                        objSQLQuery.Parameters.AddWithValue("@details", strDetails);
                                        objSQLQuery.Parameters.AddWithValue("@oldvalue", strOldValue);
                                        objSQLQuery.Parameters.AddWithValue("@newvalue", strNewValue);
                                        objSQLQuery.Parameters.AddWithValue("@affectedidentity", strAffectedIdentity);
                                        objSQLQuery.Parameters.AddWithValue("@datetime", strDateTime);

                                        // As in the MySQL branch, anything other than one affected
                                        // row leaves bReturn false.
                                        if (objSQLQuery.ExecuteNonQuery() == 1)
                                        {
                                            bReturn = true;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logged and turned into false, with no fallback to the
                                        // audit file.
                                        KHelper.fnCaptureExceptionToLogs("AuditLog", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                                        bReturn = false;
                                    }
                                    finally
                                    {
                                        if (objSQLServerConn != null)
                                        {
                                            objSQLServerConn.Close();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // unknown server type, log to file system.
                                bReturn = AuditLogV1Service.fnWriteToAuditFileWithDate(strAuditPath, date1, objAuditLog);
                            }
                        }
                        else
                        {
                            // dbconn string is blank, log to file system.
                            bReturn = AuditLogV1Service.fnWriteToAuditFileWithDate(strAuditPath, date1, objAuditLog);
                        }
                    }
                }
                else
                {
                    // Non-appliance hosts ignore bLogToSQL and the audit folder; the entry and
                    // nUserID go to AuditLogV1Service, and its result becomes the return value.
                    KHelper.fnCaptureInfoToLogs("Server is *not* an appliacne hence making entry in audits folder", false);
                    // Make log entry in Cloud Database
                    bReturn = AuditLogV1Service.fnWriteToAuditDatabase(objAuditLog, nUserID);
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see exceptions from configuration reading, path
                // creation and the file or cloud writers.
                throw;
            }
            return bReturn;
        }

        /// <summary>
        /// File-only variant that stores entries in a folder per affected identity, chosen by
        /// passing strAffectedIdentity to fnGetAuditPath. It does not call fnIsApplianceServer and
        /// has no SQL branch, so it returns true only when bLogToSQL is false and the file writer
        /// succeeds; nUserID is accepted but not read.
        /// </summary>
        public static bool fnGDPRMakeLogEntry(
                                        string strLoggedInUser,
                                        string strOwnerIdentity,
                                        string strAction,
                                        string strAgent,
                                        string strRecipients,
                                        string strSecuredObject,
                                        string strDetails,
                                        string strOldValue,
                                        string strNewValue,
                                        string strAffectedIdentity,
                                        string strDateTime,
                                        bool bLogToSQL,
                                        long nUserID = -1
                                        )
        {
            bool bReturn = false;
            try
            {
                DateTime date1;
                DateTime.TryParse(strDateTime, out date1);

                // Example: with gssfolderpath D:\gss and strAffectedIdentity x, entries go under
                // D:\gss\GDPR\x\audit. An empty identity falls back to D:\gss\audit, the same
                // folder fnMakeLogEntry uses.
                string strAuditPath = AuditLog.fnGetAuditPath(true, strAffectedIdentity);

                AuditLogV1 objAuditLog = new AuditLogV1(strLoggedInUser,
                                                        strOwnerIdentity,
                                                        strAction,
                                                        strAgent,
                                                        strRecipients,
                                                        strSecuredObject,
                                                        strDetails,
                                                        strOldValue,
                                                        strNewValue,
                                                        strAffectedIdentity,
                                                        strDateTime);

                KHelper.fnCaptureInfoToLogs("Server is an appliacne hence making entry in audits folder", false);
                // With bLogToSQL true this block is skipped and bReturn stays false.
                if (!bLogToSQL)
                {
                    bReturn = AuditLogV1Service.fnWriteToAuditFileWithDate(strAuditPath, date1, objAuditLog);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bReturn;
        }
        /// <summary>
        /// A server counts as an appliance only when the configured appliance folder contains
        /// QuatefenConfig.xml. An empty setting means it is not an appliance.
        /// </summary>
        public static bool fnIsApplianceServer()
        {
            bool bIsAppliance = false;
            try
            {
                // Read from web configuration on every call. The same setting and path building
                // are repeated in fnGetAuditPath, fnGetDBConnectionString and fnGetDBServerType,
                // so a change to how the config file is located must be made in all four.
                string strSecSignFolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");

                if (!string.IsNullOrEmpty(strSecSignFolder))
                {
                    // A trailing backslash is added before the file name is appended, so "C:\x"
                    // and "C:\x\" both give "C:\x\QuatefenConfig.xml".
                    if (!strSecSignFolder.EndsWith("\\"))
                    {
                        strSecSignFolder += "\\";
                    }
                    strSecSignFolder = strSecSignFolder + "QuatefenConfig.xml";
                    if (File.Exists(strSecSignFolder))
                    {
                        bIsAppliance = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return bIsAppliance;
        }
        /// <summary>
        /// Returns the audit folder inside the gss folder named in the config file, creating
        /// folders that are missing. It returns an empty string when the appliance setting is empty
        /// or the config file is absent. bForGDPR with a non-empty usersEmail inserts GDPR and the
        /// email before audit; with an empty usersEmail the result is the ordinary audit folder.
        /// </summary>
        public static string fnGetAuditPath(bool bForGDPR = false, string usersEmail = "")
        {
            string strReturn = "";
            try
            {
                string strSecSignFolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");

                if (!string.IsNullOrEmpty(strSecSignFolder))
                {
                    if (!strSecSignFolder.EndsWith("\\"))
                    {
                        strSecSignFolder += "\\";
                    }
                    strSecSignFolder = strSecSignFolder + "QuatefenConfig.xml";
                    if (File.Exists(strSecSignFolder))
                    {
                        KConfigMgr objConfigMgr = new KConfigMgr(strSecSignFolder, true);

                        // The empty default means a missing gssfolderpath reaches Directory.Exists
                        // and CreateDirectory as an empty string; CreateDirectory throws for an
                        // empty path, and the catch below passes that on.
                        string strGssFolderPath = objConfigMgr.fnGetStringValue("gss", "gssfolderpath", "");

                        if (!Directory.Exists(strGssFolderPath))
                        {
                            Directory.CreateDirectory(strGssFolderPath);
                        }

                        if (bForGDPR)
                        {
                            if (usersEmail != "")
                            {
                                // Path.Combine adds separators as needed; usersEmail is used as a
                                // folder name exactly as given.
                                strReturn = Path.Combine(strGssFolderPath, "GDPR", usersEmail, "audit");
                            }
                            else
                            {
                                strReturn = Path.Combine(strGssFolderPath, "audit");
                            }
                        }
                        else
                        {
                            strReturn = Path.Combine(strGssFolderPath, "audit");
                        }

                        // CreateDirectory also builds any missing intermediate folders, so the
                        // GDPR and per-user levels appear in one call.
                        if (!Directory.Exists(strReturn))
                        {
                            Directory.CreateDirectory(strReturn);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return strReturn;
        }

        /// <summary>
        /// Returns the audit database connection string from the audit section of the config file
        /// after passing it through KSecure.SymmIOS.Decrypt. The result is empty when the appliance
        /// setting is empty or the config file is absent.
        /// </summary>
        public static string fnGetDBConnectionString()
        {
            string strDBConnString = "";
            try
            {
                string strSecSignFolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");

                if (!string.IsNullOrEmpty(strSecSignFolder))
                {
                    if (!strSecSignFolder.EndsWith("\\"))
                    {
                        strSecSignFolder += "\\";
                    }
                    strSecSignFolder = strSecSignFolder + "QuatefenConfig.xml";
                    if (File.Exists(strSecSignFolder))
                    {
                        KConfigMgr objConfigMgr = new KConfigMgr(strSecSignFolder, true);
                        string strTempConn = objConfigMgr.fnGetStringValue("audit", "dbconnectionstring", "");
                        // strDBConnString is filled only through this ref argument. The stored
                        // value is read with an empty default, so an absent setting reaches
                        // Decrypt as an empty string.
                        KSecure.SymmIOS.Decrypt(strTempConn, KSecure.Constants.IOSEXCHANGE, ref strDBConnString);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return strDBConnString;
        }

        /// <summary>
        /// Returns the dbservertype value from the audit section, or -1 when the appliance setting
        /// is empty or the config file is absent; callers treat 0 as MySQL and 1 as SQL Server.
        /// </summary>
        private static int fnGetDBServerType()
        {
            int nReturnCode = -1;
            try
            {
                string strSecSignFolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");

                if (!string.IsNullOrEmpty(strSecSignFolder))
                {
                    if (!strSecSignFolder.EndsWith("\\"))
                    {
                        strSecSignFolder += "\\";
                    }
                    strSecSignFolder = strSecSignFolder + "QuatefenConfig.xml";
                    if (File.Exists(strSecSignFolder))
                    {
                        KConfigMgr objConfigMgr = new KConfigMgr(strSecSignFolder, true);
                        nReturnCode = objConfigMgr.fnGetIntValue("audit", "dbservertype", "");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return nReturnCode;
        }

        /// <summary>
        /// Returns audit rows whose datetime lies between startDate and endDate, optionally only
        /// those whose loggedinuser equals strIdentityEmail. Only the SQL table is read, never
        /// audit files. An empty connection string or a server type other than 0 or 1 gives an
        /// empty list. A database error is logged, and the method returns whatever rows were read
        /// before it.
        /// </summary>
        public static List<AuditLogV1> fnGetAuditLisingForSecureSign(DateTime startDate, DateTime endDate, string strIdentityEmail)
        {
            List<AuditLogV1> objList = new List<AuditLogV1>();
            try
            {
                // Uses the same config-file settings as fnMakeLogEntry, so it reads the table that
                // SQL-logged entries were written to.
                string strDBConnectionString = AuditLog.fnGetDBConnectionString();
                int nDbType = AuditLog.fnGetDBServerType();
                if (!string.IsNullOrEmpty(strDBConnectionString))
                {
                    // supported server type?
                    if (nDbType == 0 || nDbType == 1)
                    {
                        // mysql
                        if (nDbType == 0)
                        {
                            MySqlConnection objMySQLConn = null;
                            MySqlDataReader objMySqlReader = null;
                            MySqlCommand objMySQLQuery = null;

                            try
                            {
                                objMySQLConn = new MySqlConnection(strDBConnectionString);
                                objMySQLConn.Open();

                                // Both bounds are inclusive. For example, an endDate whose time
                                // part is 00:00:00 leaves out entries made later that same day.
                                string strQuery = "SELECT * FROM quatefen_secure_sign_audit WHERE datetime>=@startDate AND datetime<=@endDate";

                                // An empty strIdentityEmail lists every user's entries; otherwise
                                // only rows with an exact loggedinuser match are returned.
                                if (!string.IsNullOrEmpty(strIdentityEmail))
                                {
                                    strQuery += " AND loggedinuser=@loggedinuser";
                                    objMySQLQuery = new MySqlCommand(strQuery, objMySQLConn);
                                    objMySQLQuery.Parameters.AddWithValue("@startDate", startDate);
                                    objMySQLQuery.Parameters.AddWithValue("@endDate", endDate);

                                    objMySQLQuery.Parameters.AddWithValue("@loggedinuser", strIdentityEmail);
                                }
                                else
                                {
                                    objMySQLQuery = new MySqlCommand(strQuery, objMySQLConn);
                                    objMySQLQuery.Parameters.AddWithValue("@startDate", startDate);
                                    objMySQLQuery.Parameters.AddWithValue("@endDate", endDate);
                                }

                                objMySqlReader = objMySQLQuery.ExecuteReader();

                                // Each row becomes an AuditLogV1. Columns are converted with
                                // ToString, so a database NULL becomes an empty string and
                                // datetime comes back in the current culture's format, not in the
                                // form it was written.
                                while (objMySqlReader.Read())
                                {
                                    // Get email id
                                    string strLoggedInUser = objMySqlReader["loggedinuser"].ToString();
                                    string strOwnerIdentity = objMySqlReader["owneridentity"].ToString();
                                    string strAction = objMySqlReader["action"].ToString();
                                    string strAgent = objMySqlReader["agent"].ToString();
                                    string strRecipients = objMySqlReader["recipients"].ToString();
                                    string strSecuredObject = objMySqlReader["securedobject"].ToString();
                                    string strDetails = objMySqlReader["details"].ToString();
                                    string strOldValue = objMySqlReader["oldvalue"].ToString();
                                    string strNewValue = objMySqlReader["newvalue"].ToString();
                                    string strAffectedIdentity = objMySqlReader["affectedidentity"].ToString();
                                    string strDateTime = objMySqlReader["datetime"].ToString();

                                    objList.Add(new AuditLogV1(strLoggedInUser, strOwnerIdentity, strAction, strAgent, strRecipients, strSecuredObject, strDetails, strOldValue, strNewValue, strAffectedIdentity, strDateTime));
                                }
                                // Closed and set to null here so the finally block does not close
                                // it again.
                                if (objMySqlReader != null)
                                {
                                    objMySqlReader.Close();
                                    objMySqlReader = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors are logged, not thrown, so a caller cannot tell a failed
                                // query from an empty date range.
                                KHelper.fnCaptureExceptionToLogs("AuditLog", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                            }
                            finally
                            {
                                if (objMySqlReader != null)
                                {
                                    objMySqlReader.Close();
                                    objMySqlReader = null;
                                }
                                if (objMySQLConn != null)
                                {
                                    objMySQLConn.Close();
                                }
                            }
                        }
                        else
                        {
                            // sql server

                            // Log To SQL server
                            SqlConnection objSQLServerConn = null;
                            SqlDataReader objSqlReader = null;
                            SqlCommand objMySQLQuery = null;

                            try
                            {
                                objSQLServerConn = new SqlConnection(strDBConnectionString);
                                objSQLServerConn.Open();

                                // Same inclusive range and optional user filter as the MySQL
                                // query.
                                string strQuery = "SELECT * FROM quatefen_secure_sign_audit WHERE datetime>=@startDate AND datetime<=@endDate";

                                if (!string.IsNullOrEmpty(strIdentityEmail))
                                {
                                    strQuery += " AND loggedinuser=@loggedinuser";
                                    objMySQLQuery = new SqlCommand(strQuery, objSQLServerConn);
                                    objMySQLQuery.Parameters.AddWithValue("@startDate", startDate);
                                    objMySQLQuery.Parameters.AddWithValue("@endDate", endDate);

                                    objMySQLQuery.Parameters.AddWithValue("@loggedinuser", strIdentityEmail);
                                }
                                else
                                {
                                    objMySQLQuery = new SqlCommand(strQuery, objSQLServerConn);
                                    objMySQLQuery.Parameters.AddWithValue("@startDate", startDate);
                                    objMySQLQuery.Parameters.AddWithValue("@endDate", endDate);
                                }

                                objSqlReader = objMySQLQuery.ExecuteReader();

                                while (objSqlReader.Read())
                                {
                                    // Get email id
                                    string strLoggedInUser = objSqlReader["loggedinuser"].ToString();
                                    string strOwnerIdentity = objSqlReader["owneridentity"].ToString();
                                    string strAction = objSqlReader["action"].ToString();
                                    string strAgent = objSqlReader["agent"].ToString();
                                    string strRecipients = objSqlReader["recipients"].ToString();
                                    string strSecuredObject = objSqlReader["securedobject"].ToString();
                                    string strDetails = objSqlReader["details"].ToString();
                                    string strOldValue = objSqlReader["oldvalue"].ToString();
                                    string strNewValue = objSqlReader["newvalue"].ToString();
                                    string strAffectedIdentity = objSqlReader["affectedidentity"].ToString();
                                    string strDateTime = objSqlReader["datetime"].ToString();

                                    objList.Add(new AuditLogV1(strLoggedInUser, strOwnerIdentity, strAction, strAgent, strRecipients, strSecuredObject, strDetails, strOldValue, strNewValue, strAffectedIdentity, strDateTime));
                                }
                                if (objSqlReader != null)
                                {
                                    objSqlReader.Close();
                                    objSqlReader = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // As in the MySQL branch, the error is logged and the rows read so
                                // far are returned.
                                KHelper.fnCaptureExceptionToLogs("AuditLog", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                            }
                            finally
                            {
                                if (objSqlReader != null)
                                {
                                    objSqlReader.Close();
                                    objSqlReader = null;
                                }
                                if (objSQLServerConn != null)
                                {
                                    objSQLServerConn.Close();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return objList;
        }
    }
}
