using KHelperFunctions;
using MySql.Data.MySqlClient;
using System;
using System.Reflection;
using System.Xml;

namespace AuditLibrary
{
    /// <summary>
    /// Entry point for audit commands that arrive as a command name plus an XML payload. Only LOG
    /// is handled; any other name returns a failure XML and does not throw.
    /// </summary>
    public class Audit
    {
        public string fnExecuteCommand(string strCommand, string strXMLParameters)
        {
            string strReturn = "";

            try
            {
                // The command name is upper-cased before matching, so "log", "Log" and "LOG" all
                // reach the same case.
                string strTemp = strCommand.ToUpper();

                switch (strTemp)
                {
                    case "LOG":
                        {
                            // The payload is passed on unchanged; log wraps it, extracts the
                            // parameters node and decrypts its text itself.
                            strReturn = log(strXMLParameters);
                            break;
                        }
                    default:
                        {
                            // An unknown command returns a "false" status with the generic
                            // exception code rather than raising, so callers must check the
                            // returned XML.
                            strReturn = KHelper.fnGenerateReturnXML("gwp", "false", "Command not recognised.", KReturnCodes.GWP_ERROR_EXCEPTION);
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // Exceptions from log are rethrown with their original stack trace; nothing is
                // caught or converted to a return XML here.
                throw;
            }

            return strReturn;
        }

        /// <summary>
        /// Function <c>log</c> makes an entry in audit logs.
        /// </summary>
        /// <param name="strXMLParametersE">(string) Encrypted XML string with values
        ///     <![CDATA[
        ///     <gwp>
        ///     <parameters>strXMLParametersE</parameters>
        ///     </gwp>]]>
        /// </param>
        /// <returns>A string containing the XML
        /// <![CDATA[
        /// <gwp>
        ///     <status>true or false</status>
        ///     <errorstring>Error string, if error occured.</errorstring>
        ///     <gwperrorcode>Error code, if error occured.</gwperrorcode>
        ///</gwp>]]>
        ///</returns>
        /// <remarks>
        /// <list type="table">
        ///     <listheader>
        ///         <description>XMLParameters</description>
        ///     </listheader>
        ///     <item>
        ///         <description><c>LoggedInUser</c> (string) identity email of logged in user.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>OwnerIdentity</c> (string) identity email of owner of the PDF.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>Action</c> (string) Action that triggered the log entry.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>Agent</c> (string) Used agent to perfrom the action.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>Recipients</c> (string) Recipients is supported, CC or BCC.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>SecuredObject</c> (string) Object which is created or consumed. (e.g. PDF, Folder, Master key etc. They are represented in GUIDs.)</description>
        ///     </item>
        ///     <item>
        ///         <description><c>Details</c> (string) Other details if any.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>OldValue</c> (string) old value if any. (used when action is a modify).</description>
        ///     </item>
        ///     <item>
        ///         <description><c>NewValue</c> (string) Value after modification of any.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>AffectedIdentity</c> (string) any identity which is affected. (e.g. made a master key for <AffectedIdentity').)</description>
        ///     </item>
        ///     <item>
        ///         <description><c>DateTime</c> (string) Date and time in UTC.</description>
        ///     </item>
        ///     <item>
        ///         <description><c>LogToSQL</c> (string) to signal if the entry should go into SQL db if given.</description>
        ///     </item>
        /// </list>
        /// </remarks>
        /// <seealso cref="log(string)"/>

        private string log(string strXMLParametersE)
        {
            string strReturn = "";
            try
            {
                // Add items to XML Object.
                XmlDocument objXMLDoc1 = new XmlDocument();
                // Clearing the resolver stops the parser from fetching any external DTDs or
                // entities named in the caller's XML.
                objXMLDoc1.XmlResolver = null;
                // The caller sends only the parameters element, so it is wrapped in a gwp root to
                // make one well-formed document. If there is no parameters node, SelectSingleNode
                // returns null and the InnerText read throws.
                objXMLDoc1.LoadXml("<gwp>" + strXMLParametersE + "</gwp>");
                string strTemp = objXMLDoc1.SelectSingleNode("/gwp/parameters").InnerText;

                // The decrypted text overwrites strTemp, and everything after this reads the plain
                // XML. The same key constant is used to decrypt the audit connection string in
                // AuditLog.
                KSecure.SymmIOS.Decrypt(strTemp, KSecure.Constants.IOSEXCHANGE, ref strTemp);
                XmlDocument objXMLDoc = new XmlDocument();
                objXMLDoc.XmlResolver = null;

                // This flag records whether the decrypted text parsed as-is. When it is false, the
                // repair step below runs before a second parse.
                bool bXMLL = false;
                try
                {
                    // valid XML?
                    objXMLDoc.LoadXml(strTemp);
                    bXMLL = true;
                }
                catch (Exception)
                {

                }

                if (!bXMLL)
                {
                    // These tags must match the upper-case element names read below. A value
                    // holding characters such as '<' or '&' breaks the first parse, so each of
                    // these elements is given a CDATA wrapper before the retry.
                    string[] strArray = { "LOGGEDINUSER", "OWNERIDENTITY", "ACTION", "AGENT", "RECIPIENTS", "SECUREDOBJECT", "DETAILS", "OLDVALUE", "NEWVALUE", "AFFECTEDIDENTITY", "DATETIME", "LOGTOSQL" };

                    foreach (string str in strArray)
                    {
                        // This is a plain text search on the whole payload, not a per-element
                        // check. If any element with this name already has an opening CDATA, no
                        // element of that name is rewritten.
                        if (!strTemp.Contains("<" + str + "><![CDATA["))
                        {
                            // This inserts the CDATA opener after every opening tag of this name.
                            // For example, "<ACTION>a&b</ACTION>" becomes
                            // "<ACTION><![CDATA[a&b</ACTION>", and the tail is closed on the next
                            // step.
                            strTemp = strTemp.Replace("<" + str + ">", "<" + str + "><![CDATA[");
                        }

                        // check if the [[CDATA[ is missing from tail too. If missing add it.
                        if (!strTemp.Contains("]]></" + str + ">"))
                        {
                            // This closes the CDATA before every closing tag of this name, giving
                            // "<ACTION><![CDATA[a&b]]></ACTION>". Only an element holding both
                            // tags ends up balanced.
                            strTemp = strTemp.Replace("</" + str + ">", "]]></" + str + ">");
                        }
                    }

                    // This second parse is not guarded, so a payload that still fails after the
                    // CDATA repair throws out of log.
                    objXMLDoc.LoadXml(strTemp);
                }

                string strLoggedInUser = "";
                string strOwnerIdentity = "";
                string strAction = "";
                string strAgent = "";
                string strRecipients = "";
                string strSecuredObject = "";
                string strDetails = "";
                string strOldValue = "";
                string strNewValue = "";
                string strAffectedIdentity = "";
                string strDateTime = "";
                // This defaults to the text "false", so a missing LOGTOSQL element leaves entries
                // going to files on an appliance.
                string strLogToSQL = "false";

                bool bLogToSQl = false;

                // is LoggedInUser in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/LOGGEDINUSER") != null)
                {
                    strLoggedInUser = objXMLDoc.SelectSingleNode("/parameters/LOGGEDINUSER").InnerText;
                }

                // is OwnerIdentity in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/OWNERIDENTITY") != null)
                {
                    strOwnerIdentity = objXMLDoc.SelectSingleNode("/parameters/OWNERIDENTITY").InnerText;
                }

                // is Action in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/ACTION") != null)
                {
                    strAction = objXMLDoc.SelectSingleNode("/parameters/ACTION").InnerText;
                }

                // is Agentin XML?
                if (objXMLDoc.SelectSingleNode("/parameters/AGENT") != null)
                {
                    strAgent = objXMLDoc.SelectSingleNode("/parameters/AGENT").InnerText;
                }

                // is Recipients in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/RECIPIENTS") != null)
                {
                    strRecipients = objXMLDoc.SelectSingleNode("/parameters/RECIPIENTS").InnerText;
                }

                // is SecuredObject in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/SECUREDOBJECT") != null)
                {
                    strSecuredObject = objXMLDoc.SelectSingleNode("/parameters/SECUREDOBJECT").InnerText;
                }

                // is Details in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/DETAILS") != null)
                {
                    strDetails = objXMLDoc.SelectSingleNode("/parameters/DETAILS").InnerText;
                }

                // is OldValue in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/OLDVALUE") != null)
                {
                    strOldValue = objXMLDoc.SelectSingleNode("/parameters/OLDVALUE").InnerText;
                }

                // is NewValue in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/NEWVALUE") != null)
                {
                    strNewValue = objXMLDoc.SelectSingleNode("/parameters/NEWVALUE").InnerText;
                }

                // is AffectedIdentity in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/AFFECTEDIDENTITY") != null)
                {
                    strAffectedIdentity = objXMLDoc.SelectSingleNode("/parameters/AFFECTEDIDENTITY").InnerText;
                }

                // is DateTime in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/DATETIME") != null)
                {
                    strDateTime = objXMLDoc.SelectSingleNode("/parameters/DATETIME").InnerText;
                }

                // is LogToSQL in XML?
                if (objXMLDoc.SelectSingleNode("/parameters/LOGTOSQL") != null)
                {
                    strLogToSQL = objXMLDoc.SelectSingleNode("/parameters/LOGTOSQL").InnerText;
                }

                // Each field except DateTime and LogToSQL is cut to 1024 characters, matching the
                // VARCHAR(1024) columns of the SQL audit table. For example, a 1500-character
                // value keeps only its first 1024 characters.
                if (!string.IsNullOrEmpty(strLoggedInUser) && strLoggedInUser.Length > 1024)
                    strLoggedInUser = strLoggedInUser.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strOwnerIdentity) && strOwnerIdentity.Length > 1024)
                    strOwnerIdentity = strOwnerIdentity.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strAction) && strAction.Length > 1024)
                    strAction = strAction.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strAgent) && strAgent.Length > 1024)
                    strAgent = strAgent.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strRecipients) && strRecipients.Length > 1024)
                    strRecipients = strRecipients.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strSecuredObject) && strSecuredObject.Length > 1024)
                    strSecuredObject = strSecuredObject.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strDetails) && strDetails.Length > 1024)
                    strDetails = strDetails.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strOldValue) && strOldValue.Length > 1024)
                    strOldValue = strOldValue.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strNewValue) && strNewValue.Length > 1024)
                    strNewValue = strNewValue.Substring(0, 1024);

                if (!string.IsNullOrEmpty(strAffectedIdentity) && strAffectedIdentity.Length > 1024)
                    strAffectedIdentity = strAffectedIdentity.Substring(0, 1024);

                // Convert.ToBoolean accepts only "True" or "False", in any case and with
                // surrounding spaces. Values such as "1" or "yes" throw, the exception is
                // swallowed, and bLogToSQl stays false.
                try
                {
                    bLogToSQl = Convert.ToBoolean(strLogToSQL);
                }
                catch (Exception)
                {

                }

                // nUserID is not passed here, so it takes the default of -1 when the entry goes to
                // the non-appliance store.
                if (AuditLog.fnMakeLogEntry(strLoggedInUser,
                                    strOwnerIdentity,
                                    strAction,
                                    strAgent,
                                    strRecipients,
                                    strSecuredObject,
                                    strDetails,
                                    strOldValue,
                                    strNewValue,
                                    strAffectedIdentity,
                                    strDateTime,
                                    bLogToSQl))
                {
                    // Both outcomes return empty error and code fields. A failed write is
                    // signalled only by the "false" status.
                    strReturn = KHelper.fnGenerateReturnXML("gwp", "true", "", "");
                }
                else
                {
                    strReturn = KHelper.fnGenerateReturnXML("gwp", "false", "", "");
                }
            }
            catch (Exception)
            {
                throw;
            }

            return strReturn;
        }


        /// <summary>
        /// Function <c>fnWriteToAuditTrial</c> writes an update to the audit trial file.
        /// </summary>
        /// <param name="nUserID">User master's ID</param>
        /// <param name="strOwnerIdentity">OwnerIdentity</param>
        /// <param name="strDetails">Details</param>
        /// <param name="strAction">Action, [Optional].</param>
        /// <param name="strAgent">Agent, [Optional].</param>
        /// <param name="strRecipients">Recipients, [Optional].</param>
        /// <param name="strSecuredObject">SecuredObject, [Optional].</param>
        /// <param name="strOldValue">OldValue, [Optional].</param>
        /// <param name="strNewValue">NewValue, [Optional]</param>
        /// <param name="strAffectedIdentity">AffectedIdentity, [Optional]</param>
        /// <param name="strDateTime">DateTime[Optional]</param>
        /// <param name="bLogToSQL">LogToSQL[Optional]</param>
        /// <seealso cref="fnWriteToAuditTrial(long, string, string, string, string, string, string, string, string, string, string, bool)"/>
        public static void fnWriteToAuditTrial(long nUserID,
                                                string strOwnerIdentity,
                                                string strDetails,
                                                string strAction = "",
                                                string strAgent = "Quatefen Portal",
                                                string strRecipients = "",
                                                string strSecuredObject = "",
                                                string strOldValue = "",
                                                string strNewValue = "",
                                                string strAffectedIdentity = "",
                                                string strDateTime = "",
                                                bool bLogToSQL = false)
        {
            MySqlConnection objConn = null;
            MySqlDataReader objReader = null;
            try
            {
                // Date and Time?
                if (string.IsNullOrEmpty(strDateTime))
                {
                    // An empty timestamp is replaced by the current UTC time in a form MySQL
                    // DATETIME accepts, for example "2024-01-31 13:05:09". A supplied value is
                    // passed on unparsed.
                    strDateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                }

                // Get the user's email id based on the user master ID.
                string strConnString = ConfigReader.ConfigReader.fnReadConnectionString("quatefendb");

                objConn = new MySqlConnection(strConnString);
                objConn.Open();

                string strLoggedInUser = "";
                string strSQL = "";
                // Only the first matching row is read. If there is no match, the entry is still
                // written with an empty logged-in user.
                strSQL = "SELECT email FROM keysdata, r_retail_users_keys WHERE keysdata.keys_id=r_retail_users_keys.keys_id AND r_retail_users_keys.user_master_id=@user_master_id";

                MySqlCommand objSQLComm = new MySqlCommand(strSQL, objConn);
                objSQLComm.Parameters.Add("@user_master_id", MySqlDbType.Int64).Value = nUserID;

                objReader = objSQLComm.ExecuteReader();
                if (objReader.Read())
                {
                    // Get email id
                    strLoggedInUser = objReader["email"].ToString();
                }

                // The reader is closed before the log call because fnMakeLogEntry may open its own
                // connections. Setting it to null stops the finally block from closing it a second
                // time.
                if (objReader != null)
                {
                    objReader.Close();
                    objReader = null;
                }

                // The boolean result is ignored. Unlike log, this passes nUserID through, so it
                // reaches the non-appliance store.
                AuditLog.fnMakeLogEntry(strLoggedInUser,
                                    strOwnerIdentity,
                                    strAction,
                                    strAgent,
                                    strRecipients,
                                    strSecuredObject,
                                    strDetails,
                                    strOldValue,
                                    strNewValue,
                                    strAffectedIdentity,
                                    strDateTime,
                                    bLogToSQL,
                                    nUserID);
            }
            catch (Exception ex)
            {
                // Every exception, including a failed lookup or a failed log write, ends here. No
                // audit entry is made when the email lookup throws.
                KHelper.fnCaptureExceptionToLogs("KHelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            finally
            {
                if (objReader != null)
                {
                    objReader.Close();
                    objReader = null;
                }
                if (objConn != null)
                {
                    // The connection is closed on every path, including after the early reader
                    // close above.
                    objConn.Close();
                }
            }
        }
    }
}
