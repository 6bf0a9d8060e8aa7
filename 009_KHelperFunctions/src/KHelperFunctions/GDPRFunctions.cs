/*
 * Keeps per-folder records in encrypted XML files and per-login company lists in MySQL, and
 * reports each outcome through a bool or string result plus an out error text. Users and custom
 * fields sit in files at the root of GdprFolderPath, while files, notes and requests sit under a
 * subject folder that GetSubjectFolder derives from an email and confines to that root. The file
 * methods read by decrypting the whole file with SymmIOS.Decrypt and Constants.IOSEXCHANGE, then
 * parse it with XmlDocument. They write by saving plain XML and then calling
 * KHelper.EncryptFileData on the same path. Company lists are held as encrypted XML in the
 * metadata column of gdpr_user_company_info, and group lists are built from joins of gdpr_groups
 * and gdpr_group_user. Several database methods close the connection they are given.
 */
using KSecure;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace KHelperFunctions

{
    /// <summary>
    /// Static helpers with no fields, so each call depends only on its arguments, the files on disk
    /// and the database; nothing here orders two calls that write the same file.
    /// </summary>
    public class GDPRFunctions
    {
        /// <summary>
        /// This function is used to get all the identities
        /// </summary>
        /// <param name="GdprFolderPath"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static String GetAllIdentities(String GdprFolderPath, out string strerror)
        {
            // Returns the decrypted GdprUsers.xml text as it is, without parsing it; its
            // /userlist/user entries are the ones SaveuserInfoToGdprUserXml writes. An empty
            // result with a non-empty strerror means the file is missing or cannot be decrypted,
            // and an empty result with an empty strerror means an exception was logged.
            string strxml = string.Empty;
            strerror = string.Empty;
            try
            {
                // The fixed file name is joined under the given folder. Path.Combine throws on a
                // null folder, and the catch below only logs that case.
                String sFileName = Path.Combine(GdprFolderPath, "GdprUsers.xml");
                if (File.Exists(sFileName))
                {
                    string strencxml = File.ReadAllText(sFileName);
                    string strdecxml = string.Empty;
                    // Decrypt reports success through its bool and fills strdecxml by ref. strxml
                    // is assigned only on success, so a failed decrypt returns an empty string.
                    if (!SymmIOS.Decrypt(strencxml, Constants.IOSEXCHANGE, ref strdecxml))
                    {
                        strerror = "Unable to decrypt the file: " + sFileName;
                    }
                    else
                    {
                        strxml = strdecxml;
                    }
                }
                else
                {
                    strerror = "Can not list the documents , file: " + sFileName + " does not exists";
                }
            }
            catch (Exception ex)
            {
                // strerror is left empty on this path, which is how callers can tell an exception
                // apart from a missing file.
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return strxml;
        }

        public static bool SaveuserInfoToGdprUserXml(string emailid, string name, string groupname, string GdprFolderPath, out string strerror)
        {
            // Adds one user record to GdprUsers.xml and creates the file when it is absent.
            // Returns true only after the document is saved and KHelper.EncryptFileData has run. A
            // matching email returns false with "User already Exists". A failed decrypt is only
            // logged and returns false with an empty strerror. Any exception returns false with
            // its message.
            bool isSaved = false;
            strerror = string.Empty;
            try
            {
                string strGdpruserPath = Path.Combine(GdprFolderPath, "GdprUsers.xml");
                DateTime dtCurrent = System.DateTime.Now;
                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    // The whole file is decrypted in memory. The decrypted text is what gets
                    // parsed, while the encrypted text is used below only to test whether the file
                    // was empty.
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        // An empty file is not parsed, so xmldoc has no root element; SelectNodes
                        // then finds nothing and the empty-content branch below builds a new
                        // userlist root.
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }

                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/userlist/user");
                        // Three cases follow. If users already exist, duplicates are checked and
                        // the new user is appended. If the file is empty, a new root is created.
                        // If the file has content but no user elements, the user is appended to
                        // the existing userlist root; a decrypted root with another name makes
                        // that lookup return null and the append throw, which ends in strerror.
                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            foreach (XmlNode item in xmlnodelist)
                            {
                                XmlNode xmlemail = item.SelectSingleNode("email");
                                // Only the email child identifies a user, so a user element
                                // without one is skipped by the duplicate check. Stored "Ab" and
                                // new "aB" compare equal under OrdinalIgnoreCase, so the add
                                // stops.
                                if (xmlemail != null)
                                {
                                    string strEmail = xmlemail.InnerText;
                                    if (strEmail.Equals(emailid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        strerror = "User already Exists";
                                        // Returning here leaves the file untouched and isSaved
                                        // still false.
                                        return isSaved;
                                    }
                                }
                            }
                            XmlNode user;
                            XmlNode email;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode xgroup;
                            // Children are written in the order email, name, createdon, group.
                            // UpdateUser and DeleteUser look them up by element name, so the order
                            // matters only to readers of the raw XML.
                            user = xmldoc.CreateNode(XmlNodeType.Element, "user", null);
                            email = xmldoc.CreateNode(XmlNodeType.Element, "email", null);
                            email.InnerText = emailid;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            // Local time in a 24-hour, zero-padded form. In a .NET custom format
                            // the "/" stands for the current culture's date separator, so the
                            // stored text follows the machine's culture.
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xgroup = xmldoc.CreateNode(XmlNodeType.Element, "group", null);
                            xgroup.InnerText = groupname;
                            user.AppendChild(email);
                            user.AppendChild(xname);
                            user.AppendChild(createdon);
                            user.AppendChild(xgroup);


                            XmlNode xmlChild = xmldoc.SelectSingleNode("/userlist");
                            XmlNode nchild = xmldoc.SelectSingleNode("/userlist");
                            // The new user goes last under /userlist, after every existing user.
                            nchild.AppendChild(user);
                            xmldoc.ReplaceChild(nchild, nchild);

                            // Save writes plain XML to the path and KHelper.EncryptFileData is
                            // then called on that same path, so these two steps must stay in this
                            // order and the file holds plain text between them.
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            isSaved = true;
                        }
                        else if (string.IsNullOrEmpty(strenccontent))
                        {
                            // Empty-file case: a new userlist root that holds only this user
                            // becomes the document root.
                            XmlNode userlist = xmldoc.CreateNode(XmlNodeType.Element, "userlist", null);
                            XmlNode user;
                            XmlNode email;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode xgroup;
                            user = xmldoc.CreateNode(XmlNodeType.Element, "user", null);
                            email = xmldoc.CreateNode(XmlNodeType.Element, "email", null);
                            email.InnerText = emailid;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xgroup = xmldoc.CreateNode(XmlNodeType.Element, "group", null);
                            xgroup.InnerText = groupname;
                            user.AppendChild(email);
                            user.AppendChild(xname);
                            user.AppendChild(createdon);
                            user.AppendChild(xgroup);
                            userlist.AppendChild(user);
                            xmldoc.AppendChild(userlist);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            isSaved = true;
                        }
                        else
                        {
                            // Content without user elements: the new user is appended under the
                            // existing userlist root, which must be present or the append throws.
                            XmlNode user;
                            XmlNode email;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode xgroup;
                            user = xmldoc.CreateNode(XmlNodeType.Element, "user", null);
                            email = xmldoc.CreateNode(XmlNodeType.Element, "email", null);
                            email.InnerText = emailid;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xgroup = xmldoc.CreateNode(XmlNodeType.Element, "group", null);
                            xgroup.InnerText = groupname;
                            user.AppendChild(email);
                            user.AppendChild(xname);
                            user.AppendChild(createdon);
                            user.AppendChild(xgroup);
                            XmlNode xmlChild = xmldoc.SelectSingleNode("/userlist");
                            XmlNode nchild = xmldoc.SelectSingleNode("/userlist");
                            nchild.AppendChild(user);
                            xmldoc.ReplaceChild(nchild, xmlChild);

                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            isSaved = true;
                        }
                    }
                }
                else
                {
                            // File-absent case: the document is built from nothing with the same
                            // layout as the empty-file case. Save does not create GdprFolderPath,
                            // so a missing folder comes back as the exception message in strerror.
                            XmlDocument xmldoc = new XmlDocument();
                            XmlNode userlist = xmldoc.CreateNode(XmlNodeType.Element, "userlist", null);
                            XmlNode user;
                            XmlNode email;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode xgroup;
                            user = xmldoc.CreateNode(XmlNodeType.Element, "user", null);
                            email = xmldoc.CreateNode(XmlNodeType.Element, "email", null);
                            email.InnerText = emailid;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xgroup = xmldoc.CreateNode(XmlNodeType.Element, "group", null);
                            xgroup.InnerText = groupname;
                            user.AppendChild(email);
                            user.AppendChild(xname);
                            user.AppendChild(createdon);
                            user.AppendChild(xgroup);
                            userlist.AppendChild(user);
                            xmldoc.AppendChild(userlist);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            isSaved = true;
                        }
                    }
            catch (Exception ex)
            {
                // Parse errors in a decrypted file and save errors both end here; they are
                // reported only through strerror, with isSaved left false.
                strerror = ex.Message;
            }
            return isSaved;
        }
        /// <summary>
        /// This function is use to update the user information
        /// </summary>
        /// <param name="GdprFolderPath"></param>
        /// <param name="name"></param>
        /// <param name="email"></param>
        /// <param name="group"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool UpdateUser(string GdprFolderPath, string email, string name,
            string group, out string strerror, bool isrequestpending)
        {
            // Finds the first user whose email matches, ignoring case, and changes either name and
            // group or the isrequestpending flag, then saves and re-encrypts. With both name and
            // group non-empty and a name element present, only name and group change. Otherwise,
            // including a record with no name element, only the flag is written.
            bool bReturnvalue = false;
            strerror = string.Empty;
            // The path is built before the try, so a null GdprFolderPath throws out of the method
            // rather than being reported in strerror.
            string sGdpruserPath = Path.Combine(GdprFolderPath, "GdprUsers.xml");

            try
            {
                if (File.Exists(sGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(sGdpruserPath);
                    string strdeccontent = string.Empty;
                    // A failed decrypt is logged and also reported in strerror, and the method
                    // returns false.
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                        strerror = "Unable to change the name of " + email;
                    }
                    else
                    {

                        XmlDocument xmldoc = new XmlDocument();
                        // Empty raw content skips parsing, which leaves no user nodes and leads to
                        // the "no such user present in the file" message below.
                        if (!string.IsNullOrEmpty(strenccontent))
                        {

                            xmldoc.LoadXml(strdeccontent);
                        }
                        XmlNodeList xnodelist = xmldoc.SelectNodes("/userlist/user");
                        if (xnodelist.Count > 0)
                        {
                            bool bFound = false;
                            // The loop ends through break after the first saved change, so later
                            // users with the same email are never visited.
                            for (int i = 0; i < xnodelist.Count; i++)
                            {
                                XmlNode user = xnodelist.Item(i);
                                XmlNode xnode = xnodelist.Item(i);
                                if (user.SelectSingleNode("email") != null)
                                {
                                    XmlNode xmlChild = xmldoc.SelectSingleNode("/userlist");
                                    XmlNode nchild = xmldoc.SelectSingleNode("/userlist");
                                    string strEmail = user.SelectSingleNode("email").InnerText;
                                    //Condition changed to check for an update to the isrequestpending flag
                                    if (string.Compare(strEmail, email, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        // Once the email matches, one of the branches below saves
                                        // the file unless an exception stops it, so the not-found
                                        // message is reserved for lists with no matching email.
                                        bFound = true;
                                        // Both values must be non-empty for a rename; a caller
                                        // updates only the flag by passing an empty name or group.
                                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(group))
                                        {
                                            XmlNode xname = user.SelectSingleNode("name");
                                            XmlNode nname = user.SelectSingleNode("name");
                                            XmlNode xgroup = user.SelectSingleNode("group");
                                            XmlNode ngroup = user.SelectSingleNode("group");
                                            if (xname != null)
                                            {
                                                xname.InnerText = name;
                                                user.ReplaceChild(xname, nname);
                                                // The group element is used whenever a name element
                                                // exists. If group is absent, setting its text
                                                // throws, and the catch returns false with the
                                                // exception message.
                                                xgroup.InnerText = group;
                                                user.ReplaceChild(xgroup, ngroup);
                                                nchild.ReplaceChild(user, xnode);
                                                xmldoc.ReplaceChild(nchild, xmlChild);
                                                bReturnvalue = true;
                                                xmldoc.Save(sGdpruserPath);
                                                KHelper.EncryptFileData(sGdpruserPath);
                                                // Leaving here skips the isrequestpending step
                                                // below, so a rename never changes the flag.
                                                break;
                                            }
                                            else
                                            {
                                                bReturnvalue = false;
                                                // A record without a name element sets this text and
                                                // then falls through to the flag step, which can
                                                // still return true.
                                                strerror = "Unable to change the name of the " + email;
                                            }
                                        }
                                        // The flag is written as bool.ToString(), so the text is
                                        // "True" or "False". An existing element is overwritten,
                                        // and a record without one gets the element appended as
                                        // its last child.
                                        XmlNode isflag = user.SelectSingleNode("isrequestpending");
                                        XmlNode isnodeflag = user.SelectSingleNode("isrequestpending");
                                        if (isflag != null)
                                        {
                                            isflag.InnerText = isrequestpending.ToString();
                                            user.ReplaceChild(isflag, isnodeflag);
                                            nchild.ReplaceChild(user, xnode);
                                            xmldoc.ReplaceChild(nchild, xmlChild);
                                            bReturnvalue = true;
                                            xmldoc.Save(sGdpruserPath);
                                            KHelper.EncryptFileData(sGdpruserPath);
                                            break;
                                        }
                                        else
                                        {
                                            XmlNode xisrequestpending = xmldoc.CreateNode(XmlNodeType.Element, "isrequestpending", null);
                                            xisrequestpending.InnerText = isrequestpending.ToString();
                                            user.AppendChild(xisrequestpending);
                                            nchild.ReplaceChild(user, xnode);
                                            xmldoc.ReplaceChild(nchild, xmlChild);
                                            bReturnvalue = true;
                                            xmldoc.Save(sGdpruserPath);
                                            KHelper.EncryptFileData(sGdpruserPath);
                                            break;
                                        }

                                    }
                                }
                            }
                            // bFound separates a list that has users but no matching email from an
                            // empty list, which gets its own message below.
                            if (!bFound)
                            {
                                bReturnvalue = false;
                                strerror = "Unable to change the name of  " + email + " as no such user present";
                            }
                        }
                        else
                        {
                            bReturnvalue = false;
                            strerror = "Unable to change the name of the " + email + " as no such user present in the file";
                        }

                    }
                }
                else
                {
                    // A missing file is an error here, while the add method creates the file
                    // instead.
                    bReturnvalue = false;
                    strerror = "Unable to change the name of the " + email + " as file is not present";
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                bReturnvalue = false;
            }
            return bReturnvalue;
        }
        /// <summary>
        /// This function is used to delete a user 
        /// </summary>
        /// <param name="GdprFolderPath"></param>
        /// <param name="email"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool DeleteUser(string GdprFolderPath, string email, out string strerror)
        {
            // Removes the first user whose email matches, ignoring case, and saves the
            // re-encrypted file. When the file is absent the method returns false with an empty
            // strerror. A failed decrypt returns false with the "Unable to change the name" text.
            bool bReturnvalue = false;
            strerror = string.Empty;
            try
            {
                string strGdpruserPath = Path.Combine(GdprFolderPath, "GdprUsers.xml");
                DateTime dtCurrent = System.DateTime.Now;
                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        strerror = "Unable to change the name of " + email;
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        // As in the add method, empty raw content is not parsed and so reaches the
                        // "no such user present in the file" message.
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }
                        XmlNodeList xnodelist = xmldoc.SelectNodes("/userlist/user");

                        if (xnodelist != null && xnodelist.Count > 0)
                        {
                            bool bFound = false;
                            // The loop breaks right after RemoveChild. Only one matching user is
                            // removed even if duplicates exist, and the list is not enumerated
                            // past a removed node.
                            foreach (XmlNode item in xnodelist)
                            {
                                if (item.SelectSingleNode("email") != null)
                                {
                                    XmlNode xmlChild = xmldoc.SelectSingleNode("/userlist");
                                    XmlNode nchild = xmldoc.SelectSingleNode("/userlist");
                                    string strEmail = item.SelectSingleNode("email").InnerText;
                                    if (string.Compare(strEmail, email, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        bFound = true;
                                        nchild.RemoveChild(item);
                                        xmldoc.ReplaceChild(nchild, xmlChild);
                                        xmldoc.Save(strGdpruserPath);
                                        KHelper.EncryptFileData(strGdpruserPath);
                                        bReturnvalue = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFound)
                            {
                                bReturnvalue = false;
                                strerror = "Unable to delete " + email + " as no such user present in the file";
                            }
                        }
                        else
                        {
                            bReturnvalue = false;
                            strerror = "Unable to delete " + email + " as no such user present in the file";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The email is put in front of the exception text, so the message reads "Unable to
                // delete <email> <message>".
                strerror = "Unable to delete " + email + " " + ex.Message;
            }
            return bReturnvalue;
        }

        public static bool DeleteUserFromCompanyXml(string emailid, string managerUrl, out string strerror, MySqlConnection connection)
        {
            // Removes, from the company list stored for emailid, the first company whose
            // companyurl equals managerUrl ignoring case, and writes the re-encrypted list back
            // with an UPDATE. When no row exists for the email, the method returns false with an
            // empty strerror, and a failed decrypt is only logged. The connection passed in is
            // closed in finally, so the caller cannot reuse it afterwards.
            bool bReturnvalue = false;
            strerror = string.Empty;
            MySqlCommand mycmd = null;
            MySqlDataReader myreader = null;
            string strQuery = "";

            try
            {
                DateTime dtCurrent = System.DateTime.Now;
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                // Lower() on both sides makes the email lookup ignore case, and the value is
                // passed as a parameter rather than placed into the SQL text.
                strQuery = "SELECT metadata FROM gdpr_user_company_info WHERE Lower(email)=Lower(@email)";
                mycmd = new MySqlCommand(strQuery, connection);
                mycmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = emailid;
                myreader = mycmd.ExecuteReader();
                // Only the first row is read. The metadata column holds the UTF-8 bytes of the
                // encrypted list, which are decoded to a string before decryption.
                if (myreader.Read())
                {
                    object o1 = myreader["metadata"];
                    string xmlContent = "";
                    if (o1 != null)
                    {
                        byte[] bytdata = (byte[])o1;
                        if (bytdata != null && bytdata.Length > 0)
                        {
                            xmlContent = System.Text.Encoding.UTF8.GetString(bytdata);
                        }
                    }
                    // The reader is closed before the UPDATE below because a MySqlConnection
                    // allows one open data reader at a time; a second command run while it is open
                    // would throw.
                    if (myreader != null)
                    {
                        myreader.Close();
                        myreader = null;
                    }
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(xmlContent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        // Empty metadata is not parsed, which leaves no company nodes and leads to
                        // the "no such company" message.
                        if (!string.IsNullOrEmpty(xmlContent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }

                        // Company records sit under /companylist/company with companyname,
                        // companyurl and companylogo children, as CreateCompanyNode builds them.
                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/companylist/company");

                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            bool bFound = false;
                            foreach (XmlNode item in xmlnodelist)
                            {
                                XmlNode xmlurlnode = item.SelectSingleNode("companyurl");
                                XmlNode xmlChild = xmldoc.SelectSingleNode("/companylist");
                                XmlNode nchild = xmldoc.SelectSingleNode("/companylist");
                                if (xmlurlnode != null)
                                {
                                    string strEmail = xmlurlnode.InnerText;
                                    // Every companyurl visited is written to the info log before
                                    // the comparison, whether or not it matches.
                                    KHelper.fnCaptureInfoToLogs("companyurlndInXml: " + strEmail, false);
                                    if (strEmail.Equals(managerUrl, StringComparison.OrdinalIgnoreCase))
                                    {
                                        bFound = true;
                                        nchild.RemoveChild(item);
                                        xmldoc.ReplaceChild(nchild, xmlChild);

                                        // The whole remaining list is encrypted from InnerXml and
                                        // stored, so the row is rewritten with the complete list
                                        // rather than only the change.
                                        string encryptedtext = SymmIOS.Encrypt(xmldoc.InnerXml, Constants.IOSEXCHANGE);
                                        //update the rec
                                        strQuery = "UPDATE gdpr_user_company_info SET metadata=@metadata,modified=@modified" +
                                            "  WHERE Lower(email)=Lower(@email)";
                                        mycmd = new MySqlCommand(strQuery, connection);
                                        // The encrypted string is stored as its UTF-8 bytes, which
                                        // reverses the decoding done after the SELECT.
                                        byte[] encmetadata = System.Text.Encoding.UTF8.GetBytes(encryptedtext);
                                        mycmd = new MySqlCommand();
                                        mycmd.Connection = connection;
                                        mycmd.CommandText = strQuery;
                                        MySqlParameter vemail = new MySqlParameter("@email", MySqlDbType.VarChar);
                                        MySqlParameter vmodified = new MySqlParameter("@modified", MySqlDbType.DateTime);
                                        // The Blob parameter is sized to the byte length. modified
                                        // gets local time as yyyy/MM/dd HH:mm:ss text, the same
                                        // format the XML files use.
                                        MySqlParameter vmetadata = new MySqlParameter("@metadata", MySqlDbType.Blob, encmetadata.Length);
                                        vemail.Value = emailid;
                                        vmodified.Value = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                        vmetadata.Value = encmetadata;
                                        mycmd.Parameters.Add(vemail);
                                        mycmd.Parameters.Add(vmodified);
                                        mycmd.Parameters.Add(vmetadata);
                                        int rows = mycmd.ExecuteNonQuery();
                                        if (rows >= 1)
                                        {
                                            bReturnvalue = true;
                                        }
                                        else
                                        {
                                            bReturnvalue = false;
                                        }
                                        bReturnvalue = true;
                                        break;
                                    }
                                }
                            }
                            // bFound separates a list without this URL from an empty list,
                            // although both cases produce nearly the same message.
                            if (!bFound)
                            {
                                strerror = "Unable to delete as no such company present in the file";
                            }
                        }
                        else
                        {
                            strerror = "Unable to delete  as no such company present in the file";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text follows "Unable to delete" directly and is also sent to the
                // exception log.
                strerror = "Unable to delete" + ex.Message;
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            finally
            {
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return bReturnvalue;
        }

        /// <summary>
        /// This function is used to get all the custom fields
        /// </summary>
        /// <param name="GdprFolderPath"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static String GetAllCustomFields(String GdprFolderPath, out string strerror)
        {
            // Same read path as GetAllIdentities, applied to GdprCustomFields.xml; the returned
            // XML holds /fieldlist/customfield entries written by AddCustomField and changed by
            // UpdateCustomField and DeleteCustomField.
            string strxml = string.Empty;
            strerror = string.Empty;
            try
            {
                String sFileName = Path.Combine(GdprFolderPath, "GdprCustomFields.xml");
                if (File.Exists(sFileName))
                {
                    string strencxml = File.ReadAllText(sFileName);
                    string strdecxml = string.Empty;
                    if (!SymmIOS.Decrypt(strencxml, Constants.IOSEXCHANGE, ref strdecxml))
                    {
                        strerror = "Unable to decrypt the file: " + sFileName;
                    }
                    else
                    {
                        strxml = strdecxml;
                    }
                }
                else
                {
                    strerror = "Can not list the customfields , file: " + sFileName + " does not exists";
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return strxml;
        }

        /// <summary>
        /// This function is used to Add a custom field
        /// </summary>
        /// <param name="field_label"></param>
        /// <param name="field_type"></param>
        /// <param name="isrequired"></param>
        /// <param name="items"></param>
        /// <param name="GdprFolderPath"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool AddCustomField(string field_label, string field_type, string defaultValue, bool isrequired, List<string> items, string GdprFolderPath, bool isconcent, out string strerror)
        {
            // Appends one customfield to GdprCustomFields.xml, creates the file when it is absent,
            // and refuses a label that is already present, ignoring case. Children go in the order
            // label, type, isconcent, isrequired and createdon, then defaultvalue only when
            // non-empty and items only when the list has entries. Returns true only after save and
            // KHelper.EncryptFileData. A failed decrypt is logged and returns false with an empty
            // strerror.
            bool bReturnvalue = false;
            strerror = string.Empty;
            try
            {
                string strGdprUserPath = Path.Combine(GdprFolderPath, "GdprCustomFields.xml");
                DateTime dtCurrent = System.DateTime.Now;
                if (File.Exists(strGdprUserPath))
                {
                    string strenccontent = File.ReadAllText(strGdprUserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }
                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/fieldlist/customfield");
                        // An empty file leaves xmldoc without a root, so SelectNodes yields an
                        // empty list, Count is 0 and the empty-content branch runs.
                        if (xmlnodelist.Count > 0)
                        {
                            //Condition added to check for the identity
                            foreach (XmlNode item in xmlnodelist)
                            {
                                XmlNode xmllabel = item.SelectSingleNode("label");
                                if (xmllabel != null)
                                {
                                    string strlabel = xmllabel.InnerText;
                                    // Labels are the key for custom fields: UpdateCustomField and
                                    // DeleteCustomField find entries by the same case-insensitive
                                    // comparison, so two labels that differ only in case cannot
                                    // both be added.
                                    if (strlabel.Equals(field_label, StringComparison.OrdinalIgnoreCase))
                                    {
                                        strerror = "Custom field already Exists.";
                                        return bReturnvalue;
                                    }
                                }
                            }
                            XmlNode customfield;
                            XmlNode label;
                            XmlNode xname;
                            XmlNode required;
                            XmlNode createdon;
                            XmlNode concentnode;
                            customfield = xmldoc.CreateNode(XmlNodeType.Element, "customfield", null);
                            label = xmldoc.CreateNode(XmlNodeType.Element, "label", null);
                            label.InnerText = field_label;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "type", null);
                            xname.InnerText = field_type;
                            required = xmldoc.CreateNode(XmlNodeType.Element, "isrequired", null);
                            // Both booleans are stored as "True" or "False" from bool.ToString().
                            required.InnerText = isrequired.ToString();
                            concentnode = xmldoc.CreateNode(XmlNodeType.Element, "isconcent", null);
                            concentnode.InnerText = isconcent.ToString();
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            customfield.AppendChild(label);
                            customfield.AppendChild(xname);
                            customfield.AppendChild(concentnode);
                            customfield.AppendChild(required);
                            customfield.AppendChild(createdon);
                            if (!string.IsNullOrEmpty(defaultValue))
                            {
                                XmlNode defValue = xmldoc.CreateNode(XmlNodeType.Element, "defaultvalue", null);
                                defValue.InnerText = defaultValue;
                                customfield.AppendChild(defValue);
                            }
                            // Each string in items becomes one item child, in list order, so
                            // ["Yes","No"] gives <items><item>Yes</item><item>No</item></items>. A
                            // null or empty list writes no items element.
                            if (items != null && items.Count > 0)
                            {
                                XmlNode xitems = xmldoc.CreateNode(XmlNodeType.Element, "items", null);
                                foreach (string sitem in items)
                                {
                                    XmlNode xitem = xmldoc.CreateNode(XmlNodeType.Element, "item", null);
                                    xitem.InnerText = sitem;
                                    xitems.AppendChild(xitem);
                                }
                                customfield.AppendChild(xitems);
                            }
                            xmldoc.SelectSingleNode("/fieldlist");
                            XmlNode xnode = xmldoc.SelectSingleNode("/fieldlist");
                            // The new field is appended after every existing customfield under
                            // /fieldlist.
                            xnode.AppendChild(customfield);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdprUserPath);
                            KHelper.EncryptFileData(strGdprUserPath);
                            bReturnvalue = true;
                        }
                        else if (string.IsNullOrEmpty(strenccontent))
                        {
                            // Empty-file case: a new fieldlist root holds only this field.
                            XmlNode fieldlist = xmldoc.CreateNode(XmlNodeType.Element, "fieldlist", null);
                            XmlNode customfield;
                            XmlNode label;
                            XmlNode xname;
                            XmlNode required;
                            XmlNode createdon;
                            XmlNode concentnode;
                            customfield = xmldoc.CreateNode(XmlNodeType.Element, "customfield", null);
                            label = xmldoc.CreateNode(XmlNodeType.Element, "label", null);
                            label.InnerText = field_label;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "type", null);
                            xname.InnerText = field_type;
                            required = xmldoc.CreateNode(XmlNodeType.Element, "isrequired", null);
                            required.InnerText = isrequired.ToString();
                            concentnode = xmldoc.CreateNode(XmlNodeType.Element, "isconcent", null);
                            concentnode.InnerText = isconcent.ToString();
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            customfield.AppendChild(label);
                            customfield.AppendChild(xname);
                            customfield.AppendChild(concentnode);
                            customfield.AppendChild(required);
                            customfield.AppendChild(createdon);
                            if (!string.IsNullOrEmpty(defaultValue))
                            {
                                XmlNode defValue = xmldoc.CreateNode(XmlNodeType.Element, "defaultvalue", null);
                                defValue.InnerText = defaultValue;
                                customfield.AppendChild(defValue);
                            }
                            if (items != null && items.Count > 0)
                            {
                                XmlNode xitems = xmldoc.CreateNode(XmlNodeType.Element, "items", null);
                                foreach (string sitem in items)
                                {
                                    XmlNode xitem = xmldoc.CreateNode(XmlNodeType.Element, "item", null);
                                    xitem.InnerText = sitem;
                                    xitems.AppendChild(xitem);
                                }
                                customfield.AppendChild(xitems);
                            }
                            fieldlist.AppendChild(customfield);
                            xmldoc.AppendChild(fieldlist);
                            xmldoc.Save(strGdprUserPath);
                            KHelper.EncryptFileData(strGdprUserPath);
                            bReturnvalue = true;
                        }
                        else
                        {
                            // Content without customfield elements: the field is appended to the
                            // existing fieldlist root. A root with another name makes the lookup
                            // return null and the append throw into strerror.
                            XmlNode customfield;
                            XmlNode label;
                            XmlNode xname;
                            XmlNode required;
                            XmlNode createdon;
                            XmlNode concentnode;
                            customfield = xmldoc.CreateNode(XmlNodeType.Element, "customfield", null);
                            label = xmldoc.CreateNode(XmlNodeType.Element, "label", null);
                            label.InnerText = field_label;
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "type", null);
                            xname.InnerText = field_type;
                            required = xmldoc.CreateNode(XmlNodeType.Element, "isrequired", null);
                            required.InnerText = isrequired.ToString();
                            concentnode = xmldoc.CreateNode(XmlNodeType.Element, "isconcent", null);
                            concentnode.InnerText = isconcent.ToString();
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            customfield.AppendChild(label);
                            customfield.AppendChild(xname);
                            customfield.AppendChild(concentnode);
                            customfield.AppendChild(required);
                            customfield.AppendChild(createdon);
                            if (!string.IsNullOrEmpty(defaultValue))
                            {
                                XmlNode defValue = xmldoc.CreateNode(XmlNodeType.Element, "defaultvalue", null);
                                defValue.InnerText = defaultValue;
                                customfield.AppendChild(defValue);
                            }
                            if (items != null && items.Count > 0)
                            {
                                XmlNode xitems = xmldoc.CreateNode(XmlNodeType.Element, "items", null);
                                foreach (string sitem in items)
                                {
                                    XmlNode xitem = xmldoc.CreateNode(XmlNodeType.Element, "item", null);
                                    xitem.InnerText = sitem;
                                    xitems.AppendChild(xitem);
                                }
                                customfield.AppendChild(xitems);
                            }
                            xmldoc.SelectSingleNode("/fieldlist");
                            XmlNode xnode = xmldoc.SelectSingleNode("/fieldlist");
                            xnode.AppendChild(customfield);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdprUserPath);
                            KHelper.EncryptFileData(strGdprUserPath);
                            bReturnvalue = true;
                        }
                    }
                }
                else
                {
                    #region creation of a file when a user sets custom fields

                    // Save needs GdprFolderPath to exist already; a missing folder comes back as
                    // the exception message in strerror.
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode fieldlist = xmldoc.CreateNode(XmlNodeType.Element, "fieldlist", null);
                    XmlNode customfield;
                    XmlNode label;
                    XmlNode xname;
                    XmlNode required;
                    XmlNode createdon;
                    XmlNode concentnode;
                    customfield = xmldoc.CreateNode(XmlNodeType.Element, "customfield", null);
                    label = xmldoc.CreateNode(XmlNodeType.Element, "label", null);
                    label.InnerText = field_label;
                    xname = xmldoc.CreateNode(XmlNodeType.Element, "type", null);
                    xname.InnerText = field_type;
                    required = xmldoc.CreateNode(XmlNodeType.Element, "isrequired", null);
                    required.InnerText = isrequired.ToString();
                    concentnode = xmldoc.CreateNode(XmlNodeType.Element, "isconcent", null);
                    concentnode.InnerText = isconcent.ToString();
                    createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                    createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    customfield.AppendChild(label);
                    customfield.AppendChild(xname);
                    customfield.AppendChild(concentnode);
                    customfield.AppendChild(required);
                    customfield.AppendChild(createdon);
                    if (!string.IsNullOrEmpty(defaultValue))
                    {
                        XmlNode defValue = xmldoc.CreateNode(XmlNodeType.Element, "defaultvalue", null);
                        defValue.InnerText = defaultValue;
                        customfield.AppendChild(defValue);
                    }
                    if (items != null && items.Count > 0)
                    {
                        XmlNode xitems = xmldoc.CreateNode(XmlNodeType.Element, "items", null);
                        foreach (string sitem in items)
                        {
                            XmlNode xitem = xmldoc.CreateNode(XmlNodeType.Element, "item", null);
                            xitem.InnerText = sitem;
                            xitems.AppendChild(xitem);
                        }
                        customfield.AppendChild(xitems);
                    }
                    fieldlist.AppendChild(customfield);
                    xmldoc.AppendChild(fieldlist);
                    xmldoc.Save(strGdprUserPath);
                    KHelper.EncryptFileData(strGdprUserPath);
                    bReturnvalue = true;
                    #endregion

                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
            }
            return bReturnvalue;
        }

        /// <summary>
        /// This function updates the modified information in the passed xml data
        /// </summary>
        /// <param name="GdprFolderPath"></param>
        /// <param name="strxml"></param>
        /// <param name="strlabel"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool UpdateCustomField(string GdprFolderPath, string strxml, string strlabel, out string strerror)
        {
            // Replaces the whole inner XML of the customfield whose label matches strlabel,
            // ignoring case, with the caller's strxml, then saves and re-encrypts. strxml is
            // therefore the child elements only, such as <label>Age</label><type>text</type>…, and
            // it needs a label child or the field can no longer be found by label.
            bool bReturnvalue = false;
            strerror = string.Empty;
            string strGdpruserPath = GdprFolderPath;
            // The path is formed by appending a backslash and the file name, so a folder "D:\gdpr"
            // gives "D:\gdpr\GdprCustomFields.xml".
            strGdpruserPath += "\\GdprCustomFields.xml";
            try
            {
                // The folder path and the full replacement XML are written to the info log on
                // every call.
                KHelper.fnCaptureInfoToLogs(GdprFolderPath, false);
                KHelper.fnCaptureInfoToLogs(strxml, false);
                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent);
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(strdeccontent);
                    XmlNodeList xnodelist = xmldoc.SelectNodes("/fieldlist/customfield");
                    // A list with entries but no matching label returns false with an empty
                    // strerror. The "no such label" message appears only when the file has no
                    // custom fields.
                    if (xnodelist.Count > 0)
                    {
                        for (int i = 0; i < xnodelist.Count; i++)
                        {
                            XmlNode xnode = xnodelist.Item(i);
                            if (xnode["label"] != null)
                            {
                                string strtempid = xnode["label"].InnerText;
                                if (strtempid.Equals(strlabel, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode xmlChild = xmldoc.SelectSingleNode("/fieldlist");
                                    XmlNode nchild = xmldoc.SelectSingleNode("/fieldlist");
                                    XmlNode contracttypenode = xnode;
                                    XmlNode ncontracttypenode = xnode;
                                    if (contracttypenode != null)
                                    {
                                        // Setting InnerXml parses strxml as a fragment and
                                        // replaces all existing children. Malformed text throws an
                                        // XmlException, which ends in strerror with nothing saved.
                                        contracttypenode.InnerXml = strxml;
                                        nchild.ReplaceChild(contracttypenode, ncontracttypenode);
                                        xmldoc.ReplaceChild(nchild, xmlChild);
                                        xmldoc.Save(strGdpruserPath);
                                        KHelper.EncryptFileData(strGdpruserPath);
                                        bReturnvalue = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        strerror = "Unable to update custom field, no such label present: " + strlabel;
                    }

                }
                else
                {
                    strerror = "Unable to edit custom field, file:" + strGdpruserPath + " not found";
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                bReturnvalue = false;
            }
            return bReturnvalue;
        }


        /// <summary>
        /// This function is used to Delete a Custom Field
        /// </summary>
        /// <param name="GdprFolderPath"></param>
        /// <param name="strlabel"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool DeleteCustomField(string GdprFolderPath, string strlabel, out string strerror)
        {
            // Removes the first customfield whose label matches, ignoring case, and saves the
            // re-encrypted file. GdprFolderPath is reassigned to the full file path first, so
            // every later use, including the not-found message, holds the file name.
            bool bReturnvalue = false;
            strerror = string.Empty;
            GdprFolderPath += "\\GdprCustomFields.xml";
            try
            {
                KHelper.fnCaptureInfoToLogs(GdprFolderPath, false);
                KHelper.fnCaptureInfoToLogs(strlabel, false);
                if (File.Exists(GdprFolderPath))
                {
                    string strenccontent = File.ReadAllText(GdprFolderPath);
                    string strdeccontent = string.Empty;
                    SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent);
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(strdeccontent);
                    XmlNodeList xnodelist = xmldoc.SelectNodes("/fieldlist/customfield");
                    // As in UpdateCustomField, a non-empty list without a match returns false with
                    // an empty strerror.
                    if (xnodelist.Count > 0)
                    {
                        for (int i = 0; i < xnodelist.Count; i++)
                        {
                            XmlNode xnode = xnodelist.Item(i);
                            if (xnode["label"] != null)
                            {
                                string strtempid = xnode["label"].InnerText;
                                if (strtempid.Equals(strlabel, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode xmlChild = xmldoc.SelectSingleNode("/fieldlist");
                                    XmlNode nchild = xmldoc.SelectSingleNode("/fieldlist");
                                    // The loop breaks right after the removal, so later fields are
                                    // not visited and at most one is removed.
                                    nchild.RemoveChild(xnode);
                                    xmldoc.ReplaceChild(nchild, xmlChild);
                                    xmldoc.Save(GdprFolderPath);
                                    KHelper.EncryptFileData(GdprFolderPath);
                                    bReturnvalue = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        strerror = "Unable to delete custom field, no such label present: " + strlabel;
                    }
                }
                else
                {
                    strerror = "Unable to edit delete field, file:" + GdprFolderPath + " not found";
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                bReturnvalue = false;
            }
            return bReturnvalue;
        }


        public static bool GetAllGdprGroups(String strloginid, MySqlConnection connection,
     out string strError, out string strResult)
        {
            // Builds the grouplist XML of every group owned by the login, together with the group
            // members. The login id is first resolved to a user_master_id, then groups with that
            // owner id are read. The inner join means a group with no members produces no row and
            // does not appear. Exceptions go back to the caller; the reader is closed but the
            // connection is left to the caller.
            bool bReturnvalue = false;
            strError = "";
            strResult = "";
            MySqlDataReader myreader = null;
            MySqlCommand mycmd = null;
            string strQuery = "";
            List<String> lstGroups = new List<string>();
            try
            {
                // The login match ignores case on both sides; only user_master_id is read from the
                // row.
                strQuery = "SELECT * FROM user_master WHERE Lower(loginid)=Lower(@corporateloginid)";

                //give parameters a name using the MySqlParameter
                mycmd = new MySqlCommand(strQuery, connection);
                mycmd.Parameters.Add("@corporateloginid", MySqlDbType.VarChar).Value = strloginid;
                myreader = mycmd.ExecuteReader();
                long groupOwner = 0;
                // If several rows match the login, the id of the last row read is kept. If none
                // match, groupOwner stays 0 and the second query runs with 0.
                while (myreader.Read())
                {
                    groupOwner = Convert.ToInt64(myreader["user_master_id"]);
                }
                // The first reader must be closed before the second ExecuteReader on the same
                // connection.
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                // Column order matters: the loop below reads the group id, name, group email and
                // member email by position 0 to 3.
                strQuery = "SELECT a.gdpr_group_id as gId,a.gdpr_group_name as name,a.gdpr_group_email_id as GroupEmail, " +
                    "b.gdpr_user_email  as userEmail FROM gdpr_groups a inner join gdpr_group_user b on a.gdpr_group_id = b.gdpr_group_id where a.gdpr_corporate_user_id=Lower(@strloginid)";

                //give parameters a name using the MySqlParameter
                mycmd = new MySqlCommand(strQuery, connection);
                mycmd.Parameters.Add("@strloginid", MySqlDbType.Int64).Value = groupOwner;
                myreader = mycmd.ExecuteReader();
                string strName = string.Empty;
                strResult = "<grouplist>";

                // No rows gives "<grouplist></grouplist>" and true, so an owner with no groups
                // counts as success.
                if (!myreader.HasRows)
                {
                    strResult += "</grouplist>";
                    return true;
                }
                else
                {
                    // Each group's text is gathered under its group id, so members whose rows
                    // arrive apart still go into their own group; groups keep the order first seen.
                    Dictionary<string, string> dictGroups = new Dictionary<string, string>();
                    while (myreader.Read())
                    {
                        // Column 0 is the group id. Columns 1 to 3 are name, group email and
                        // member email, in the SELECT order above.
                        strName = myreader[0].ToString();
                        if (!lstGroups.Contains(strName))
                        {
                            // Name and group email come from the first row seen for a group; later
                            // rows only add members. Rows (1,Sales,g1,m1), (2,HR,g2,m2),
                            // (1,Sales,g1,m3) give Sales with members m1 and m3, then HR with m2.
                            dictGroups[strName] = "<groupinfo><name>" + myreader[1].ToString() + "</name>"
                                + "<corporateadminemail>" + myreader[2].ToString() + "</corporateadminemail><members>";
                            lstGroups.Add(strName);
                        }
                        dictGroups[strName] += "<member>" + myreader[3].ToString() + "</member>";
                    }
                    foreach (string strGroupId in lstGroups)
                    {
                        // Each group's text is closed only here, after all its members are known,
                        // in the order held by lstGroups.
                        strResult += dictGroups[strGroupId] + "</members></groupinfo>";
                    }
                    strResult += "</grouplist>";
                    bReturnvalue = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                if (lstGroups != null && lstGroups.Count > 0)
                {
                    lstGroups.Clear();
                }

            }

            return bReturnvalue;
        }

        public static String GetAllGDPRFiles(String GdprFolderPath, string sEmail, out string strerror)
        {
            // Reads Data.xml from the subject folder that GetSubjectFolder derives from sEmail. An
            // sEmail that resolves outside GdprFolderPath makes GetSubjectFolder throw; here that
            // is only logged, so the caller gets an empty string with an empty strerror.
            string strxml = string.Empty;
            strerror = string.Empty;
            try
            {
                String sFileName = Path.Combine(GetSubjectFolder(GdprFolderPath, sEmail), "Data.xml");
                if (File.Exists(sFileName))
                {
                    string strencxml = File.ReadAllText(sFileName);
                    string strdecxml = string.Empty;
                    if (!SymmIOS.Decrypt(strencxml, Constants.IOSEXCHANGE, ref strdecxml))
                    {
                        strerror = "Unable to decrypt the file: " + sFileName;
                    }
                    else
                    {
                        strxml = strdecxml;
                    }
                }
                else
                {
                    strerror = "Can not list the documents , file: " + sFileName + " does not exists";
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return strxml;
        }

        public static bool GetAllGdprGroupMembers(string groupname, MySqlConnection connection, out string strerror, out string strReturnvalue)
        {
            // Lists the member emails of one or more groups as
            // <members><member>…</member></members>. groupname is a comma-separated list matched
            // by MySQL find_in_set against lowercased group names, so "Sales,HR" becomes
            // "sales,hr" and matches both groups. An entry written with a space after the comma, "
            // hr", does not match "hr". A member of two listed groups appears twice.
            bool bReturnvalue = false;
            strerror = "";
            MySqlDataReader myreader = null;
            MySqlCommand mycmd = null;
            string strQuery = "";
            strReturnvalue = string.Empty;
            try
            {
                // groupname is lowered here and the column is lowered in SQL, so the match ignores
                // case on both sides. A null groupname throws at this point and the exception is
                // rethrown.
                groupname = groupname.ToLower();
                string strQry1 = "select a.gdpr_user_email from gdpr_group_user a inner join gdpr_groups b on a.gdpr_group_id = b.gdpr_group_id WHERE find_in_set(lower(b.gdpr_group_name),@groupnames)";
                mycmd = new MySqlCommand(strQry1, connection);
                mycmd.Parameters.Add("@groupnames", MySqlDbType.VarChar).Value = groupname;
                myreader = mycmd.ExecuteReader();
                strReturnvalue = "<members>";
                if (myreader.HasRows)
                {
                    while (myreader.Read())
                    {
                        // Members are written in the order the rows arrive, with no
                        // de-duplication.
                        strReturnvalue += "<member>" + myreader["gdpr_user_email"] + "</member>";
                    }
                    bReturnvalue = true;
                    strReturnvalue += "</members>";
                    KHelper.fnCaptureInfoToLogs(strReturnvalue, false);
                }
                else
                {
                    // No matching rows returns false with an error that repeats the lowered names
                    // asked for.
                    bReturnvalue = false;
                    strerror = "No suct group(s) present with name(s): " + groupname;
                    KHelper.fnCaptureInfoToLogs(strerror, false);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                // The connection passed in is closed here on success and on a rethrown exception,
                // so callers need to open it again before reuse.
                if (connection != null)
                {
                    connection.Close();
                }
            }
            return bReturnvalue;
        }

        /// <summary>
        /// This function is used to add the information of a file
        /// </summary>
        /// <param name="emailid"></param>
        /// <param name="name"></param>
        /// <param name="gxkpath"></param>
        /// <param name="GdprFolderPath"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool SaveFileInfoToXml(string emailid, string name, string gxkpath, string GdprFolderPath, string extension, string refno, string filestatus, out string strerror, long filesize, bool isrequestpending)
        {
            // Adds one fileinfo record to the subject's Data.xml, creates the file when it is
            // absent, and refuses a name that is already listed. Children go in the order name,
            // createdon, modifeidon, currentfilepath, extension, refno, filesize, status,
            // isrequestpending. The refno written here is the key that DeleteFileInfoFromXml and
            // UpdateFileInfoFromXml search on, while the duplicate check uses name.
            bool bReturnvalue = false;
            strerror = string.Empty;
            try
            {
                // GetSubjectFolder throws for an emailid that resolves outside GdprFolderPath. The
                // catch turns that into false with strerror "Invalid email id: …".
                string strGdpruserPath = Path.Combine(GetSubjectFolder(GdprFolderPath, emailid), "Data.xml");
                DateTime dtCurrent = System.DateTime.Now;
                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        // Empty raw content is not parsed, so the document has no root and the
                        // empty-content branch below creates the filelist root.
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }


                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/filelist/fileinfo");



                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            foreach (XmlNode item in xmlnodelist)
                            {
                                // The existing name of each file is compared with the new name,
                                // ignoring case. A match stops the add with "File already Exists".
                                XmlNode xmlemail = item.SelectSingleNode("name");
                                if (xmlemail != null)
                                {
                                    string strEmail = xmlemail.InnerText;
                                    if (strEmail.Equals(name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        strerror = "File already Exists";
                                        return bReturnvalue;
                                    }
                                }
                            }
                            XmlNode file;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode modifeidon;
                            XmlNode currentfilepath;
                            XmlNode xextension;
                            XmlNode refnositem;
                            XmlNode xfilesize;
                            XmlNode xisrequestpending;
                            file = xmldoc.CreateNode(XmlNodeType.Element, "fileinfo", null);
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            // createdon and modifeidon start out as two separate DateTime.Now
                            // readings in the same format; UpdateFileInfoFromXml later refreshes
                            // only modifeidon.
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            // UpdateFileInfoFromXml looks up this same element name, so the two
                            // must change together.
                            modifeidon = xmldoc.CreateNode(XmlNodeType.Element, "modifeidon", null);
                            modifeidon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            currentfilepath = xmldoc.CreateNode(XmlNodeType.Element, "currentfilepath", null);
                            currentfilepath.InnerText = gxkpath;
                            xextension = xmldoc.CreateNode(XmlNodeType.Element, "extension", null);
                            xextension.InnerText = extension;
                            refnositem = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            refnositem.InnerText = refno;
                            xfilesize = xmldoc.CreateNode(XmlNodeType.Element, "filesize", null);
                            // filesize is a long here, so 2048 is written as "2048";
                            // UpdateFileInfoFromXml rewrites it from a double.
                            xfilesize.InnerText = filesize.ToString();
                            file.AppendChild(xname);
                            file.AppendChild(createdon);
                            file.AppendChild(modifeidon);
                            file.AppendChild(currentfilepath);
                            file.AppendChild(xextension);
                            file.AppendChild(refnositem);
                            file.AppendChild(xfilesize);
                            XmlNode status = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                            status.InnerText = filestatus;
                            file.AppendChild(status);
                            xisrequestpending = xmldoc.CreateNode(XmlNodeType.Element, "isrequestpending", null);
                            xisrequestpending.InnerText = isrequestpending.ToString();
                            file.AppendChild(xisrequestpending);
                            xmldoc.SelectSingleNode("/filelist");
                            XmlNode xnode = xmldoc.SelectSingleNode("/filelist");
                            // The new record goes last under /filelist.
                            xnode.AppendChild(file);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bReturnvalue = true;
                        }
                        else if (string.IsNullOrEmpty(strenccontent))
                        {

                            // Empty-file case: the variable named fileinfo holds the new filelist
                            // root, not a record, and the root holds only this record.
                            XmlNode fileinfo = xmldoc.CreateNode(XmlNodeType.Element, "filelist", null);
                            XmlNode file;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode modifeidon;
                            XmlNode currentfilepath;
                            XmlNode xextension;
                            XmlNode refnositem;
                            XmlNode xfilesize;
                            XmlNode xisrequestpending;
                            file = xmldoc.CreateNode(XmlNodeType.Element, "fileinfo", null);
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            modifeidon = xmldoc.CreateNode(XmlNodeType.Element, "modifeidon", null);
                            modifeidon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            currentfilepath = xmldoc.CreateNode(XmlNodeType.Element, "currentfilepath", null);
                            currentfilepath.InnerText = gxkpath;
                            xextension = xmldoc.CreateNode(XmlNodeType.Element, "extension", null);
                            xextension.InnerText = extension;
                            refnositem = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            refnositem.InnerText = refno;
                            xfilesize = xmldoc.CreateNode(XmlNodeType.Element, "filesize", null);
                            xfilesize.InnerText = filesize.ToString();
                            file.AppendChild(xname);
                            file.AppendChild(createdon);
                            file.AppendChild(modifeidon);
                            file.AppendChild(currentfilepath);
                            file.AppendChild(xextension);
                            file.AppendChild(refnositem);
                            file.AppendChild(xfilesize);
                            XmlNode status = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                            status.InnerText = filestatus;
                            file.AppendChild(status);
                            xisrequestpending = xmldoc.CreateNode(XmlNodeType.Element, "isrequestpending", null);
                            xisrequestpending.InnerText = isrequestpending.ToString();
                            file.AppendChild(xisrequestpending);
                            fileinfo.AppendChild(file);
                            xmldoc.AppendChild(fileinfo);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bReturnvalue = true;
                        }
                        else
                        {
                            // Content without fileinfo elements: the record is appended to the
                            // existing filelist root, which must be present or the append throws
                            // into strerror.
                            XmlNode file;
                            XmlNode xname;
                            XmlNode createdon;
                            XmlNode modifeidon;
                            XmlNode currentfilepath;
                            XmlNode xextension;
                            XmlNode refnositem;
                            XmlNode xfilesize;
                            XmlNode xisrequestpending;
                            file = xmldoc.CreateNode(XmlNodeType.Element, "fileinfo", null);
                            xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                            xname.InnerText = name;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            modifeidon = xmldoc.CreateNode(XmlNodeType.Element, "modifeidon", null);
                            modifeidon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            currentfilepath = xmldoc.CreateNode(XmlNodeType.Element, "currentfilepath", null);
                            currentfilepath.InnerText = gxkpath;
                            xextension = xmldoc.CreateNode(XmlNodeType.Element, "extension", null);
                            xextension.InnerText = extension;
                            refnositem = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            refnositem.InnerText = refno;
                            xfilesize = xmldoc.CreateNode(XmlNodeType.Element, "filesize", null);
                            xfilesize.InnerText = filesize.ToString();
                            file.AppendChild(xname);
                            file.AppendChild(createdon);
                            file.AppendChild(modifeidon);
                            file.AppendChild(currentfilepath);
                            file.AppendChild(xextension);
                            file.AppendChild(refnositem);
                            file.AppendChild(xfilesize);
                            XmlNode status = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                            status.InnerText = filestatus;
                            file.AppendChild(status);
                            xisrequestpending = xmldoc.CreateNode(XmlNodeType.Element, "isrequestpending", null);
                            xisrequestpending.InnerText = isrequestpending.ToString();
                            file.AppendChild(xisrequestpending);
                            xmldoc.SelectSingleNode("/filelist");
                            XmlNode xnode = xmldoc.SelectSingleNode("/filelist");
                            xnode.AppendChild(file);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bReturnvalue = true;
                        }


                    }
                }
                else
                {
                    // File-absent case: Save needs the subject folder to exist, because
                    // GetSubjectFolder only computes the path and does not create it.
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode fileinfo = xmldoc.CreateNode(XmlNodeType.Element, "filelist", null);
                    XmlNode file;
                    XmlNode xname;
                    XmlNode createdon;
                    XmlNode modifeidon;
                    XmlNode currentfilepath;
                    XmlNode xextension;
                    XmlNode refnositem;
                    XmlNode xfilesize;
                    XmlNode xisrequestpending;
                    file = xmldoc.CreateNode(XmlNodeType.Element, "fileinfo", null);
                    xname = xmldoc.CreateNode(XmlNodeType.Element, "name", null);
                    xname.InnerText = name;
                    createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                    createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    modifeidon = xmldoc.CreateNode(XmlNodeType.Element, "modifeidon", null);
                    modifeidon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    currentfilepath = xmldoc.CreateNode(XmlNodeType.Element, "currentfilepath", null);
                    currentfilepath.InnerText = gxkpath;
                    xextension = xmldoc.CreateNode(XmlNodeType.Element, "extension", null);
                    xextension.InnerText = extension;
                    refnositem = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                    refnositem.InnerText = refno;
                    xfilesize = xmldoc.CreateNode(XmlNodeType.Element, "filesize", null);
                    xfilesize.InnerText = filesize.ToString();
                    file.AppendChild(xname);
                    file.AppendChild(createdon);
                    file.AppendChild(modifeidon);
                    file.AppendChild(currentfilepath);
                    file.AppendChild(xextension);
                    file.AppendChild(refnositem);
                    file.AppendChild(xfilesize);
                    XmlNode status = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                    status.InnerText = filestatus;
                    file.AppendChild(status);
                    xisrequestpending = xmldoc.CreateNode(XmlNodeType.Element, "isrequestpending", null);
                    xisrequestpending.InnerText = isrequestpending.ToString();
                    file.AppendChild(xisrequestpending);
                    fileinfo.AppendChild(file);
                    xmldoc.AppendChild(fileinfo);
                    xmldoc.Save(strGdpruserPath);
                    KHelper.EncryptFileData(strGdpruserPath);
                    bReturnvalue = true;
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
            }
        
            return bReturnvalue;
        }

        /// <summary>
        /// This function is used to Delete a file
        /// </summary>
        /// <param name="emailid"></param>
        /// <param name="GdprFolderPath"></param>
        /// <param name="refno"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static bool DeleteFileInfoFromXml(string emailid, string GdprFolderPath, string refno, out string strerror)
        {
            // Removes the first fileinfo whose refno equals the given refno, ignoring case, then
            // saves and re-encrypts. A missing file, an empty list and no match all return false
            // with the same message. A failed decrypt is only logged and leaves strerror empty.
            bool bReturnvalue = false;
            strerror = string.Empty;
            try
            {
                string strGdpruserPath = Path.Combine(GetSubjectFolder(GdprFolderPath, emailid), "Data.xml");
                DateTime dtCurrent = System.DateTime.Now;
                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }


                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/filelist/fileinfo");

                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            bool bFound = false;
                            foreach (XmlNode item in xmlnodelist)
                            {
                                // Records without a refno element cannot match and are skipped.
                                XmlNode xmlemail = item.SelectSingleNode("refno");
                                XmlNode xmlChild = xmldoc.SelectSingleNode("/filelist");
                                XmlNode nchild = xmldoc.SelectSingleNode("/filelist");
                                if (xmlemail != null)
                                {
                                    string strEmail = xmlemail.InnerText;
                                    if (strEmail.Equals(refno, StringComparison.OrdinalIgnoreCase))
                                    {
                                        bFound = true;
                                        // break follows RemoveChild so the foreach does not
                                        // continue over the list it has just changed; at most one
                                        // record is removed.
                                        nchild.RemoveChild(item);
                                        xmldoc.ReplaceChild(nchild, xmlChild);
                                        xmldoc.Save(strGdpruserPath);
                                        KHelper.EncryptFileData(strGdpruserPath);
                                        bReturnvalue = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFound)
                            {
                                strerror = "Unable to delete as no such file present";
                            }
                        }
                        else
                        {
                            strerror = "Unable to delete as no such file present";
                        }
                    }
                }
                else
                {
                    strerror = "Unable to delete as no such file present";
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
            }
           
            return bReturnvalue;
        }

        public static bool UpdateFileInfoFromXml(string emailid, string GdprFolderPath, string refno, out string strerror, string filestatus, bool isrequestpending, string name = "", string extension = "", double filesize = 0)
        {
            // Updates the fileinfo whose refno matches. Each optional argument changes a field
            // only when it is given: filestatus, name and extension when non-empty, and filesize
            // when not 0, and each only if that element already exists. isrequestpending is always
            // written, so every matched record refreshes modifeidon and is saved. With filestatus
            // "Closed", an empty name and filesize 0, only status, the flag and modifeidon change.
            bool bReturnvalue = false;
            strerror = string.Empty;
            try
            {
                string strGdpruserPath = Path.Combine(GetSubjectFolder(GdprFolderPath, emailid), "Data.xml");
                DateTime dtCurrent = System.DateTime.Now;
                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            // Empty raw content is not parsed, so no records are found and the "no
                            // such file present" message follows.
                            xmldoc.LoadXml(strdeccontent);
                        }


                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/filelist/fileinfo");

                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            bool bFound = false;
                            foreach (XmlNode item in xmlnodelist)
                            {
                                XmlNode xmlxNode = item;
                                XmlNode xmlemail = item.SelectSingleNode("refno");
                                XmlNode xmlChild = xmldoc.SelectSingleNode("/filelist");
                                XmlNode nchild = xmldoc.SelectSingleNode("/filelist");
                                if (xmlemail != null)
                                {
                                    string strEmail = xmlemail.InnerText;
                                    if (strEmail.Equals(refno, StringComparison.OrdinalIgnoreCase))
                                    {
                                        bool bChanged = false;
                                        bFound = true;
                                        XmlNode xmlstatus = item.SelectSingleNode("status");
                                        XmlNode xmlstatusnoode = item.SelectSingleNode("status");
                                        // A record without a status element is not given one, so
                                        // the new status is dropped for it while the flag step
                                        // below still saves.
                                        if (xmlstatus != null && !string.IsNullOrEmpty(filestatus))
                                        {
                                            xmlstatus.InnerText = filestatus;
                                            item.ReplaceChild(xmlstatus, xmlstatusnoode);
                                            bChanged = true;
                                        }
                                        if (!string.IsNullOrEmpty(name))
                                        {
                                            XmlNode xmlname = item.SelectSingleNode("name");
                                            XmlNode xmlnamenoode = item.SelectSingleNode("name");
                                            if (xmlname != null)
                                            {
                                                xmlname.InnerText = name;
                                                item.ReplaceChild(xmlname, xmlnamenoode);
                                                bChanged = true;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(extension))
                                        {
                                            XmlNode xmlext = item.SelectSingleNode("extension");
                                            XmlNode xmlextnoode = item.SelectSingleNode("extension");
                                            if (xmlext != null)
                                            {
                                                xmlext.InnerText = extension;
                                                item.ReplaceChild(xmlext, xmlextnoode);
                                                bChanged = true;
                                            }
                                        }
                                        // 0 means "leave unchanged", so a real size of 0 cannot be
                                        // written through this method.
                                        if (filesize != 0)
                                        {
                                            XmlNode xmlfilesize = item.SelectSingleNode("filesize");
                                            XmlNode xmlfilesizenoode = item.SelectSingleNode("filesize");
                                            if (xmlfilesize != null)
                                            {
                                                // double.ToString follows the current culture, so a
                                                // fractional size such as 1.5 may be stored with a
                                                // comma, while 2048 is stored as "2048".
                                                xmlfilesize.InnerText = filesize.ToString();
                                                item.ReplaceChild(xmlfilesize, xmlfilesizenoode);
                                                bChanged = true;
                                            }
                                        }
                                        // The flag is written as "True" or "False". An existing
                                        // element is overwritten, and a record without one, such
                                        // as one written before the flag existed, gets it
                                        // appended.
                                        XmlNode xmlispending = item.SelectSingleNode("isrequestpending");
                                        XmlNode xmlisrequestnoode = item.SelectSingleNode("isrequestpending");
                                        if (xmlispending != null)
                                        {
                                            xmlispending.InnerText = isrequestpending.ToString();
                                            item.ReplaceChild(xmlispending, xmlisrequestnoode);
                                            bChanged = true;
                                        }
                                        else
                                        {
                                            XmlNode xisrequestpending = xmldoc.CreateNode(XmlNodeType.Element, "isrequestpending", null);
                                            xisrequestpending.InnerText = isrequestpending.ToString();
                                            item.AppendChild(xisrequestpending);
                                            bChanged = true;
                                        }
                                        if (bChanged)
                                        {
                                            // The modified time is refreshed only for a record
                                            // that already has a modifeidon element; none is added
                                            // when it is missing.
                                            XmlNode xmlmodified = item.SelectSingleNode("modifeidon");
                                            XmlNode xmlmodifiednoode = item.SelectSingleNode("modifeidon");
                                            if (xmlmodified != null)
                                            {
                                                xmlmodified.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                                item.ReplaceChild(xmlmodified, xmlmodifiednoode);
                                            }
                                            nchild.ReplaceChild(item, xmlxNode);
                                            xmldoc.ReplaceChild(nchild, xmlChild);
                                            bReturnvalue = true;
                                            xmldoc.Save(strGdpruserPath);
                                            KHelper.EncryptFileData(strGdpruserPath);
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!bFound)
                            {
                                strerror = "Unable to update as no such file present";
                            }
                        }
                        else
                        {
                            strerror = "Unable to update as no such file present";
                        }
                    }
                }
                else
                {
                    strerror = "Unable to update as no such file present";
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
            }
           
            return bReturnvalue;
        }
        /// <summary>
        /// Opens its own connection from the "quatefentransactiondb" connection string and reports
        /// whether any gdpr_user_company_info row exists for the login, ignoring case. The content
        /// of the row is not read. Exceptions are logged and rethrown, and the connection is always
        /// closed.
        /// </summary>
        public static bool fnIsAnyCompanyPresentForGDPR(string strLoginID)
        {
            MySqlCommand mycmd = null;
            MySqlDataReader myreader = null;
            string strQuery = "";
            MySqlConnection connection = null;
            string strGUIDValue = string.Empty;
            bool isCompanyPresent = false;
            try
            {
                #region open connection

                if (connection == null)
                {
                    string strConnectionstring = ConfigReader.ConfigReader.fnReadConnectionString("quatefentransactiondb");
                    connection = new MySqlConnection(strConnectionstring);
                    connection.Open();
                }
                strQuery = "SELECT metadata FROM gdpr_user_company_info  WHERE Lower(email)=Lower(@email)";
                #endregion

                #region check for the company record
                // The query runs only on an open connection. If Open throws, control goes to the
                // catch, which logs and rethrows.
                if (connection != null && connection.State == System.Data.ConnectionState.Open)
                {
                    mycmd = new MySqlCommand(strQuery, connection);
                    mycmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = strLoginID;
                    myreader = mycmd.ExecuteReader();

                    string strPasswordString = string.Empty;

                    // One row is enough, so a row with empty or undecryptable metadata still
                    // counts as present.
                    if (myreader.Read())
                    {
                        isCompanyPresent = true;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return isCompanyPresent;
        }

        public static bool SaveCompanyinfotoXml(string emailid, string name, string companyurl, string companylogo, out string strerror, MySqlConnection connection)
        {
            // Adds one company to the list stored for emailid in gdpr_user_company_info. If a row
            // exists, it is decrypted, checked for a companyname equal to name ignoring case,
            // extended through CreateCompanyNode and written back with an UPDATE. If no row
            // exists, a new companylist holding this one company is inserted. Returns true when
            // the UPDATE or INSERT affects at least one row. The connection passed in is closed in
            // finally.
            bool bReturnValue = false;
            MySqlCommand mycmd = null;
            MySqlDataReader myreader = null;
            string strQuery = "";
            strerror = string.Empty;

            try
            {
                strQuery = "SELECT metadata FROM gdpr_user_company_info WHERE Lower(email)=Lower(@email)";
                mycmd = new MySqlCommand(strQuery, connection);
                mycmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = emailid;
                myreader = mycmd.ExecuteReader();
                DateTime dtCurrent = System.DateTime.Now;
                if (myreader.Read())
                {
                    object o1 = myreader["metadata"];
                    string xmlContent = "";
                    if (o1 != null)
                    {
                        // metadata holds the UTF-8 bytes of the encrypted text, as the UPDATE and
                        // INSERT below write it; the bytes are decoded to a string before
                        // decryption.
                        byte[] bytdata = (byte[])o1;
                        if (bytdata != null && bytdata.Length > 0)
                        {
                            xmlContent = System.Text.Encoding.UTF8.GetString(bytdata);
                        }
                    }
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(xmlContent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        // A failed decrypt is only logged. The method returns false with an empty
                        // strerror, and the reader is closed in finally.
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        // The reader is closed before any further command on this connection,
                        // since a MySqlConnection allows one open reader at a time.
                        if (myreader != null)
                        {
                            myreader.Close();
                            myreader = null;
                        }

                        XmlDocument xmldoc = new XmlDocument();
                        // Empty metadata is not parsed, which sends control to the empty-content
                        // branch that creates the companylist root.
                        if (!string.IsNullOrEmpty(xmlContent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }

                        bool isAdded = false;
                        string strbasexml = "";

                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/companylist/company");
                        // The three cases mirror the file-based add methods: companies present
                        // (duplicate check, then append), empty metadata (new companylist root),
                        // or content with no company elements (append under the existing
                        // companylist root).
                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            //Condition added to check for the company name
                            foreach (XmlNode item in xmlnodelist)
                            {
                                XmlNode xmlcompanyname = item.SelectSingleNode("companyname");
                                if (xmlcompanyname != null)
                                {
                                    string strcompanyname = xmlcompanyname.InnerText;
                                    // Each stored company name is compared with the new name,
                                    // ignoring case. A match returns false with "company already
                                    // Exists" and writes nothing.
                                    if (strcompanyname.Equals(name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        strerror = "company already Exists";
                                        return bReturnValue;
                                    }
                                }
                            }
                            XmlNode company = CreateCompanyNode(xmldoc, name, companyurl, companylogo);
                            xmldoc.SelectSingleNode("/companylist");
                            XmlNode xnode = xmldoc.SelectSingleNode("/companylist");
                            xnode.AppendChild(company);
                            xmldoc.ReplaceChild(xnode, xnode);
                            // strbasexml is the full serialized list, and the whole list is
                            // encrypted and stored, not only the new company.
                            strbasexml = xmldoc.InnerXml;
                            isAdded = true;
                        }
                        else if (string.IsNullOrEmpty(xmlContent))
                        {
                            XmlNode companylist = xmldoc.CreateNode(XmlNodeType.Element, "companylist", null);
                            XmlNode company = CreateCompanyNode(xmldoc, name, companyurl, companylogo);
                            companylist.AppendChild(company);
                            xmldoc.AppendChild(companylist);
                            strbasexml = xmldoc.InnerXml;
                            isAdded = true;
                        }
                        else
                        {
                            // Content without company elements: the company is appended under the
                            // existing companylist root, which must be present or the append
                            // throws into strerror.
                            XmlNode company = CreateCompanyNode(xmldoc, name, companyurl, companylogo);
                            xmldoc.SelectSingleNode("/companylist");
                            XmlNode xnode = xmldoc.SelectSingleNode("/companylist");
                            xnode.AppendChild(company);
                            xmldoc.ReplaceChild(xnode, xnode);
                            strbasexml = xmldoc.InnerXml;
                            isAdded = true;

                        }
                        if (isAdded)
                        {
                            if (myreader != null)
                            {
                                myreader.Close();
                                myreader = null;
                            }
                            string encryptedtext = SymmIOS.Encrypt(strbasexml, Constants.IOSEXCHANGE);
                            //update the rec
                            strQuery = "UPDATE gdpr_user_company_info SET metadata=@metadata,modified=@modified" +
                                " WHERE Lower(email)=Lower(@email)";
                            mycmd = new MySqlCommand(strQuery, connection);
                            byte[] encmetadata = System.Text.Encoding.UTF8.GetBytes(encryptedtext);
                            mycmd = new MySqlCommand();
                            mycmd.Connection = connection;
                            mycmd.CommandText = strQuery;
                            MySqlParameter vemail = new MySqlParameter("@email", MySqlDbType.VarChar);
                            MySqlParameter vmodified = new MySqlParameter("@modified", MySqlDbType.DateTime);
                            MySqlParameter vmetadata = new MySqlParameter("@metadata", MySqlDbType.Blob, encmetadata.Length);
                            vemail.Value = emailid;
                            vmodified.Value = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            vmetadata.Value = encmetadata;
                            mycmd.Parameters.Add(vemail);
                            mycmd.Parameters.Add(vmodified);
                            mycmd.Parameters.Add(vmetadata);
                            int rows = mycmd.ExecuteNonQuery();
                            if (rows >= 1)
                            {
                                bReturnValue = true;
                            }
                            else
                            {
                                bReturnValue = false;
                            }
                        }
                    }
                }
                else
                {
                    // No row for this email: the reader is closed first, then a new list with only
                    // this company is built. No duplicate check is needed because nothing is
                    // stored yet.
                    if (myreader != null)
                    {
                        myreader.Close();
                        myreader = null;
                    }

                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode comapnylist = xmldoc.CreateNode(XmlNodeType.Element, "companylist", null);
                    XmlNode company = CreateCompanyNode(xmldoc, name, companyurl, companylogo);
                    comapnylist.AppendChild(company);
                    xmldoc.AppendChild(comapnylist);

                    string strbasexml = xmldoc.InnerXml;
                    string encryptedtext = SymmIOS.Encrypt(strbasexml, Constants.IOSEXCHANGE);
                    byte[] encmetadata = System.Text.Encoding.UTF8.GetBytes(encryptedtext);
                    mycmd = new MySqlCommand();
                    mycmd.Connection = connection;
                    // This INSERT names its parameters with a "?" prefix while the other commands
                    // use "@". MySql.Data accepts both, but each parameter name must use the same
                    // prefix as the SQL text.
                    strQuery = "INSERT INTO gdpr_user_company_info (email,metadata,modified)" +
                        " VALUES (?email, ?metadata, ?modified)";
                    mycmd.CommandText = strQuery;

                    MySqlParameter vemail = new MySqlParameter("?email", MySqlDbType.VarChar);
                    MySqlParameter vmodified = new MySqlParameter("?modified", MySqlDbType.DateTime);
                    MySqlParameter vmetadata = new MySqlParameter("?metadata", MySqlDbType.Blob, encmetadata.Length);

                    vemail.Value = emailid;
                    vmodified.Value = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    vmetadata.Value = encmetadata;

                    mycmd.Parameters.Add(vemail);
                    mycmd.Parameters.Add(vmodified);
                    mycmd.Parameters.Add(vmetadata);
                    int iReturnvalue = mycmd.ExecuteNonQuery();

                    if (iReturnvalue > 0)
                    {
                        bReturnValue = true;
                    }
                    else
                    {
                        bReturnValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception sets strerror to its message and is logged; bReturnValue stays
                // false.
                strerror = ex.Message;
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            finally
            {
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return bReturnValue;
        }

        public static XmlNode CreateCompanyNode(XmlDocument xmlDoc, string name,
           string companyurl, string companylogo)
        {
            // Builds a company element with companyname, companyurl and companylogo children in
            // that order. The element belongs to xmlDoc but is not attached; the caller appends it
            // under /companylist. The local named companylist holds this single company element.
            // DeleteUserFromCompanyXml later finds companies by companyurl, and
            // SaveCompanyinfotoXml checks duplicates by companyname. On an exception the error is
            // logged and the partly built node, or null if the first CreateNode failed, is
            // returned.
            XmlNode companylist = null;
            try
            {
                companylist = xmlDoc.CreateNode(XmlNodeType.Element, "company", null);
                XmlNode comapnyname = xmlDoc.CreateNode(XmlNodeType.Element, "companyname", null);
                comapnyname.InnerText = name;
                XmlNode xurl = xmlDoc.CreateNode(XmlNodeType.Element, "companyurl", null);
                xurl.InnerText = companyurl;
                XmlNode xlogo = xmlDoc.CreateNode(XmlNodeType.Element, "companylogo", null);
                xlogo.InnerText = companylogo;
                companylist.AppendChild(comapnyname);
                companylist.AppendChild(xurl);
                companylist.AppendChild(xlogo);
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return companylist;
        }

        /// <summary>
        /// This function is used to get all the companies of a user
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="emailid"></param>
        /// <param name="strerror"></param>
        /// <returns></returns>
        public static String GetGDPRCompanies(MySqlConnection connection, String emailid, out string strerror)
        {
            // Returns the decrypted company list XML stored for emailid, matched ignoring case. A
            // missing row sets a "does not exists" strerror, and a failed decrypt sets "Unable to
            // decrypt the data". Exceptions are only logged, leaving both the result and strerror
            // empty.
            string strxml = string.Empty;
            strerror = string.Empty;
            MySqlCommand mycmd = null;
            MySqlDataReader myreader = null;
            string strQuery = "";
            try
            {
                strQuery = "SELECT metadata FROM gdpr_user_company_info WHERE Lower(email)=Lower(@email)";
                mycmd = new MySqlCommand(strQuery, connection);
                mycmd.Parameters.Add("@email", MySqlDbType.VarChar).Value = emailid;
                myreader = mycmd.ExecuteReader();
                if (myreader.Read())
                {
                    object o1 = myreader["metadata"];
                    string xmlContent = "";
                    if (o1 != null)
                    {
                        // The same UTF-8 decoding that SaveCompanyinfotoXml reverses when it
                        // stores the list.
                        byte[] bytdata = (byte[])o1;
                        if (bytdata != null && bytdata.Length > 0)
                        {
                            xmlContent = System.Text.Encoding.UTF8.GetString(bytdata);
                        }
                    }
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(xmlContent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        strerror = "Unable to decrypt the data";
                    }
                    else
                    {
                        strxml = strdeccontent;
                    }
                }
                else
                {
                    strerror = "Can not list the documents , record for : " + emailid + " does not exists";
                }

            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return strxml;
        }

        public static String GetAllGDPRNotes(string GdprFolderPath, string sEmail, out string strerror)
        {
            // Reads Notes/Notes.xml under the subject folder and returns the decrypted text, whose
            // /notes/note entries come from SaveGDPRNoteToFile. As in GetAllGDPRFiles, an sEmail
            // outside the root is logged and gives an empty result with an empty strerror.
            string strxml = string.Empty;
            strerror = string.Empty;
            try
            {
                String sFileName = Path.Combine(GetSubjectFolder(GdprFolderPath, sEmail), "Notes","Notes.xml");
                if (File.Exists(sFileName))
                {
                    string strencxml = File.ReadAllText(sFileName);
                    string strdecxml = string.Empty;
                    if (!SymmIOS.Decrypt(strencxml, Constants.IOSEXCHANGE, ref strdecxml))
                    {
                        strerror = "Unable to decrypt the file: " + sFileName;
                    }
                    else
                    {
                        strxml = strdecxml;
                    }
                }
                else
                {
                    strerror = "Can not list the documents , file: " + sFileName + " does not exists";
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return strxml;
        }
        public static bool SaveGDPRNoteToFile(string GdprFolderPath, string sEmail, string NoteSubject,
            string Noteref, string noteWriter, bool isinternal, out string strerror)
        {
            // Appends one note to Notes/Notes.xml in the subject folder and creates the file when
            // it is absent. The children are subject, createdon, refno, notewriter and isinternal
            // ("True" or "False"). There is no duplicate check, so the same Noteref can be added
            // twice. strerror is never filled here: a failed decrypt and any exception are only
            // logged, and the result is false.
            bool bResult = false;
            strerror = string.Empty;
            try
            {
                // Save does not create folders, so the first note for a subject needs both the
                // subject folder and its Notes folder to exist; otherwise the exception is logged
                // and false is returned.
                string strGdpruserPath = Path.Combine(GetSubjectFolder(GdprFolderPath, sEmail), "Notes", "Notes.xml");

                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }


                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/notes/note");

                        // Three cases again: notes present (append), empty file (new notes root),
                        // or content without note elements (append under the existing notes root,
                        // which must be present or the append throws).
                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            //need to append this node to existing XML data file
                            XmlNode note;
                            XmlNode xsubject;
                            XmlNode createdon;
                            XmlNode xfileref;
                            XmlNode xwriter;
                            XmlNode internalnode;
                            note = xmldoc.CreateNode(XmlNodeType.Element, "note", null);
                            xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                            xsubject.InnerText = NoteSubject;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            xfileref.InnerText = Noteref;
                            xwriter = xmldoc.CreateNode(XmlNodeType.Element, "notewriter", null);
                            xwriter.InnerText = noteWriter;
                            internalnode = xmldoc.CreateNode(XmlNodeType.Element, "isinternal", null);
                            internalnode.InnerText = isinternal.ToString();
                            note.AppendChild(xsubject);
                            note.AppendChild(createdon);
                            note.AppendChild(xfileref);
                            note.AppendChild(xwriter);
                            note.AppendChild(internalnode);
                            xmldoc.SelectSingleNode("/notes");
                            XmlNode xnode = xmldoc.SelectSingleNode("/notes");
                            xnode.AppendChild(note);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bResult = true;
                        }
                        else if (string.IsNullOrEmpty(strenccontent))
                        {
                            // Empty-file case: a new notes root holds only this note.
                            XmlNode notes = xmldoc.CreateNode(XmlNodeType.Element, "notes", null);
                            XmlNode note;
                            XmlNode xsubject;
                            XmlNode createdon;
                            XmlNode xfileref;
                            XmlNode xwriter;
                            XmlNode internalnode;
                            note = xmldoc.CreateNode(XmlNodeType.Element, "note", null);
                            xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                            xsubject.InnerText = NoteSubject;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            xfileref.InnerText = Noteref;
                            xwriter = xmldoc.CreateNode(XmlNodeType.Element, "notewriter", null);
                            xwriter.InnerText = noteWriter;
                            internalnode = xmldoc.CreateNode(XmlNodeType.Element, "isinternal", null);
                            internalnode.InnerText = isinternal.ToString();
                            note.AppendChild(xsubject);
                            note.AppendChild(createdon);
                            note.AppendChild(xfileref);
                            note.AppendChild(xwriter);
                            note.AppendChild(internalnode);
                            notes.AppendChild(note);
                            xmldoc.AppendChild(notes);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bResult = true;
                        }
                        else
                        {
                            XmlNode note;
                            XmlNode xsubject;
                            XmlNode createdon;
                            XmlNode xfileref;
                            XmlNode xwriter;
                            XmlNode internalnode;
                            note = xmldoc.CreateNode(XmlNodeType.Element, "note", null);
                            xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                            xsubject.InnerText = NoteSubject;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            xfileref.InnerText = Noteref;
                            xwriter = xmldoc.CreateNode(XmlNodeType.Element, "notewriter", null);
                            xwriter.InnerText = noteWriter;
                            internalnode = xmldoc.CreateNode(XmlNodeType.Element, "isinternal", null);
                            internalnode.InnerText = isinternal.ToString();
                            note.AppendChild(xsubject);
                            note.AppendChild(createdon);
                            note.AppendChild(xfileref);
                            note.AppendChild(xwriter);
                            note.AppendChild(internalnode);
                            xmldoc.SelectSingleNode("/notes");
                            XmlNode xnode = xmldoc.SelectSingleNode("/notes");
                            xnode.AppendChild(note);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bResult = true;
                        }


                    }
                }
                else
                {
                    // File-absent case: the document is built from nothing with the same layout as
                    // the empty-file case.
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode notes = xmldoc.CreateNode(XmlNodeType.Element, "notes", null);
                    XmlNode note;
                    XmlNode xsubject;
                    XmlNode createdon;
                    XmlNode xfileref;
                    XmlNode xwriter;
                    XmlNode internalnode;
                    note = xmldoc.CreateNode(XmlNodeType.Element, "note", null);
                    xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                    xsubject.InnerText = NoteSubject;
                    createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                    createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                    xfileref.InnerText = Noteref;
                    xwriter = xmldoc.CreateNode(XmlNodeType.Element, "notewriter", null);
                    xwriter.InnerText = noteWriter;
                    internalnode = xmldoc.CreateNode(XmlNodeType.Element, "isinternal", null);
                    internalnode.InnerText = isinternal.ToString();
                    note.AppendChild(xsubject);
                    note.AppendChild(createdon);
                    note.AppendChild(xfileref);
                    note.AppendChild(xwriter);
                    note.AppendChild(internalnode);
                    notes.AppendChild(note);
                    xmldoc.AppendChild(notes);
                    xmldoc.Save(strGdpruserPath);
                    KHelper.EncryptFileData(strGdpruserPath);
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }

            return bResult;
        }


        public static String GetAllGDPRRequests(string GdprFolderPath, string sEmail, out string strerror)
        {
            // Reads Requests/Requests.xml under the subject folder. Its /requests/request entries
            // come from SaveGDPRRequestToFile, and UpdateGDPRRequestXMLFile changes their status.
            // Exceptions, including an sEmail outside the root, are only logged.
            string strxml = string.Empty;
            strerror = string.Empty;
            try
            {
                string sFileName = Path.Combine(GetSubjectFolder(GdprFolderPath, sEmail), "Requests", "Requests.xml");
                if (File.Exists(sFileName))
                {
                    string strencxml = File.ReadAllText(sFileName);
                    string strdecxml = string.Empty;
                    if (!SymmIOS.Decrypt(strencxml, Constants.IOSEXCHANGE, ref strdecxml))
                    {
                        strerror = "Unable to decrypt the file: " + sFileName;
                    }
                    else
                    {
                        strxml = strdecxml;
                    }
                }
                else
                {
                    strerror = "Can not list the documents , file: " + sFileName + " does not exists";
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return strxml;
        }
        public static bool SaveGDPRRequestToFile(string GdprFolderPath, string sEmail, string requestSubject,
            string requestref, string requester, string requesttype, out string strerror,
            String requestStatus = "Pending")
        {
            // Appends one request with children in the fixed order subject, createdon, refno,
            // requester, requesttype, status; requestStatus defaults to "Pending". The order
            // matters because UpdateGDPRRequestXMLFile rewrites status by position, ChildNodes[5],
            // which is the sixth child appended here. No duplicate refno check is made, and
            // strerror is never filled: failures are logged and return false.
            bool bResult = false;
            strerror = string.Empty;
            try
            {

                // As with notes, the subject folder and its Requests folder must already exist for
                // Save to succeed.
                string strGdpruserPath = Path.Combine(GetSubjectFolder(GdprFolderPath, sEmail), "Requests", "Requests.xml");

                if (File.Exists(strGdpruserPath))
                {
                    string strenccontent = File.ReadAllText(strGdpruserPath);
                    string strdeccontent = string.Empty;
                    if (!SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent))
                    {
                        KHelper.fnCaptureExceptionToLogs("GDPRFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the GDPR file");
                    }
                    else
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        if (!string.IsNullOrEmpty(strenccontent))
                        {
                            xmldoc.LoadXml(strdeccontent);
                        }
                        XmlNodeList xmlnodelist = xmldoc.SelectNodes("/requests/request");

                        // Three cases as in the other add methods: requests present (append),
                        // empty file (new requests root), or content without request elements
                        // (append under the existing requests root).
                        if (xmlnodelist != null && xmlnodelist.Count > 0)
                        {
                            //need to append this node to existing XML data file
                            XmlNode request;
                            XmlNode xsubject;
                            XmlNode createdon;
                            XmlNode xfileref;
                            XmlNode xwriter;
                            XmlNode xrequesttype;
                            XmlNode xstatus;
                            request = xmldoc.CreateNode(XmlNodeType.Element, "request", null);
                            xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                            xsubject.InnerText = requestSubject;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            xfileref.InnerText = requestref;
                            xwriter = xmldoc.CreateNode(XmlNodeType.Element, "requester", null);
                            xwriter.InnerText = requester;
                            xrequesttype = xmldoc.CreateNode(XmlNodeType.Element, "requesttype", null);
                            xrequesttype.InnerText = requesttype;
                            xstatus = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                            xstatus.InnerText = requestStatus;
                            request.AppendChild(xsubject);
                            request.AppendChild(createdon);
                            request.AppendChild(xfileref);
                            request.AppendChild(xwriter);
                            request.AppendChild(xrequesttype);
                            request.AppendChild(xstatus);
                            xmldoc.SelectSingleNode("/requests");
                            XmlNode xnode = xmldoc.SelectSingleNode("/requests");
                            xnode.AppendChild(request);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bResult = true;
                        }
                        else
                        if (string.IsNullOrEmpty(strenccontent))
                        {
                            // Empty-file case: a new requests root holds only this request.
                            XmlNode Requests = xmldoc.CreateNode(XmlNodeType.Element, "requests", null);
                            XmlNode request;
                            XmlNode xsubject;
                            XmlNode createdon;
                            XmlNode xfileref;
                            XmlNode xwriter;
                            XmlNode xrequesttype;
                            XmlNode xstatus;
                            request = xmldoc.CreateNode(XmlNodeType.Element, "request", null);
                            xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                            xsubject.InnerText = requestSubject;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            xfileref.InnerText = requestref;
                            xwriter = xmldoc.CreateNode(XmlNodeType.Element, "requester", null);
                            xwriter.InnerText = requester;
                            xrequesttype = xmldoc.CreateNode(XmlNodeType.Element, "requesttype", null);
                            xrequesttype.InnerText = requesttype;
                            xstatus = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                            xstatus.InnerText = requestStatus;
                            request.AppendChild(xsubject);
                            request.AppendChild(createdon);
                            request.AppendChild(xfileref);
                            request.AppendChild(xwriter);
                            request.AppendChild(xrequesttype);
                            request.AppendChild(xstatus);
                            Requests.AppendChild(request);
                            xmldoc.AppendChild(Requests);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bResult = true;
                        }
                        else
                        {
                            XmlNode request;
                            XmlNode xsubject;
                            XmlNode createdon;
                            XmlNode xfileref;
                            XmlNode xwriter;
                            XmlNode xrequesttype;
                            XmlNode xstatus;
                            request = xmldoc.CreateNode(XmlNodeType.Element, "request", null);
                            xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                            xsubject.InnerText = requestSubject;
                            createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                            createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                            xfileref.InnerText = requestref;
                            xwriter = xmldoc.CreateNode(XmlNodeType.Element, "requester", null);
                            xwriter.InnerText = requester;
                            xrequesttype = xmldoc.CreateNode(XmlNodeType.Element, "requesttype", null);
                            xrequesttype.InnerText = requesttype;
                            xstatus = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                            xstatus.InnerText = requestStatus;
                            request.AppendChild(xsubject);
                            request.AppendChild(createdon);
                            request.AppendChild(xfileref);
                            request.AppendChild(xwriter);
                            request.AppendChild(xrequesttype);
                            request.AppendChild(xstatus);
                            xmldoc.SelectSingleNode("/requests");
                            XmlNode xnode = xmldoc.SelectSingleNode("/requests");
                            xnode.AppendChild(request);
                            xmldoc.ReplaceChild(xnode, xnode);
                            xmldoc.Save(strGdpruserPath);
                            KHelper.EncryptFileData(strGdpruserPath);
                            bResult = true;
                        }


                    }
                }
                else
                {
                    // File-absent case: built from nothing with the same child order, so position
                    // 5 is still status.
                    XmlDocument xmldoc = new XmlDocument();
                    XmlNode Requests = xmldoc.CreateNode(XmlNodeType.Element, "requests", null);
                    XmlNode request;
                    XmlNode xsubject;
                    XmlNode createdon;
                    XmlNode xfileref;
                    XmlNode xwriter;
                    XmlNode xrequesttype;
                    XmlNode xstatus;
                    request = xmldoc.CreateNode(XmlNodeType.Element, "request", null);
                    xsubject = xmldoc.CreateNode(XmlNodeType.Element, "subject", null);
                    xsubject.InnerText = requestSubject;
                    createdon = xmldoc.CreateNode(XmlNodeType.Element, "createdon", null);
                    createdon.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    xfileref = xmldoc.CreateNode(XmlNodeType.Element, "refno", null);
                    xfileref.InnerText = requestref;
                    xwriter = xmldoc.CreateNode(XmlNodeType.Element, "requester", null);
                    xwriter.InnerText = requester;
                    xrequesttype = xmldoc.CreateNode(XmlNodeType.Element, "requesttype", null);
                    xrequesttype.InnerText = requesttype;
                    xstatus = xmldoc.CreateNode(XmlNodeType.Element, "status", null);
                    xstatus.InnerText = requestStatus;
                    request.AppendChild(xsubject);
                    request.AppendChild(createdon);
                    request.AppendChild(xfileref);
                    request.AppendChild(xwriter);
                    request.AppendChild(xrequesttype);
                    request.AppendChild(xstatus);
                    Requests.AppendChild(request);
                    xmldoc.AppendChild(Requests);
                    xmldoc.Save(strGdpruserPath);
                    KHelper.EncryptFileData(strGdpruserPath);
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return bResult;
        }

        public static bool GetGDPRGroupsForMember(string memberEmail, MySqlConnection connection, out string strError, out string strResult)
        {
            // Lists the names of the groups that memberEmail belongs to as
            // <grouplist><name>…</name></grouplist>. The parameter is lowercased in SQL before it
            // is compared with gdpr_user_email. No rows still returns true with an empty
            // grouplist, and an exception returns false with its message. The passed connection is
            // closed in finally on every path.
            bool bReturnvalue = false;
            strError = string.Empty;
            MySqlDataReader myreader = null;
            MySqlCommand mycmd = null;
            string strQuery = string.Empty;
            strResult = string.Empty;
            try
            {
                strQuery = "SELECT a.gdpr_group_name FROM gdpr_groups a INNER JOIN gdpr_group_user b ON a.gdpr_group_id = b.gdpr_group_id WHERE b.gdpr_user_email=Lower(@memberemail)";
                mycmd = new MySqlCommand(strQuery, connection);
                mycmd.Parameters.Add("@memberemail", MySqlDbType.VarChar).Value = memberEmail;
                myreader = mycmd.ExecuteReader();
                strResult = "<grouplist>";

                if (!myreader.HasRows)
                {
                    bReturnvalue = true;
                    strResult += "</grouplist>";
                    return bReturnvalue;
                }
                while (myreader.Read())
                {
                    // Trim removes leading and trailing white space, so " Sales " is written as
                    // <name>Sales</name>.
                    string strName = myreader[0].ToString().Trim();
                    strResult += "<name>" + strName + "</name>";
                }
                strResult += "</grouplist>";
                bReturnvalue = true;
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            finally
            {
                if (myreader != null)
                {
                    myreader.Close();
                    myreader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }
            return bReturnvalue;
        }

        public static bool UpdateGDPRRequestXMLFile(string sGDPRRequestsXML, string sRefNo, string sStatus, out string strerror)
        {
            // Sets the status of the first request whose refno matches, ignoring case, in a
            // requests file given by full path instead of by folder and email. A missing file or
            // an unmatched refno returns false with an empty strerror. Exceptions fill strerror
            // and are logged.
            bool bResult = false;
            strerror = string.Empty;
            try
            {
                if (File.Exists(sGDPRRequestsXML))
                {
                    string strenccontent = File.ReadAllText(sGDPRRequestsXML);
                    string strdeccontent = string.Empty;
                    SymmIOS.Decrypt(strenccontent, Constants.IOSEXCHANGE, ref strdeccontent);
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(strdeccontent);
                    XmlNodeList xnodelist = xmldoc.SelectNodes("/requests/request");
                    if (xnodelist.Count > 0)
                    {
                        for (int i = 0; i < xnodelist.Count; i++)
                        {
                            XmlNode xnode = xnodelist.Item(i);
                            if (xnode["refno"] != null)
                            {
                                string strrefno = xnode["refno"].InnerText;
                                if (strrefno.Equals(sRefNo, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode xmlChild = xmldoc.SelectSingleNode("/requests");
                                    XmlNode nchild = xmldoc.SelectSingleNode("/requests");
                                    XmlNode rqst = xnode;
                                    XmlNode nrqst = xnode;
                                    if (rqst != null)
                                    {
                                        // Status is found by position: index 5 is the sixth child,
                                        // which SaveGDPRRequestToFile writes as status after
                                        // subject, createdon, refno, requester and requesttype.
                                        // XmlDocument drops insignificant white space by default,
                                        // so indentation does not shift the index. A request with
                                        // fewer than six children makes this line throw into the
                                        // catch.
                                        rqst.ChildNodes[5].InnerText = sStatus;
                                        nchild.ReplaceChild(rqst, nrqst);
                                        xmldoc.ReplaceChild(nchild, xmlChild);
                                        xmldoc.Save(sGDPRRequestsXML);
                                        KHelper.EncryptFileData(sGDPRRequestsXML);
                                        bResult = true;
                                    }
                                    // The break sits outside the inner if, so the loop stops at
                                    // the first matching refno whether or not the update ran.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                KHelper.fnCaptureExceptionToLogs("KhelperFunctions", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return bResult;
        }

        private static string GetSubjectFolder(string GdprFolderPath, string sEmail)
        {
            // Maps an email to its subject folder under GdprFolderPath and rejects any value that
            // would resolve outside it. Both paths are made absolute, relative paths against the
            // current directory, and an empty GdprFolderPath stands for the current directory.
            // With base "D:\gdpr", "a.b" gives "D:\gdpr\a.b" and is accepted, while "..\other"
            // resolves to "D:\other" and throws ArgumentException.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(GdprFolderPath) ? "." : GdprFolderPath);
            string subjectFull = Path.GetFullPath(Path.Combine(baseFull, sEmail));
            // The separator is added after subjectFull is computed, so the prefix test compares
            // against "D:\gdpr\" and "D:\gdpr2\x" cannot pass as starting with "D:\gdpr". It also
            // makes an empty or "." sEmail fail, since either resolves to "D:\gdpr" with no
            // trailing separator.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            // The prefix test ignores case, so "D:\GDPR\x" is accepted for base "D:\gdpr". A
            // rooted sEmail such as "E:\x" replaces the base in Path.Combine and fails here unless
            // it lies under the base.
            if (!subjectFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid email id: " + sEmail);
            }
            // The returned path joins the caller's GdprFolderPath as given, not the absolute
            // baseFull, so a relative root gives a relative result; the containment check above
            // was made on the absolute forms.
            return Path.Combine(GdprFolderPath, sEmail);
        }
    }
}
