/*
 * Records account events as rows of the event_tracking table, fills each row from the account
 * tables and copies selected fields into a leads and lead-lists schema. A caller builds the object
 * in one of three ways: blank, from an event name, date, email and IP, or by loading an existing
 * row by id. It then inserts the object to get event_tracking_id and calls
 * fnGetAllDetailsForEntryAndUpdateToDatabase, whose per-event helpers each fill some properties
 * and rewrite the whole row keyed by that id. fnUpdateMautic reads the same properties to create
 * or update the lead matched by email, and for NEW_IDENTITY and ACCEPTED_IDENTITY to move that
 * lead between lead lists. Every method shares the instance's properties and a caller-supplied
 * MySqlConnection, which must already be open; only the insert can open and close its own.
 */
using ConfigReader;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace KHelperFunctions
{
    public class EventTracking
    {
        /// <summary>
        /// Values stored in event_name. The detail dispatcher and the lead-list steps compare
        /// against them with ==, an ordinal, case-sensitive match, so a name read back from the
        /// database must equal one of these exactly or it takes the invalid-name path and neither
        /// list branch.
        /// </summary>
        public const string ACCEPTED_IDENTITY = "ACCEPTED IDENTITY";
		public const string NEW_IDENTITY = "NEW IDENTITY";
        public const string ACCOUNT_CONVERTED = "ACCOUNT CONVERTED";
        public const string STATUS_CHANGED = "STATUS CHANGED";
        public const string DETAILS_UPDATED = "DETAILS UPDATED";
        public const string INVITE_COUNT_UPDATED = "INVITE COUNT UPDATED";
        public const string DEVICE_ACCESS = "DEVICE ACCESS";

        /// <summary>
        /// Primary key of the event_tracking row. It stays 0 until the insert reads back the new id
        /// or a row is loaded, and it is the only WHERE condition of
        /// fnUpdateEventTrackingRecordToDB, so every save writes to whichever row carries this id.
        /// </summary>
        public long event_tracking_id { get; set; }
        /// <summary>
        /// Selects which detail helpers run and which lead-list branch applies; see the constants
        /// above.
        /// </summary>
        public string event_name { get; set; }
        /// <summary>
        /// Used as the row's event date and, in the leads tables, as date_added for a new lead and
        /// as the acceptance date for ACCEPTED_IDENTITY.
        /// </summary>
        public DateTime event_date { get; set; }
        /// <summary>
        /// Key for most lookups: keysdata rows, the domain, and the lead matched in the leads table
        /// are all found by this address.
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// Copied from keysdata.key_type. The value 0 picks the corporate branches in
        /// fnGetKeyBackupType and in the lead-list choices; any other value takes the individual or
        /// potential branches.
        /// </summary>
        public int account_type { get; set; }
        public string domain { get; set; }
        /// <summary>
        /// No constructor sets this, so it holds default(DateTime) until fnGetInvitedByDetails or a
        /// load fills it; it is then copied into the lead as the invited date.
        /// </summary>
        public DateTime invited_date { get; set; }
        public string invited_by_name { get; set; }
        public string invited_by_email { get; set; }
        public string status { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string invite_url { get; set; }
        /// <summary>
        /// Holds one of the four labels chosen in fnGetKeyBackupType, or "" when that step has not
        /// run for this object.
        /// </summary>
        public string keybackup { get; set; }
        /// <summary>
        /// Copied from keysdata.invites_sent by fnGetInviteCount and passed on to the lead record.
        /// </summary>
        public int invites_sent { get; set; }
        /// <summary>
        /// These device fields and geodetails are set only by the constructors and by a load; the
        /// insert and update carry their values through unchanged.
        /// </summary>
        public string ios { get; set; }
        public string android { get; set; }
        public string windowsmobile { get; set; }
        public string outlook { get; set; }
        public string mac { get; set; }
        public string gwa { get; set; }
        /// <summary>
        /// Links this event to its keysdata row. fnGetKeysID fills it from the email, and
        /// fnGetNameAndPhone and fnGetInviteURL query by it, so they search with 0, or a loaded
        /// value, when the email had no keysdata row.
        /// </summary>
        public long keys_id { get; set; }
        public string geodetails { get; set; }
        /// <summary>
        /// Starts as the ip passed to the event constructor; fnGetNameAndPhone replaces it with
        /// user_master.ip when that column is not NULL, and the lead record receives whichever
        /// value is current.
        /// </summary>
        public string ip_for_geo_details { get; set; }

        /// <summary>
        /// Blank record: strings become "" and numbers 0, so the insert and update bind empty
        /// strings rather than nulls; the two DateTime properties keep default(DateTime).
        /// </summary>
        public EventTracking()
        {
            event_tracking_id = 0;
            event_name = "";
            email = "";
            account_type = 0;
            domain = "";
            invited_by_name = "";
            invited_by_email = "";
            status = "";
            name = "";
            phone = "";
            invite_url = "";
            keybackup = "";
            invites_sent = 0;
            ios = "";
            android = "";
            windowsmobile = "";
            outlook = "";
            mac = "";
            gwa = "";
            keys_id = 0;
            geodetails = "";
            ip_for_geo_details = "";
        }

        /// <summary>
        /// Loads an existing row. The bool from fnReadEventTrackingRecordFromDB is dropped, so a
        /// missing id shows only as a log entry. This constructor presets nothing, so a NULL column
        /// or a missing row leaves the matching string properties null and the numbers 0. Database
        /// and conversion exceptions propagate out of the constructor.
        /// </summary>
        public EventTracking(long event_tracking_id1, MySqlConnection connection)
        {
            fnReadEventTrackingRecordFromDB(event_tracking_id1, connection);
        }

        /// <summary>
        /// Starting point for a new event: only the name, date, email and IP carry data and
        /// everything else is blank, ready for the insert and then the detail lookups to fill in.
        /// </summary>
        public EventTracking(string event_name, DateTime event_date, string email, string ip)
        {
            event_tracking_id = 0;
            this.event_date = event_date;
            this.event_name = event_name;
            this.email = email;
            account_type = 0;
            domain = "";
            invited_by_name = "";
            invited_by_email = "";
            status = "";
            name = "";
            phone = "";
            invite_url = "";
            keybackup = "";
            invites_sent = 0;
            ios = "";
            android = "";
            windowsmobile = "";
            outlook = "";
            mac = "";
            gwa = "";
            keys_id = 0;
            geodetails = "";
            ip_for_geo_details = ip;
        }

        public bool fnProcessEventTrackingTableEntry(EventTracking eventTracking, MySqlConnection connection)
        {
            bool bret = false;
            MySqlDataReader dbReader = null;

            try
            {
                if (eventTracking.event_tracking_id <= 0)
                {
                    KHelper.fnCaptureInfoToLogs("Event tracking ID not present for the record with email: " +
                                                eventTracking.email, false);
                }
            }
            catch (Exception ex1)
            {
                KHelper.fnCaptureExceptionToLogs("KSupportFunctions", "Application",
                    MethodBase.GetCurrentMethod().ToString(), null, ex1.Message);
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }

            return bret;
        }

        public static string fnExtractDomainFromEmail(string strEmail)
        {
            string strRet = "";
            try
            {
                string[] strArray = strEmail.Split('@');

                if (strArray.Length == 2)
                {
                    strRet = strArray[1].Trim();
                }
            }
            catch (Exception)
            {
                throw;
            }

            return strRet.ToLower();
        }

        /// <summary>
        /// Inserts the event and reads back its new id. The SELECT LAST_INSERT_ID() runs in the
        /// same command on the same connection, which is what makes the returned id belong to this
        /// insert. With no connection passed, the method opens its own from the "quatefendb"
        /// connection string and closes it afterwards; a connection passed in is left open.
        /// Failures are logged and not rethrown, so on failure event_tracking_id stays 0.
        /// </summary>
        public void fnInsertEventTrackingRecordToDB(MySqlConnection connection = null)
        {
            MySqlCommand cmd = null;
            MySqlDataReader dbReader = null;
            string sqlCmd = "";
            bool bIndependentConnection = false;

            try
            {
                if (connection == null)
                {
                    bIndependentConnection = true;
                    string conString = ConfigReader.ConfigReader.fnReadConnectionString("quatefendb");

                    connection = new MySqlConnection(conString);
                    connection.Open();
                }

                // invited_date and invites_sent are not in this column list, so a new row gets the
                // table's own values for them until the first update writes the object's values.
                sqlCmd =
                    "INSERT INTO `event_tracking` (`event_name`, `event_date`, `email`, `account_type`, `domain`, `invited_by_name`, `invited_by_email`, `status`, `name`, `phone`, `invite_url`, `keybackup`, `ios`, `android`, `windowsmobile`, `outlook`, `mac`, `gwa`, `keys_id`, `geodetails`, `ip_for_geo_details`) VALUES (@event_name, @event_date, @email, @account_type, @domain, @invited_by_name, @invited_by_email, @status, @name, @phone, @invite_url, @keybackup, @ios, @android, @windowsmobile, @outlook, @mac, @gwa, @keys_id, @geodetails, @ip_for_geo_details);SELECT LAST_INSERT_ID();";

                cmd = new MySqlCommand(sqlCmd, connection);

                cmd.Parameters.Add("@event_name", MySqlDbType.VarChar).Value = this.event_name;
                cmd.Parameters.Add("@event_date", MySqlDbType.Datetime).Value = this.event_date;
                cmd.Parameters.Add("@account_type", MySqlDbType.Int32).Value = this.account_type;
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                cmd.Parameters.Add("@domain", MySqlDbType.VarChar).Value = this.domain;
                cmd.Parameters.Add("@invited_by_name", MySqlDbType.VarChar).Value = this.invited_by_name;
                cmd.Parameters.Add("@invited_by_email", MySqlDbType.VarChar).Value = this.invited_by_email;
                cmd.Parameters.Add("@status", MySqlDbType.VarChar).Value = this.status;
                cmd.Parameters.Add("@name", MySqlDbType.VarChar).Value = this.name;
                cmd.Parameters.Add("@phone", MySqlDbType.VarChar).Value = this.phone;
                cmd.Parameters.Add("@invite_url", MySqlDbType.VarChar).Value = this.invite_url;
                cmd.Parameters.Add("@keybackup", MySqlDbType.VarChar).Value = this.keybackup;
                cmd.Parameters.Add("@ios", MySqlDbType.VarChar).Value = this.ios;
                cmd.Parameters.Add("@android", MySqlDbType.VarChar).Value = this.android;
                cmd.Parameters.Add("@windowsmobile", MySqlDbType.VarChar).Value = this.windowsmobile;
                cmd.Parameters.Add("@outlook", MySqlDbType.VarChar).Value = this.outlook;
                cmd.Parameters.Add("@mac", MySqlDbType.VarChar).Value = this.mac;
                cmd.Parameters.Add("@gwa", MySqlDbType.VarChar).Value = this.gwa;
                cmd.Parameters.Add("@keys_id", MySqlDbType.Int64).Value = this.keys_id;
                cmd.Parameters.Add("@geodetails", MySqlDbType.VarChar).Value = this.geodetails;
                cmd.Parameters.Add("@ip_for_geo_details", MySqlDbType.VarChar).Value = this.ip_for_geo_details;

                // The reader's only row is the result of the trailing SELECT. Its column 0 is read
                // through ToString and Convert.ToInt64, so a result of "42" sets event_tracking_id
                // to 42.
                dbReader = cmd.ExecuteReader();
                if (dbReader.Read())
                {
                    this.event_tracking_id = Convert.ToInt64(dbReader[0].ToString());
                }

                // A MySqlConnection allows one open reader at a time, so the reader is closed as
                // soon as the id is read. The finally repeats this only when an exception skipped
                // this step.
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
            catch (Exception ex1)
            {
                KHelper.fnCaptureExceptionToLogs("KSupportFunctions", "Application",
                    MethodBase.GetCurrentMethod().ToString(), null, ex1.Message);
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                // Only a connection opened in this call is closed; a caller's connection stays
                // open for the update steps that follow.
                if (bIndependentConnection == true)
                {
                    if (connection != null)
                    {
                        connection.Close();
                        connection = null;
                    }
                }
            }
        }

        static void fnSetParameter(string strParameters, string strEmail,
    MySqlConnection connection)
        {
            try
            {
                string sqlCmd =
                    "UPDATE keysdata set " + strParameters +
                    " WHERE email=@email";
                MySqlCommand cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value =
                    strEmail;

                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up the person linked to an email through keysdata, r_retail_users_keys and
        /// user_master, using only the first joined row. strName starts as the email and stays the
        /// email when no row matches; strPhone1 stays "" when no row matches. Errors propagate to
        /// the caller after the finally closes the reader.
        /// </summary>
        public static void fnGetUserMasterDetailsFromEmail(string strEmail,
            MySqlConnection connection, out string strName, out string strPhone1)
        {
            strName = strEmail;
            strPhone1 = "";
            string sqlCmd = "";

            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;

            try
            {
                sqlCmd =
                    "SELECT user_master.name,user_master.phone1 FROM r_retail_users_keys, user_master, keysdata WHERE r_retail_users_keys.keys_id=keysdata.keys_id AND r_retail_users_keys.user_master_id=user_master.user_master_id AND keysdata.email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = strEmail;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    // A NULL column gives "" through ToString, and the check below then puts the
                    // email back into strName.
                    strName = dbReader["name"].ToString();
                    strPhone1 = dbReader["phone1"].ToString();

                    if (String.IsNullOrEmpty(strName))
                    {
                        strName = strEmail; // If we don't have the name, just assign the email text
                    }
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        // This is where we get all the fields related to the email
        public bool fnGetAllDetailsForEntryAndUpdateToDatabase(
            MySqlConnection connection)
        {
            // Fills the properties relevant to this event_name, saving the row after each step
            // because every helper ends by calling fnUpdateEventTrackingRecordToDB. The row must
            // therefore already exist with event_tracking_id set. Helper exceptions are caught
            // here, logged and reported as false, but rows saved by earlier helpers stay written.
            bool bRet = true;
            try
            {
                // Runs first for every event name, unknown ones included, because
                // fnGetNameAndPhone and fnGetInviteURL filter on keys_id. An unknown name
                // therefore still saves keys_id before it is rejected.
                fnGetKeysID(connection);  // Retrieves the keys_id for the email
 
                // A new identity collects the inviter, account type, domain, status and invite
                // URL; fnGetInviteURL depends on the keys_id found above.
                if (this.event_name == NEW_IDENTITY)
                {
                    fnGetInvitedByDetails(connection);  // Get the inviting people name and email ID
                    fnGetAccountType(connection);  // This retrieves the account type used in Eventtracking
                    fnGetDomain(connection);
                    fnGetStatus(connection);
                    fnGetInviteURL(connection);
                    fnGetGeoIPDetails(connection);
                }
                else if (this.event_name == ACCEPTED_IDENTITY)
                {
                    fnGetInvitedByDetails(connection);
                    fnGetAccountType(connection);
                    fnGetDomain(connection);
                    fnGetStatus(connection);
                    fnGetGeoIPDetails(connection);
                    fnGetNameAndPhone(connection);
                    // Reads key_type into account_type again, overwriting the value
                    // fnGetAccountType set, and uses it for the corporate case. It throws when the
                    // email has no keysdata row or no folder setting exists, which ends this
                    // method with false after the earlier steps were saved.
                    fnGetKeyBackupType(connection);
                }
                else if (this.event_name == ACCOUNT_CONVERTED)
                {
                    // A conversion refreshes only the account type and the status.
                    fnGetAccountType(connection);
                    fnGetStatus(connection);
                }
                else if (this.event_name == STATUS_CHANGED)
                {
                    fnGetGeoIPDetails(connection);
                }
                else if (this.event_name == DETAILS_UPDATED)
                {
                    // Details updates refresh name and phone, and the IP when user_master has one.
                    fnGetGeoIPDetails(connection);
                    fnGetNameAndPhone(connection);
                }
                else if (this.event_name == INVITE_COUNT_UPDATED)
                {
                    // Only the invite counter is refreshed for this event.
                    fnGetInviteCount(connection);
                }
                else if (this.event_name == DEVICE_ACCESS)
                {
                    fnGetGeoIPDetails(connection);
                }
                else
                {
                    // An event_name outside the constants gives false; no per-event helper runs,
                    // though the keys_id step above has already saved.
                    KHelper.fnCaptureInfoToLogs("Invalid event name for email:" + this.email, false);
                    bRet = false;
                }
            }
            catch (Exception ex1)
            {
                // The exception is logged by message only, and the false result is the caller's
                // one sign that a step failed.
                KHelper.fnCaptureExceptionToLogs("KSupportFunctions", "Application",
                    MethodBase.GetCurrentMethod().ToString(), null, ex1.Message);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Copies keysdata.invites_sent for the email into the object and saves the row. With no
        /// matching row the previous count stays. A NULL count becomes "" through ToString, and
        /// Convert.ToInt32 then throws FormatException, which the dispatcher logs.
        /// </summary>
        void fnGetInviteCount(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";

            try
            {
                sqlCmd =
                "SELECT invites_sent FROM keysdata where email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.invites_sent = Convert.ToInt32(dbReader["invites_sent"].ToString());
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
                
                // The save runs whether or not a row was found, so the current count is written in
                // either case.
                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Resolves keys_id from the email and saves. A missing keysdata row leaves keys_id as it
        /// was. A NULL keys_id makes Convert.ToInt64("") throw before the save.
        /// </summary>
        void fnGetKeysID(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                sqlCmd =
                    "SELECT keys_id FROM keysdata WHERE email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.keys_id = Convert.ToInt64(dbReader["keys_id"].ToString());
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Copies name and phone1 of the user linked to keys_id through r_retail_users_keys, using
        /// the first joined row only. Because it filters on keys_id it relies on fnGetKeysID having
        /// run. With no row, name, phone and IP keep their values and the row is still saved.
        /// </summary>
        void fnGetNameAndPhone(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                sqlCmd =
                    "SELECT user_master.* FROM user_master,r_retail_users_keys WHERE r_retail_users_keys.user_master_id=user_master.user_master_id AND r_retail_users_keys.keys_id=@keys_id";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@keys_id", MySqlDbType.Int64).Value = this.keys_id;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.name = dbReader["name"].ToString();
                    this.phone = dbReader["phone1"].ToString();
                    // ip is read by column name from user_master.*, so that table must have an ip
                    // column or the reader's indexer throws; a NULL ip keeps the IP given to the
                    // constructor.
                    if ((!DBNull.Value.Equals(dbReader["ip"])))
                    {
                        ip_for_geo_details = dbReader["ip"].ToString();
                    }
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Classifies how the account's key is backed up, using marker files named after
        /// decryptionkey in the "individualfolder" directory. The checks run in order and the first
        /// match wins. A ".user" file gives "Quatefen Managed" even when a ".quatefen" file also
        /// exists. Only when neither file exists does account_type 0 give "Corporate Admin
        /// Managed"; anything else gives "Unmanaged".
        /// </summary>
        void fnGetKeyBackupType(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                string decryptionKey = "";
                sqlCmd =
                    "SELECT keysdata.* FROM keysdata where email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    // decryptionkey names the marker files checked below. key_type is stored into
                    // account_type here because the last branch of the classification tests it.
                    decryptionKey = dbReader["decryptionkey"].ToString();
                    this.account_type = Convert.ToInt32(dbReader["key_type"].ToString());
                }
                else
                {
                    // No keysdata row for the email ends the method with an exception; keybackup
                    // stays unchanged and nothing is saved.
                    Exception ex = new Exception("Cannot get the keyback details for email:" + this.email);
                    throw ex;
                }
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                // The setting is read once to test it and again to use it; a missing setting leads
                // to the throw at the end rather than to a classification.
                if (ConfigReader.ConfigReader.fnReadWebConfigData("individualfolder") != null)    
                {
                    string strPath = ConfigReader.ConfigReader.fnReadWebConfigData("individualfolder");                   
                    // For example, a folder "D:\keys" and a key "abc" give "D:\keys\abc", which is
                    // then checked with ".user" and ".quatefen" appended.
                    string quatefenPath = Path.Combine(strPath, decryptionKey);
                    if (File.Exists(quatefenPath + ".user"))
                    {
                        this.keybackup = "Quatefen Managed";
                    }
                    else if (File.Exists(quatefenPath + ".quatefen"))
                    {
                        this.keybackup = "User Managed";
                    }
                    else if(this.account_type == 0)
                    {
                        this.keybackup = "Corporate Admin Managed";                        
                    }
                    else
                    {
                        this.keybackup = "Unmanaged";
                    }
                    // The row is saved only on this path; both throw paths leave it unsaved.
                    fnUpdateEventTrackingRecordToDB(connection);
                }
                else
                {
                    Exception ex = new Exception("Cannot get the individual keys folder for email:" + this.email);
                    throw ex;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Builds invite_url from temporary_hold.temporary_reference for this keys_id, using the
        /// first row only. A non-empty reference is appended directly to a fixed acceptance
        /// address, so a reference "r1" ends the URL with "/Accept/r1". A missing row or an empty
        /// reference sets invite_url to "".
        /// </summary>
        void fnGetInviteURL(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                string reference = "";
                sqlCmd =
                    "SELECT temporary_reference from temporary_hold WHERE keys_id=@keys_id";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@keys_id", MySqlDbType.Int64).Value = this.keys_id;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    reference = dbReader["temporary_reference"].ToString();
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                if (!String.IsNullOrEmpty(reference))
                {
                    this.invite_url = "https://manager.quatefen.example/IdentityAcceptance/Accept/" + reference;
                }
                else
                {
                    // Setting "" here means a URL from a loaded row is overwritten when no pending
                    // reference exists for this keys_id.
                    this.invite_url = "";
                }

                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Copies keysdata.status for the email and saves. No row leaves status unchanged, and a
        /// NULL status becomes "" through ToString.
        /// </summary>
        void fnGetStatus(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                sqlCmd =
                    "SELECT status FROM keysdata WHERE email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.status = dbReader["status"].ToString();
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Derives domain from the email without a query, so the connection is used only for the
        /// save. A null email makes fnExtractDomainFromEmail throw, which reaches the dispatcher.
        /// </summary>
        void fnGetDomain(MySqlConnection connection)
        {
            try
            {
                this.domain = fnExtractDomainFromEmail(this.email);
                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies keysdata.key_type into account_type and saves. No row leaves it unchanged; a NULL
        /// key_type makes Convert.ToInt32("") throw before the save.
        /// </summary>
        void fnGetAccountType(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                sqlCmd =
                    "SELECT key_type FROM keysdata WHERE email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.account_type = Convert.ToInt32(dbReader["key_type"].ToString());
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Runs three lookups in sequence. The invitee's keysdata row gives the inviter's keys_id
        /// and the invite date. That keys_id then gives the inviter's email from keysdata and the
        /// inviter's name through r_retail_users_keys and user_master. Each reader is closed before
        /// the next command because the connection allows one open reader.
        /// </summary>
        void fnGetInvitedByDetails(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";
            try
            {
                // -1 is kept when the email has no keysdata row, and the next two queries then
                // search for keys_id -1.
                long invitedByKeysID = -1;
                sqlCmd =
                    "SELECT invited_by_keys_id,created FROM keysdata WHERE email=@email";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    // A NULL invited_by_keys_id or created becomes "" through ToString and makes
                    // the conversion throw, ending the method before any save.
                    invitedByKeysID = Convert.ToInt64(dbReader["invited_by_keys_id"].ToString());
                    // The created value goes through its string form, so Convert.ToDateTime parses
                    // it with the current culture.
                    this.invited_date = Convert.ToDateTime(dbReader["created"].ToString());
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                sqlCmd = "SELECT email from keysdata where keys_id=@keys_id";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@keys_id", MySqlDbType.Int64).Value = invitedByKeysID;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.invited_by_email = dbReader["email"].ToString();
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                sqlCmd =
                    "SELECT user_master.name from user_master, r_retail_users_keys WHERE r_retail_users_keys.user_master_id=user_master.user_master_id AND r_retail_users_keys.keys_id=@keys_id";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@keys_id", MySqlDbType.Int64).Value = invitedByKeysID;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    this.invited_by_name = dbReader["name"].ToString();
                }

                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                if (String.IsNullOrEmpty(this.invited_by_name))
                {
                    this.invited_by_name = this.invited_by_email;
                }

                fnUpdateEventTrackingRecordToDB(connection);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }
        void fnGetGeoIPDetails(MySqlConnection connection)
        {
        }

        /// <summary>
        /// Loads the row with the given id into the properties, setting each one only when its
        /// column is not NULL, so a NULL leaves the property as it was. Columns are read by name,
        /// so SELECT * must return every one of them. Numbers and dates pass through ToString and
        /// Convert. The method returns false and logs when no row exists; database and conversion
        /// errors propagate.
        /// </summary>
        bool fnReadEventTrackingRecordFromDB(long event_tracking_id, MySqlConnection connection)
        {
            bool bret = true;
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;

            string sqlCmd = "";
            try
            {
                sqlCmd =
                    "SELECT * FROM event_tracking WHERE event_tracking_id=@event_tracking_id";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@event_tracking_id", MySqlDbType.Int64).Value = event_tracking_id;
                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    if ((!DBNull.Value.Equals(dbReader["event_tracking_id"])))
                    {
                        this.event_tracking_id = Convert.ToInt64(dbReader["event_tracking_id"].ToString());
                    }
                    if ((!DBNull.Value.Equals(dbReader["event_name"])))
                    {
                        this.event_name = dbReader["event_name"].ToString();
                    }
                    if ((!DBNull.Value.Equals(dbReader["event_date"])))
                    {
                        this.event_date = Convert.ToDateTime(dbReader["event_date"].ToString());
                    }
                    if ((!DBNull.Value.Equals(dbReader["email"])))
                    {
                        this.email = dbReader["email"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["account_type"])))
                    {
                        this.account_type = Convert.ToInt32(dbReader["account_type"].ToString());
                    }

                    if ((!DBNull.Value.Equals(dbReader["domain"])))
                    {
                        this.domain = dbReader["domain"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["invited_date"])))
                    {
                        this.invited_date = Convert.ToDateTime(dbReader["invited_date"].ToString());
                    }

                    if ((!DBNull.Value.Equals(dbReader["invited_by_name"])))
                    {
                        this.invited_by_name = dbReader["invited_by_name"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["invited_by_email"])))
                    {
                        this.invited_by_email = dbReader["invited_by_email"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["status"])))
                    {
                        this.status = dbReader["status"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["name"])))
                    {
                        this.name = dbReader["name"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["phone"])))
                    {
                        this.phone = dbReader["phone"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["invite_url"])))
                    {
                        this.invite_url = dbReader["invite_url"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["keybackup"])))
                    {
                        this.keybackup = dbReader["keybackup"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["invites_sent"])))
                    {
                        this.invites_sent = Convert.ToInt32(dbReader["invites_sent"].ToString());
                    }

                    if ((!DBNull.Value.Equals(dbReader["ios"])))
                    {
                        this.ios = dbReader["ios"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["android"])))
                    {
                        this.android = dbReader["android"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["windowsmobile"])))
                    {
                        this.windowsmobile = dbReader["windowsmobile"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["outlook"])))
                    {
                        this.outlook = dbReader["outlook"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["mac"])))
                    {
                        this.mac = dbReader["mac"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["gwa"])))
                    {
                        this.gwa = dbReader["gwa"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["keys_id"])))
                    {
                        this.keys_id = Convert.ToInt64(dbReader["keys_id"].ToString());
                    }

                    if ((!DBNull.Value.Equals(dbReader["geodetails"])))
                    {
                        this.geodetails = dbReader["geodetails"].ToString();
                    }

                    if ((!DBNull.Value.Equals(dbReader["ip_for_geo_details"])))
                    {
                        this.ip_for_geo_details = dbReader["ip_for_geo_details"].ToString();
                    }
                }
                else
                {
                    // The missing row is only logged, and the loading constructor ignores the
                    // false result.
                    KHelper.fnCaptureInfoToLogs("Test failed: Cannot read event for id:" + event_tracking_id.ToString(), false);
                    bret = false;
                }
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }

            return bret;
        }

        /// <summary>
        /// Writes every property back to the row with this event_tracking_id, invited_date and
        /// invites_sent included. Each detail helper calls this after changing properties. Errors
        /// are logged and not rethrown, so a failed save neither stops the next helper nor reaches
        /// the caller.
        /// </summary>
        public void fnUpdateEventTrackingRecordToDB(MySqlConnection connection)
        {
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;

            string sqlCmd = "";
            try
            {
                sqlCmd = "UPDATE event_tracking SET ";
                sqlCmd += "event_name = @event_name";
                sqlCmd += ",event_date = @event_date";
                sqlCmd += ",email = @email";
                sqlCmd += ",account_type = @account_type";
                sqlCmd += ",domain = @domain";
                sqlCmd += ",invited_date = @invited_date";
                sqlCmd += ",invited_by_name = @invited_by_name";
                sqlCmd += ",invited_by_email = @invited_by_email";
                sqlCmd += ",status = @status";
                sqlCmd += ",name = @name";
                sqlCmd += ",phone = @phone";
                sqlCmd += ",invite_url = @invite_url";
                sqlCmd += ",keybackup = @keybackup";
                sqlCmd += ",invites_sent = @invites_sent";
                sqlCmd += ",ios = @ios";
                sqlCmd += ",android = @android";
                sqlCmd += ",windowsmobile = @windowsmobile";
                sqlCmd += ",outlook = @outlook";
                sqlCmd += ",mac = @mac";
                sqlCmd += ",gwa = @gwa";
                sqlCmd += ",keys_id = @keys_id";
                sqlCmd += ",geodetails = @geodetails";
                sqlCmd += ",ip_for_geo_details = @ip_for_geo_details";
                sqlCmd += " WHERE event_tracking_id=@event_tracking_id";

                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.Add("@event_tracking_id", MySqlDbType.Int64).Value = this.event_tracking_id;
                cmd.Parameters.Add("@event_name", MySqlDbType.VarChar).Value = this.event_name;
                cmd.Parameters.Add("@event_date", MySqlDbType.Datetime).Value = this.event_date;
                cmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = this.email;
                cmd.Parameters.Add("@account_type", MySqlDbType.Int32).Value = this.account_type;
                cmd.Parameters.Add("@domain", MySqlDbType.VarChar).Value = this.domain;
                cmd.Parameters.Add("@invited_date", MySqlDbType.Datetime).Value = this.invited_date;
                cmd.Parameters.Add("@invited_by_name", MySqlDbType.VarChar).Value = this.invited_by_name;
                cmd.Parameters.Add("@invited_by_email", MySqlDbType.VarChar).Value = this.invited_by_email;
                cmd.Parameters.Add("@status", MySqlDbType.VarChar).Value = this.status;
                cmd.Parameters.Add("@name", MySqlDbType.VarChar).Value = this.name;
                cmd.Parameters.Add("@phone", MySqlDbType.VarChar).Value = this.phone;
                cmd.Parameters.Add("@invite_url", MySqlDbType.VarChar).Value = this.invite_url;
                cmd.Parameters.Add("@keybackup", MySqlDbType.VarChar).Value = this.keybackup;
                cmd.Parameters.Add("@invites_sent", MySqlDbType.Int32).Value = this.invites_sent;
                cmd.Parameters.Add("@ios", MySqlDbType.VarChar).Value = this.ios;
                cmd.Parameters.Add("@android", MySqlDbType.VarChar).Value = this.android;
                cmd.Parameters.Add("@windowsmobile", MySqlDbType.VarChar).Value = this.windowsmobile;
                cmd.Parameters.Add("@outlook", MySqlDbType.VarChar).Value = this.outlook;
                cmd.Parameters.Add("@mac", MySqlDbType.VarChar).Value = this.mac;
                cmd.Parameters.Add("@gwa", MySqlDbType.VarChar).Value = this.gwa;
                cmd.Parameters.Add("@keys_id", MySqlDbType.Int64).Value = this.keys_id;
                cmd.Parameters.Add("@geodetails", MySqlDbType.VarChar).Value = this.geodetails;
                cmd.Parameters.Add("@ip_for_geo_details", MySqlDbType.VarChar).Value = this.ip_for_geo_details;

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex1)
            {
                KHelper.fnCaptureExceptionToLogs("KSupportFunctions", "Application",
                    MethodBase.GetCurrentMethod().ToString(), null, ex1.Message);
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }
        }

        /// <summary>
        /// Copies this event into the leads tables, keyed by email, then adjusts the lead's list
        /// membership. It loads all lead lists for alias lookups, finds the lead id for the email,
        /// and inserts a new lead or updates the existing one from the properties. Only for
        /// ACCEPTED_IDENTITY or NEW_IDENTITY does it then change list membership. It returns true
        /// only when every step finished; any error is logged with the last SQL text and gives
        /// false.
        /// </summary>
        public bool fnUpdateMautic(MySqlConnection connection)
        {
            bool bret = false;
            MySqlDataReader dbReader = null;
            MySqlCommand cmd = null;
            string sqlCmd = "";

            try
            {
                // Get all lead lists on line
                List<LeadListDetails> list = new List<LeadListDetails>();
                // The whole table is held in memory so fnGetListID can turn aliases such as
                // "new-user" into ids without more queries.
                sqlCmd = "SELECT * FROM lead_lists";
                cmd = new MySqlCommand(sqlCmd, connection);

                dbReader = cmd.ExecuteReader();

                while (dbReader.Read())
                {
                    int id = Convert.ToInt32(dbReader["id"].ToString());
                    string alias = dbReader["alias"].ToString();

                    LeadListDetails details = new LeadListDetails();
                    details.id = id;
                    details.alias = alias;
                    list.Add(details);
                }
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                // -1 means no lead yet; when several leads share the email only the first returned
                // row's id is used.
                int leadid = -1;
                KHelper.fnCaptureInfoToLogs("Checking if the email " + this.email + " is present", false);
                sqlCmd = "SELECT * from leads WHERE email=@email";
                cmd = new MySqlCommand(sqlCmd, connection);
                cmd.Parameters.AddWithValue("@email", this.email);

                dbReader = cmd.ExecuteReader();

                if (dbReader.Read())
                {
                    leadid = Convert.ToInt32(dbReader["id"].ToString());
                }
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }

                if (leadid == -1)
                {
                    // ADD NEW CONTACT

                    KHelper.fnCaptureInfoToLogs("Email: " + this.email + " is not present", false);
                    string firstName = "";
                    string lastName = "";

                    // For example "Ann Marie Lee" has three words, so firstName is the text before
                    // the first space, "Ann", and lastName the rest, "Marie Lee". A one-word "Ann"
                    // becomes firstName with lastName "". An empty name leaves both "".
                    if (!string.IsNullOrEmpty(name))
                    {
                        string[] split = this.name.Split(new Char[] {' '}, StringSplitOptions.RemoveEmptyEntries);

                        if (split.Length > 1)
                        {
                            firstName = this.name.Substring(0, this.name.IndexOf(' '));
                            lastName = this.name.Substring(this.name.IndexOf(' ') + 1);
                        }
                        else
                        {
                            firstName = this.name;
                        }
                    }

                    // insert_leads
                    sqlCmd =
                        "INSERT IGNORE INTO leads (is_published,date_identified, points,date_added,date_modified,firstname, lastname,email,phone,quatefen_invited_date,quatefen_invited_by,quatefen_acceptance_date,quatefen_domain,quatefen_ip_address,quatefen_invites_sent,quatefen_invite_url)";
                    sqlCmd +=
                        " VALUES (@is_published,@date_identified,@points,@date_added,@date_modified,@firstname,@lastname,@email,@phone,@quatefen_invited_date,@quatefen_invited_by,@quatefen_acceptance_date,@quatefen_domain,@quatefen_ip_address,@quatefen_invites_sent,@quatefen_invite_url);SELECT LAST_INSERT_ID()";
                    {
                        // date_added comes from the event date, while date_identified and
                        // date_modified take the current UTC time. The trailing SELECT
                        // LAST_INSERT_ID() supplies the new lead's id for the list steps.
                        cmd = new MySqlCommand(sqlCmd, connection);
                        cmd.Parameters.AddWithValue("@is_published", 1);
                        cmd.Parameters.AddWithValue("@points", 0);
                        cmd.Parameters.AddWithValue("@date_identified", DateTime.UtcNow);
                        cmd.Parameters.AddWithValue("@date_added", this.event_date);
                        cmd.Parameters.AddWithValue("@date_modified", DateTime.UtcNow);
                        cmd.Parameters.AddWithValue("@firstname", firstName);
                        cmd.Parameters.AddWithValue("@lastname", lastName);
                        cmd.Parameters.AddWithValue("@email", this.email);
                        cmd.Parameters.AddWithValue("@phone", this.phone);
                        cmd.Parameters.AddWithValue("@quatefen_invited_date", this.invited_date);
                        cmd.Parameters.AddWithValue("@quatefen_invited_by", this.invited_by_name);
                        cmd.Parameters.AddWithValue("@quatefen_ip_address", this.ip_for_geo_details);
                        cmd.Parameters.AddWithValue("@quatefen_invites_sent", this.invites_sent);
                        cmd.Parameters.AddWithValue("@quatefen_invite_url", this.invite_url);

                        // Only these two event names bind @quatefen_acceptance_date. This method
                        // relies on being called for NEW_IDENTITY or ACCEPTED_IDENTITY; for any
                        // other name the parameter is unbound and the command fails into the
                        // logged catch.
                        if (this.event_name == EventTracking.NEW_IDENTITY)
                        {
                            cmd.Parameters.AddWithValue("@quatefen_acceptance_date", null);
                        }
                        else if (this.event_name == EventTracking.ACCEPTED_IDENTITY)
                        {
                            cmd.Parameters.AddWithValue("@quatefen_acceptance_date", this.event_date);
                        }

                        cmd.Parameters.AddWithValue("@quatefen_domain", this.domain);

                        dbReader = cmd.ExecuteReader();

                        if (dbReader.Read())
                        {
                            // The id from the trailing SELECT replaces -1, so the list steps below
                            // act on the new lead.
                            leadid = Convert.ToInt32(dbReader[0].ToString());
                        }

                        if (dbReader != null)
                        {
                            dbReader.Close();
                            dbReader = null;
                        }
                    }
                }

                else
                {
                    // For an existing lead the names, phone and invite fields are rewritten and
                    // date_modified is set to now; is_published, points and date_added keep their
                    // stored values. The acceptance date follows the same two-event binding as the
                    // insert.
                    KHelper.fnCaptureInfoToLogs("Email: " + this.email + " is already present", false);
                    string firstName = "";
                    string lastName = "";

                    if (!string.IsNullOrEmpty(name))
                    {
                        string[] split = this.name.Split(new Char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length > 1)
                        {
                            firstName = this.name.Substring(0, this.name.IndexOf(' '));
                            lastName = this.name.Substring(this.name.IndexOf(' ') + 1);
                        }
                        else
                        {
                            firstName = this.name;
                        }
                    }

                    sqlCmd = "UPDATE `leads`";
                    sqlCmd += "SET";
                    sqlCmd += "`date_modified` = @date_modified,";
                    sqlCmd += "`firstname` = @fname,";
                    sqlCmd += "`lastname` = @lname,";
                    sqlCmd += "`phone` = @phone,";
                    sqlCmd += "`quatefen_invited_date` = @quatefen_invited_date,";
                    sqlCmd += "`quatefen_invited_by` = @quatefen_invited_by,";
                    sqlCmd += "`quatefen_acceptance_date` = @quatefen_acceptance_date,";
                    sqlCmd += "`quatefen_domain` = @quatefen_domain,";
                    sqlCmd += "`quatefen_ip_address` = @quatefen_ip_address,";
                    sqlCmd += "`quatefen_invites_sent` = @quatefen_invites_sent,";
                    sqlCmd += "`quatefen_invite_url` = @quatefen_invite_url";
                    sqlCmd += " WHERE `id` = @leadid;";
                    {
                        cmd = new MySqlCommand(sqlCmd, connection);
                        cmd.Parameters.AddWithValue("@date_modified", DateTime.UtcNow);
                        cmd.Parameters.AddWithValue("@fname", firstName);
                        cmd.Parameters.AddWithValue("@lname", lastName);
                        cmd.Parameters.AddWithValue("@phone", this.phone);
                        cmd.Parameters.AddWithValue("@quatefen_invited_date", this.invited_date);
                        cmd.Parameters.AddWithValue("@quatefen_invited_by", this.invited_by_name);
                        cmd.Parameters.AddWithValue("@quatefen_ip_address", this.ip_for_geo_details);
                        cmd.Parameters.AddWithValue("@quatefen_invites_sent", this.invites_sent);
                        cmd.Parameters.AddWithValue("@quatefen_invite_url", this.invite_url);
                        if (this.event_name == EventTracking.NEW_IDENTITY)
                        {
                            cmd.Parameters.AddWithValue("@quatefen_acceptance_date", null);
                        }
                        else if (this.event_name == EventTracking.ACCEPTED_IDENTITY)
                        {
                            cmd.Parameters.AddWithValue("@quatefen_acceptance_date", this.event_date);
                        }
                        cmd.Parameters.AddWithValue("@quatefen_domain", this.domain);
                        cmd.Parameters.AddWithValue("@leadid", leadid);

                        cmd.ExecuteNonQuery();
                    }
                }

                // Acceptance moves the lead to a live list: live-user-corporate when account_type
                // is 0, otherwise live-user-individual.
                if (this.event_name == EventTracking.ACCEPTED_IDENTITY)
                {
                    bool bright_list = false;
                    bool bleadfound = false;
                    int id_new_user = fnGetListID(list, "new-user");

                    sqlCmd = "SELECT * FROM lead_lists_leads WHERE lead_id=@lead_id";
                    cmd = new MySqlCommand(sqlCmd, connection);
                    cmd.Parameters.AddWithValue("@lead_id", leadid);
                    dbReader = cmd.ExecuteReader();
                    // Only the first membership row is inspected: bleadfound records that one
                    // exists, and bright_list that it is the new-user list.
                    if (dbReader.Read())
                    {
                        bleadfound = true;
                        int id = Convert.ToInt32(dbReader["leadlist_id"].ToString());
                        if (id == id_new_user)
                        {
                            bright_list = true;
                        }
                    }

                    if (dbReader != null)
                    {
                        dbReader.Close();
                        dbReader = null;
                    }

                    // A lead on new-user has exactly that membership rewritten to the live list
                    // with a fresh date_added; the WHERE includes the old list id, so other
                    // memberships stay as they are.
                    if (bright_list)
                    {
                        // Update the record to another list
                        sqlCmd =
                            "UPDATE lead_lists_leads SET leadlist_id=@leadlist_id, date_added=@date_added, manually_removed=0, manually_added=1 WHERE leadlist_id=@oldleadlist_id AND lead_id=@lead_id";
                        cmd = new MySqlCommand(sqlCmd, connection);
                        cmd.Parameters.AddWithValue("@oldleadlist_id", id_new_user);

                        if (this.account_type == 0)
                        {
                            cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "live-user-corporate"));
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "live-user-individual"));
                        }

                        cmd.Parameters.AddWithValue("@lead_id", leadid);
                        cmd.Parameters.AddWithValue("@date_added", DateTime.UtcNow);
                        cmd.ExecuteNonQuery();
                    }
                    else if (!bleadfound)
                    {
                        // Add a new entry
                        sqlCmd =
                            "INSERT IGNORE INTO lead_lists_leads (leadlist_id, manually_removed, manually_added, lead_id, date_added) VALUES(@leadlist_id, @manually_removed, @manually_added, @lead_id, @date_added)";
                        // With no membership at all a new one is added. INSERT IGNORE turns a
                        // unique-key clash into a skipped row rather than an error.
                        cmd = new MySqlCommand(sqlCmd, connection);
                        if (this.account_type == 0)
                        {
                            cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "live-user-corporate"));
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "live-user-individual"));
                        }

                        cmd.Parameters.AddWithValue("@manually_removed", 0);
                        cmd.Parameters.AddWithValue("@manually_added", 1);
                        cmd.Parameters.AddWithValue("@date_added", DateTime.UtcNow);
                        cmd.Parameters.AddWithValue("@lead_id", leadid);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // A lead on some other list has all its memberships rewritten to the live
                        // list. Any failure here, such as a duplicate key, is swallowed, so the
                        // method can still return true.
                        try
                        {
                            sqlCmd =
                                "UPDATE lead_lists_leads set leadlist_id=@leadlist_id, manually_removed=@manually_removed, manually_added=@manually_added,  date_added=@date_added WHERE lead_id=@lead_id";
                            cmd = new MySqlCommand(sqlCmd, connection);

                            if (this.account_type == 0)
                            {
                                cmd.Parameters.AddWithValue("@leadlist_id",
                                    fnGetListID(list, "live-user-corporate"));
                            }
                            else
                            {
                                cmd.Parameters.AddWithValue("@leadlist_id",
                                    fnGetListID(list, "live-user-individual"));
                            }

                            cmd.Parameters.AddWithValue("@manually_removed", 0);
                            cmd.Parameters.AddWithValue("@manually_added", 1);
                            cmd.Parameters.AddWithValue("@date_added", DateTime.UtcNow);
                            cmd.Parameters.AddWithValue("@lead_id", leadid);
                            cmd.ExecuteNonQuery();
                        }
                        catch(Exception)
                        {
                            // Ignore the duplicate entry
                        }
                    }
                }

                // A lead already on "new-user", "new-user-potential" or "new-user-corporate" is
                // left alone.
                if (this.event_name == EventTracking.NEW_IDENTITY)
                {
                    bool bright_list = false;
                    bool bleadfound = false;
                    // An alias missing from lead_lists gives -1, which matches only a membership
                    // whose leadlist_id is -1.
                    int id_new_user = fnGetListID(list, "new-user");
                    int id_new_user_potential = fnGetListID(list, "new-user-potential");
                    int id_new_user_corporate = fnGetListID(list, "new-user-corporate");
                    sqlCmd = "SELECT * FROM lead_lists_leads WHERE lead_id=@lead_id";
                    cmd = new MySqlCommand(sqlCmd, connection);
                    cmd.Parameters.AddWithValue("@lead_id", leadid);
                    dbReader = cmd.ExecuteReader();
                    if (dbReader.Read())
                    {
                        bleadfound = true;
                        int id = Convert.ToInt32(dbReader["leadlist_id"].ToString());
                        if (id == id_new_user ||
                            id == id_new_user_potential ||
                            id == id_new_user_corporate)
                        {
                            bright_list = true;
                        }
                    }
                    if (dbReader != null)
                    {
                        dbReader.Close();
                        dbReader = null;
                    }

                    // Are we right lists
                    if (!bright_list)
                    {
                        // A lead outside the three new-user lists is placed by these rules:
                        // account_type 0 goes to new-user-corporate, an address fnIsPrivateEmail
                        // flags goes to new-user, and any other goes to new-user-potential. With
                        // no membership a row is inserted; otherwise the existing rows are
                        // rewritten, with errors ignored.
                        if (!bleadfound)
                        {
                            sqlCmd =
                                "INSERT IGNORE INTO lead_lists_leads (leadlist_id, manually_removed, manually_added, lead_id, date_added) VALUES(@leadlist_id, @manually_removed, @manually_added, @lead_id, @date_added)";
                            cmd = new MySqlCommand(sqlCmd, connection);
                            if (this.account_type == 0)
                            {
                                cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "new-user-corporate"));
                            }
                            else if (this.fnIsPrivateEmail(email))
                            {
                                cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "new-user"));
                            }
                            else
                            {
                                cmd.Parameters.AddWithValue("@leadlist_id",
                                    fnGetListID(list, "new-user-potential"));
                            }

                            cmd.Parameters.AddWithValue("@manually_removed", 0);
                            cmd.Parameters.AddWithValue("@manually_added", 1);
                            cmd.Parameters.AddWithValue("@date_added", DateTime.UtcNow);
                            cmd.Parameters.AddWithValue("@lead_id", leadid);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            try
                            {
                                sqlCmd =
                                    "UPDATE lead_lists_leads set leadlist_id=@leadlist_id, manually_removed=@manually_removed, manually_added=@manually_added,  date_added=@date_added WHERE lead_id=@lead_id";
                                cmd = new MySqlCommand(sqlCmd, connection);
                                if (this.account_type == 0)
                                {
                                    cmd.Parameters.AddWithValue("@leadlist_id",
                                        fnGetListID(list, "new-user-corporate"));
                                }
                                else if (this.fnIsPrivateEmail(email))
                                {
                                    cmd.Parameters.AddWithValue("@leadlist_id", fnGetListID(list, "new-user"));
                                }
                                else
                                {
                                    cmd.Parameters.AddWithValue("@leadlist_id",
                                        fnGetListID(list, "new-user-potential"));
                                }

                                cmd.Parameters.AddWithValue("@manually_removed", 0);
                                cmd.Parameters.AddWithValue("@manually_added", 1);
                                cmd.Parameters.AddWithValue("@date_added", DateTime.UtcNow);
                                cmd.Parameters.AddWithValue("@lead_id", leadid);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                // Ignore the duplicate entry
                            }
                        }
                    }
                }

                // Reached only when no step outside the inner try blocks threw.
                bret = true;
            }
            catch (Exception ex1)
            {
                KHelper.fnCaptureExceptionToLogs("KSupportFunctions", "Application",
                    MethodBase.GetCurrentMethod().ToString(), ex1, ex1.Message);
                // sqlCmd still holds the text of the step that was being built or run when the
                // error occurred, so the log shows which statement failed.
                KHelper.fnCaptureInfoToLogs("SQL: " + sqlCmd, false);
            }
            finally
            {
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader = null;
                }
            }

            return bret;
        }

        /// <summary>
        /// Case-insensitive alias lookup over the cached lists. The loop does not stop at a match,
        /// so with duplicate aliases the last one wins: lists (3, "New-User") and (7, "new-user")
        /// searched for "new-user" give 7. No match gives -1, which callers bind as a list id
        /// unchanged.
        /// </summary>
        public int fnGetListID(List<LeadListDetails> list, string strAlias)
        {
            int iRet = -1;

            foreach (LeadListDetails l in list)
            {
                if (l.alias.Equals(strAlias, StringComparison.OrdinalIgnoreCase))
                {
                    iRet = l.id;
                }
            }

            return iRet;
        }

        public bool fnIsPrivateEmail(string strEmail)
        {
            try
            {
                // Each check trims and lower-cases the address again; the order of the checks
                // changes only how soon true returns, never the result.
                if (strEmail.Trim().ToLower().Contains("revoked"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("yahoo"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("hotmail"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("aol"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("gmail"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("espiongroup"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("pbsa.co.za"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("mac.com"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("jtglobal"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("ucl."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("blueyonder."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("google."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("sussexinterpreting."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("eclat."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("etfsecurities."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("btconnect."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("outlook."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("pbsgroup."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("pbsgroup."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("googlemail."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("virginmedia."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("comsuregroup."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("me."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("serbusgroup."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("difc."))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("msn"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("comcast"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("sbcglobal"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("bellsouth"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("verizon"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("earthlink"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("cox"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("rediffmail"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("btinternet"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("charter"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("shaw"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("sky"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("bradford"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("methodist"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("sussexpartnership"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("live"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("logicalis"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("ntlworld"))
                {
                    return true;
                }
                if (strEmail.Trim().ToLower().Contains("pcboat"))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
