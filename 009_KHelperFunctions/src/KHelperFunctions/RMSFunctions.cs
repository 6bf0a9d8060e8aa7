/*
 * Keeps access requests, each tying a requester and a gxkid to a semicolon-separated email list, a
 * reason, a status and timestamps. They live either in one encrypted XML file per path or as
 * encrypted rows of the rms table in MySQL. Each operation has a file form and a _Cloud form: add
 * or reuse a request, read status by id or by requester, list requests, and change status. Files
 * are decrypted with SymmIOS.Decrypt under Constants.IOSEXCHANGE, edited as an XmlDocument, saved
 * as plain XML and then passed to KHelper.EncryptFileData. Rows hold the encrypted children of one
 * request, which readers wrap in a request element, and the _Cloud methods close their connection
 * in finally, so a caller opens it again before each call.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using KSecure;
using System.Globalization;

namespace KHelperFunctions

{
    /// <summary>
    /// Static helpers with no instance state. Every method reports success through its bool result
    /// and a message through strerror. The file methods catch all exceptions into strerror.
    /// fnAddRMSRequest_Cloud, fnCheckRMSStatus_Cloud and fnAllRequestforSender_Cloud set strerror
    /// and then rethrow, while fnChangeRMSStatus_cloud returns false without rethrowing.
    /// </summary>
    public class RMSFunctions
    {const string RMSFILEPATH="rms";
 /// <summary>
 /// Returns true when it reuses a matching request or writes a new one, with requestid set to the
 /// reused or new id; any exception gives false with the message in strerror. A stored request is
 /// reused when its gxkid and requester match ignoring case, its status is not Denied, and its
 /// email list holds the same addresses. With no file, or an empty file, a fresh document holding
 /// one request is written; otherwise a new request is appended under /rms.
 /// </summary>
 public static bool fnAddRMSRequest(string sender,string RMSFilePath, string strRequester, string gxkid, string reasonforrequest, string emails, string strsubject,string senton,out string requestid,out string strerror)
        {
            bool returnvalue = false;
            requestid = string.Empty;
            strerror = string.Empty;
            try
            {
                // The new GUID is handed out through requestid before any work, and the catch does
                // not reset it, so after a failure requestid can still be non-empty; callers must
                // test the result, not requestid.
                string reqid = Guid.NewGuid().ToString();
                requestid = reqid;
                // sentondate defaults to now but is only written when senton is non-empty. Text
                // that does not fit the exact pattern, for example dashes instead of slashes or no
                // seconds, makes ParseExact throw FormatException, which the catch turns into
                // false before anything is written. A valid value is written back in the same
                // pattern.
                DateTime sentondate = DateTime.Now;
                if (!string.IsNullOrEmpty(senton))
                {
                    sentondate = DateTime.ParseExact(senton, "yyyy/MM/dd HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture);
                }
                // For an existing file the order is: decrypt, look for a reusable request,
                // otherwise append; the missing-file case is handled in the else at the end.
                if (System.IO.File.Exists(RMSFilePath))
                {
                    string txt = System.IO.File.ReadAllText(RMSFilePath);
                    string decryptxt = string.Empty;
                    // When decryption fails only a log entry is written: returnvalue stays false,
                    // strerror stays empty and the file is left as it was, so the caller sees
                    // false with no message.
                    if (!SymmIOS.Decrypt(txt, Constants.IOSEXCHANGE, ref decryptxt))
                    {
                        KHelper.fnCaptureExceptionToLogs("RMSFunctions", "Application", System.Reflection.MethodInfo.GetCurrentMethod().ToString(), null, "Unable to decrypt the Authorised Data Distribution file");
                    }
                    else
                    {
                        XmlDocument doc = new XmlDocument();
                        // LoadXml runs only when the raw file text is non-empty. For an empty file
                        // the document has no root, SelectNodes yields zero nodes, and control
                        // reaches the branch that rebuilds the file.
                        if (!string.IsNullOrEmpty(txt))
                        {
                            doc.LoadXml(decryptxt);
                        }
                        XmlNodeList nl = doc.SelectNodes("/rms/request");
                        if (nl.Count > 0)
                        {
                            bool foundrequest = false;
                            // Split always yields at least one element, so an empty emails string
                            // becomes a list with one empty entry; a null emails throws here and
                            // ends in the catch.
                            List<string> strgkexchanges = emails.Split(';').ToList();
                            foreach (XmlNode node in nl)
                            {
                                // n and node are the same request element; n is the old-child
                                // argument for the ReplaceChild on the root below.
                                XmlNode n = node;
                                XmlNode gxkidnode = node.SelectSingleNode("gxkid");
                                XmlNode nstatus = node.SelectSingleNode("status");
                                string strgxkid = string.Empty;
                                if (gxkidnode != null)
                                {
                                    strgxkid = gxkidnode.InnerText;
                                }
                                XmlNode nemails = node.SelectSingleNode("emails");
                                string oldgxks = string.Empty;
                                if (nemails != null)
                                {
                                    oldgxks = nemails.InnerText;
                                }
                                // status is read without a null check, so a stored request lacking
                                // a status element throws and the whole call returns false through
                                // the catch.
                                string requestst = nstatus.InnerText;
                                XmlNode nrequester = node.SelectSingleNode("requester");
                                string existingrequester = string.Empty;
                                if (nrequester != null)
                                {
                                    existingrequester = nrequester.InnerText;
                                }
                                // All three tests must hold: same gxkid and same requester, both
                                // ignoring case, and a status other than Denied. A Denied request
                                // is never reused, so asking again after a denial always adds a
                                // fresh request.
                                if (strgxkid.Equals(gxkid, StringComparison.OrdinalIgnoreCase) && !requestst.Equals("Denied", StringComparison.OrdinalIgnoreCase) && existingrequester.Equals(strRequester, StringComparison.OrdinalIgnoreCase))
                                {
                                    // matchcount counts new addresses found in the stored list,
                                    // and only while both lists have the same length. Example:
                                    // stored "p;q" with new "Q;p" gives 2 of 2 and matches. New
                                    // "p" against stored "p;q" gives 0 because the lengths differ,
                                    // so it is treated as a new request. Order and case of the
                                    // addresses do not matter.
                                    int matchcount = 0;
                                    if (!string.IsNullOrEmpty(oldgxks))
                                    {
                                        List<string> oldstrgkexchanges = oldgxks.Split(';').ToList();

                                        foreach (string email in strgkexchanges)
                                        {
                                            if (oldstrgkexchanges.Contains(email, StringComparer.OrdinalIgnoreCase) && oldstrgkexchanges.Count == strgkexchanges.Count)
                                            {
                                                matchcount++;
                                            }

                                        }
                                    }


                                    // An empty stored list leaves matchcount at 0 while the new
                                    // list has at least one entry, so such a request never
                                    // matches.
                                    if ((matchcount == strgkexchanges.Count))
                                    {
                                        returnvalue = true;
                                        // The reused id comes from the stored requestid element;
                                        // that element is read without a null check, so a request
                                        // without it ends in the catch.
                                        requestid = node.SelectSingleNode("requestid").InnerText;
                                        // Each pair of variables comes from the same query and so
                                        // holds the same node. ReplaceChild removes the node and
                                        // inserts it again at its own position. The edit made
                                        // through InnerText is what the saved file shows.
                                        XmlNode parentnode = doc.SelectSingleNode("/rms");
                                        XmlNode parentnode1 = doc.SelectSingleNode("/rms");
                                        XmlNode modifiednode = node.SelectSingleNode("modified");
                                        XmlNode modifiednode1 = node.SelectSingleNode("modified");
                                        XmlNode reasonfornode = node.SelectSingleNode("reasonforrequest");
                                        XmlNode reasonfornode1 = node.SelectSingleNode("reasonforrequest");
                                        if (modifiednode != null)
                                        {
                                            // modified is stamped in local time in the file's date
                                            // pattern. A request without a modified element skips
                                            // this stamp but can still have its reason updated
                                            // below.
                                            modifiednode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                            node.ReplaceChild(modifiednode, modifiednode1);
                                            parentnode1.ReplaceChild(node, n);
                                            doc.ReplaceChild(parentnode1, parentnode);
                                        }
                                        // An empty reasonforrequest keeps the stored reason; a
                                        // non-empty one overwrites it, so reusing a request can
                                        // change why it was asked for.
                                        if (!string.IsNullOrEmpty(reasonforrequest))
                                        {
                                            reasonfornode.InnerText = reasonforrequest;
                                            node.ReplaceChild(reasonfornode, reasonfornode1);
                                            parentnode1.ReplaceChild(node, n);
                                            doc.ReplaceChild(parentnode1, parentnode);
                                        }
                                        foundrequest = true;
                                        // The plain XML is saved first and EncryptFileData is then
                                        // given the same path. Later reads start with
                                        // SymmIOS.Decrypt, so this pairing has to stay in this
                                        // order.
                                        doc.Save(RMSFilePath);
                                        KHelper.EncryptFileData(RMSFilePath);
                                        // The first qualifying request ends the scan, so when
                                        // several would match, the earliest in document order is
                                        // the one reused and returned.
                                        break;
                                    }
                                }
                            }
                            // No stored request qualified. A new request element is built with
                            // status Requested, an empty reasonfordeny, and created and modified
                            // both set to now, then appended under the existing /rms root.
                            if (!foundrequest)
                            {
                                XmlNode parentnode = doc.CreateNode(XmlNodeType.Element, "request", null);
                                XmlNode reqrnode = doc.CreateNode(XmlNodeType.Element, "requester", null);
                                reqrnode.InnerText = strRequester;
                                // gxkidnode holds the requestid element and reqidnode the gxkid
                                // element. The element names, not the variable names, shape the
                                // saved record, and the AppendChild order below fixes the child
                                // order.
                                XmlNode gxkidnode = doc.CreateNode(XmlNodeType.Element, "requestid", null);
                                gxkidnode.InnerText = reqid;
                                XmlNode reqidnode = doc.CreateNode(XmlNodeType.Element, "gxkid", null);
                                reqidnode.InnerText = gxkid;
                                XmlNode emailnode = doc.CreateNode(XmlNodeType.Element, "emails", null);
                                emailnode.InnerText = emails;
                                XmlNode resonfornode = doc.CreateNode(XmlNodeType.Element, "reasonforrequest", null);
                                resonfornode.InnerText = reasonforrequest;
                                XmlNode statusnode = doc.CreateNode(XmlNodeType.Element, "status", null);
                                statusnode.InnerText = "Requested";
                                XmlNode deynode = doc.CreateNode(XmlNodeType.Element, "reasonfordeny", null);
                                deynode.InnerText = "";
                                XmlNode creationdatenode = doc.CreateNode(XmlNodeType.Element, "created", null);
                                creationdatenode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                XmlNode moddatenode = doc.CreateNode(XmlNodeType.Element, "modified", null);
                                moddatenode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");


                                XmlNode sendernode = doc.CreateNode(XmlNodeType.Element, "sender", null);
                                sendernode.InnerText = sender;
                                XmlNode receivingemailnode = doc.CreateNode(XmlNodeType.Element, "subject", null);

                                receivingemailnode.InnerText = strsubject;
                                parentnode.AppendChild(reqrnode);
                                parentnode.AppendChild(gxkidnode);
                                parentnode.AppendChild(reqidnode);
                                parentnode.AppendChild(emailnode);
                                parentnode.AppendChild(resonfornode);
                                parentnode.AppendChild(statusnode);
                                parentnode.AppendChild(deynode);
                                parentnode.AppendChild(creationdatenode);
                                parentnode.AppendChild(moddatenode);
                                parentnode.AppendChild(sendernode);
                                parentnode.AppendChild(receivingemailnode);
                                // senton is optional. When it is absent no senton element is
                                // written, so anything reading a request must allow for that
                                // element to be missing.
                                if (!string.IsNullOrEmpty(senton))
                                {
                                    XmlNode receivedonnode = doc.CreateNode(XmlNodeType.Element, "senton", null);

                                    receivedonnode.InnerText = sentondate.ToString("yyyy/MM/dd HH:mm:ss");
                                    parentnode.AppendChild(receivedonnode);
                                }
                                // Both lookups return the single root element. Appending to it
                                // already places the new request, and replacing the root with
                                // itself leaves it where it is.
                                XmlNode parentnode1 = doc.SelectSingleNode("/rms");
                                XmlNode parentnode2 = doc.SelectSingleNode("/rms");
                                parentnode2.AppendChild(parentnode);
                                doc.ReplaceChild(parentnode2, parentnode1);
                                doc.Save(RMSFilePath);
                                KHelper.EncryptFileData(RMSFilePath);
                                returnvalue = true;
                            }
                        }
                        else if (string.IsNullOrEmpty(txt))
                        {
                            // The parameters are added in the same order the XmlDocument branches
                            // append their children, so a rebuilt file and an appended one have
                            // the same child layout. The fnGetXml output is placed between request
                            // tags, so it is taken as the child elements only.
                            KParameterXmlGenerator myXmlGen = new KParameterXmlGenerator();
                            myXmlGen.fnAddParameter("requester", strRequester);
                            myXmlGen.fnAddParameter("requestid", reqid);
                            myXmlGen.fnAddParameter("gxkid", gxkid);
                            myXmlGen.fnAddParameter("emails", emails);
                            myXmlGen.fnAddParameter("reasonforrequest", reasonforrequest);
                            myXmlGen.fnAddParameter("status", "Requested");
                            myXmlGen.fnAddParameter("reasonfordeny", "");
                            myXmlGen.fnAddParameter("created", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                            myXmlGen.fnAddParameter("modified", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                            myXmlGen.fnAddParameter("sender", sender);
                            myXmlGen.fnAddParameter("subject", strsubject);
                            if (!string.IsNullOrEmpty(senton))
                            {
                                myXmlGen.fnAddParameter("senton", sentondate.ToString("yyyy/MM/dd HH:mm:ss"));
                            }
                            string xmlstr = "<rms><request>" + myXmlGen.fnGetXml("", false) + "</request></rms>";
                            // WriteAllText replaces the whole file content before EncryptFileData
                            // runs on the path.
                            File.WriteAllText(RMSFilePath, xmlstr);
                            KHelper.EncryptFileData(RMSFilePath);
                            returnvalue = true;
                        }
                        else
                        {
                            // Reached when the text was non-empty but held no /rms/request nodes,
                            // such as a bare rms root, and the request is appended under /rms. If
                            // the decrypted document has another root, SelectSingleNode gives
                            // null, the append throws, and the catch returns false.
                            XmlNode parentnode = doc.CreateNode(XmlNodeType.Element, "request", null);
                            XmlNode reqrnode = doc.CreateNode(XmlNodeType.Element, "requester", null);
                            reqrnode.InnerText = strRequester;
                            XmlNode gxkidnode = doc.CreateNode(XmlNodeType.Element, "requestid", null);
                            gxkidnode.InnerText = reqid;
                            XmlNode reqidnode = doc.CreateNode(XmlNodeType.Element, "gxkid", null);
                            reqidnode.InnerText = gxkid;
                            XmlNode emailnode = doc.CreateNode(XmlNodeType.Element, "emails", null);
                            emailnode.InnerText = emails;
                            XmlNode resonfornode = doc.CreateNode(XmlNodeType.Element, "reasonforrequest", null);
                            resonfornode.InnerText = reasonforrequest;
                            XmlNode statusnode = doc.CreateNode(XmlNodeType.Element, "status", null);
                            statusnode.InnerText = "Requested";
                            XmlNode deynode = doc.CreateNode(XmlNodeType.Element, "reasonfordeny", null);
                            deynode.InnerText = "";
                            XmlNode creationdatenode = doc.CreateNode(XmlNodeType.Element, "created", null);
                            creationdatenode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            XmlNode moddatenode = doc.CreateNode(XmlNodeType.Element, "modified", null);
                            moddatenode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");


                            XmlNode sendernode = doc.CreateNode(XmlNodeType.Element, "sender", null);
                            sendernode.InnerText = sender;
                            XmlNode receivingemailnode = doc.CreateNode(XmlNodeType.Element, "subject", null);

                            receivingemailnode.InnerText = strsubject;
                            parentnode.AppendChild(reqrnode);
                            parentnode.AppendChild(gxkidnode);
                            parentnode.AppendChild(reqidnode);
                            parentnode.AppendChild(emailnode);
                            parentnode.AppendChild(resonfornode);
                            parentnode.AppendChild(statusnode);
                            parentnode.AppendChild(deynode);
                            parentnode.AppendChild(creationdatenode);
                            parentnode.AppendChild(moddatenode);
                            parentnode.AppendChild(sendernode);
                            parentnode.AppendChild(receivingemailnode);
                            if (!string.IsNullOrEmpty(senton))
                            {
                                XmlNode receivedonnode = doc.CreateNode(XmlNodeType.Element, "senton", null);

                                receivedonnode.InnerText = sentondate.ToString("yyyy/MM/dd HH:mm:ss");
                                parentnode.AppendChild(receivedonnode);
                            }
                            XmlNode parentnode1 = doc.SelectSingleNode("/rms");
                            XmlNode parentnode2 = doc.SelectSingleNode("/rms");
                            parentnode2.AppendChild(parentnode);
                            doc.ReplaceChild(parentnode2, parentnode1);
                            doc.Save(RMSFilePath);
                            KHelper.EncryptFileData(RMSFilePath);
                            returnvalue = true;
                        }
                    }

                }
                else
                {
                    // No file yet: the first request becomes the whole file, built and encrypted
                    // the same way as the empty-file branch above.
                    KParameterXmlGenerator myXmlGen = new KParameterXmlGenerator();
                    myXmlGen.fnAddParameter("requester", strRequester);
                    myXmlGen.fnAddParameter("requestid", reqid);
                    myXmlGen.fnAddParameter("gxkid", gxkid);
                    myXmlGen.fnAddParameter("emails", emails);
                    myXmlGen.fnAddParameter("reasonforrequest", reasonforrequest);
                    myXmlGen.fnAddParameter("status", "Requested");
                    myXmlGen.fnAddParameter("reasonfordeny", "");
                    myXmlGen.fnAddParameter("created", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    myXmlGen.fnAddParameter("modified", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    myXmlGen.fnAddParameter("sender", sender);
                    myXmlGen.fnAddParameter("subject", strsubject);
                    if (!string.IsNullOrEmpty(senton))
                    {
                        myXmlGen.fnAddParameter("senton", sentondate.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    string xmlstr = "<rms><request>" + myXmlGen.fnGetXml("", false) + "</request></rms>";
                    File.WriteAllText(RMSFilePath, xmlstr);
                    KHelper.EncryptFileData(RMSFilePath);
                    returnvalue = true;
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept. Any write done before the exception stays on disk, and
                // requestid keeps its last value.
                strerror = ex.Message;
            }
            return returnvalue;
        }
        /// <summary>
        /// Database form of fnAddRMSRequest. It scans rows with the same gxkid for a reusable
        /// request, updates that request's reason when one is given, and otherwise inserts a new
        /// row. The parameter order differs from the file form: requestid comes before strsubject
        /// and senton. Exceptions are rethrown after strerror is set, and the connection is closed
        /// in every case.
        /// </summary>
        public static bool fnAddRMSRequest_Cloud(MySqlConnection connection, string sender, string strRequester, string gxkid, string reasonforrequest, string emails, out string requestid, string strsubject, string senton, out string strerror)
        {
            bool returnvalue = false;
            MySqlDataReader rdr = null;
            MySqlCommand cmd = null;
            strerror = string.Empty;
            string sqlstr = string.Empty;
            string XmlData = string.Empty;
            requestid = string.Empty;
            strerror = string.Empty;
            try
            {
                // Lower on both sides makes the gxkid match case-insensitive. Every row with that
                // gxkid is read, whatever its requester, and the requester is checked in the XML.
                sqlstr = "SELECT requestid,xmldata FROM " + RMSFILEPATH + " WHERE Lower(gxkid)=Lower(@gxkid)";
                cmd = new MySqlCommand(sqlstr, connection);
                cmd.Parameters.Add("@gxkid", MySqlDbType.VarChar).Value = gxkid;
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string encXmlData = rdr["xmldata"].ToString();
                    string decXmlData = string.Empty;
                    // The result flag of Decrypt is not checked here; whatever text it leaves in
                    // decXmlData is used as is.
                    SymmIOS.Decrypt(encXmlData, Constants.IOSEXCHANGE, ref decXmlData);
                    // An empty requester skips all matching, so such a call always goes on to
                    // insert a new row.
                    if (!string.IsNullOrEmpty(strRequester))
                    {

                        // Rows hold only the children of a request. The wrapper gives LoadXml a
                        // single root, so the node list has just that one element.
                        decXmlData = "<request>" + decXmlData + "</request>";
                        XmlDocument doc = new XmlDocument();
                        if (!string.IsNullOrEmpty(decXmlData))
                        {
                            doc.LoadXml(decXmlData);
                        }
                        XmlNodeList nl = doc.SelectNodes("/request");
                        foreach (XmlNode node in nl)
                        {
                            if (nl.Count > 0)
                            {
                                List<string> strgkexchanges = emails.Split(';').ToList();
                                XmlNode requesternode = node.SelectSingleNode("requester");
                                XmlNode gxkidnode = node.SelectSingleNode("gxkid");
                                XmlNode emailnode = node.SelectSingleNode("emails");
                                XmlNode nstatus = node.SelectSingleNode("status");
                                XmlNode nrequester = node.SelectSingleNode("requester");
                                string existingrequester = string.Empty;
                                if (nrequester != null)
                                {
                                    existingrequester = nrequester.InnerText;
                                }
                                if (requesternode != null && gxkidnode != null && emailnode != null)
                                {
                                    string strrequester = requesternode.InnerText;
                                    string strgxkid = gxkidnode.InnerText;
                                    string stremails = emailnode.InnerText;
                                    string requestst = nstatus.InnerText;
                                    // Same reuse rule as the file form: requester and gxkid equal
                                    // ignoring case, and a status other than Denied.
                                    // existingrequester repeats the requester test on the same
                                    // element, and status is read without a null check, so a row
                                    // lacking it throws and is rethrown.
                                    if (strrequester.Equals(strRequester, StringComparison.OrdinalIgnoreCase) && gxkid.Equals(strgxkid, StringComparison.OrdinalIgnoreCase) && !requestst.Equals("Denied", StringComparison.OrdinalIgnoreCase) && existingrequester.Equals(strRequester, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Same email rule as the file form: the lists must have
                                        // equal size and each new address must appear in the
                                        // stored one, ignoring case and order.
                                        int matchcount = 0;
                                        if (!string.IsNullOrEmpty(stremails))
                                        {
                                            List<string> oldstrgkexchanges = stremails.Split(';').ToList();

                                            foreach (string email in strgkexchanges)
                                            {
                                                if (oldstrgkexchanges.Contains(email, StringComparer.OrdinalIgnoreCase) && oldstrgkexchanges.Count == strgkexchanges.Count)
                                                {
                                                    matchcount++;
                                                }

                                            }
                                        }
                                        if ((matchcount == strgkexchanges.Count))
                                        {
                                            returnvalue = true;
                                            // requestid is taken from the row's column, not from
                                            // the XML. break leaves only the node loop and the
                                            // reader loop goes on, so a later matching row
                                            // replaces requestid.
                                            requestid = rdr["requestid"].ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The reader is closed before the next command because a MySQL connection serves
                // only one open reader at a time.
                if (rdr != null)
                {
                    rdr.Close();
                    rdr = null;
                }
                // A match was found. The row is read again by gxkid and requestid so that the
                // update below edits that row's stored XML.
                if (!string.IsNullOrEmpty(requestid))
                {
                    sqlstr = "SELECT xmldata FROM " + RMSFILEPATH + " WHERE Lower(gxkid)=Lower(@gxkid) AND Lower(requestid)=Lower(@requestid)";
                    cmd = new MySqlCommand(sqlstr, connection);
                    cmd.Parameters.Add("@gxkid", MySqlDbType.VarChar).Value = gxkid;
                    cmd.Parameters.Add("@requestid", MySqlDbType.VarChar).Value = requestid;
                    rdr = cmd.ExecuteReader();
                    string strdecryptXml = string.Empty;
                    while (rdr.Read())
                    {
                        string encXmlData = rdr["xmldata"].ToString();
                        SymmIOS.Decrypt(encXmlData, Constants.IOSEXCHANGE, ref strdecryptXml);
                        // Each row read is wrapped so that LoadXml below has one root element.
                        strdecryptXml = "<request>" + strdecryptXml + "</request>";

                    }
                    if (rdr != null)
                    {
                        rdr.Close();
                        rdr = null;
                    }
                    XmlDocument doc = new XmlDocument();
                    if (!string.IsNullOrEmpty(strdecryptXml))
                    {
                        doc.LoadXml(strdecryptXml);
                    }
                    // If no row came back, strdecryptXml is empty, the document has no root and
                    // the loop does nothing. returnvalue stays true from the match, so no insert
                    // follows.
                    XmlNodeList nl = doc.SelectNodes("/request");
                    foreach (XmlNode node in nl)
                    {
                        if (nl.Count > 0)
                        {
                            XmlNode modifiednode = node.SelectSingleNode("modified");
                            XmlNode modifiednode1 = node.SelectSingleNode("modified");
                            XmlNode reasonfornode = node.SelectSingleNode("reasonforrequest");
                            XmlNode reasonfornode1 = node.SelectSingleNode("reasonforrequest");
                            // With no new reason the matched request is reused untouched:
                            // returnvalue is still true, so no row is inserted and modified is not
                            // stamped.
                            if (string.IsNullOrEmpty(reasonforrequest))
                            {
                                break;
                            }
                            // The reason element is assumed present; a row without it throws here
                            // and the exception is rethrown.
                            reasonfornode.InnerText = reasonforrequest;
                            node.ReplaceChild(reasonfornode, reasonfornode1);
                            if (modifiednode != null)
                            {
                                modifiednode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                node.ReplaceChild(modifiednode, modifiednode1);

                            }
                            // InnerXml drops the request wrapper, so the stored text keeps the
                            // child-only layout that every reader wraps again.
                            string strxml = node.InnerXml;
                            string encryptedStr = SymmIOS.Encrypt(strxml, Constants.IOSEXCHANGE);
                            // Only the column side goes through Lower here, so the values are
                            // lowercased in C#. The result is the same case-insensitive match as
                            // in the SELECTs.
                            sqlstr = "UPDATE " + RMSFILEPATH + " SET xmldata=@xmldata, " +
                                   "modification_date=@modification_date WHERE " +
                                   "Lower(gxkid)=@gxkid AND Lower(requestid)=@requestid";
                            cmd = new MySqlCommand(sqlstr, connection);
                            cmd.Parameters.AddWithValue("@xmldata", encryptedStr);
                            cmd.Parameters.AddWithValue("@modification_date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                            cmd.Parameters.AddWithValue("@gxkid", gxkid.ToLower());
                            cmd.Parameters.AddWithValue("@requestid", requestid.ToLower());
                            int ret = cmd.ExecuteNonQuery();
                            // An update that touches no row leaves returnvalue false. That sends
                            // control to the insert below, so the caller then gets a new requestid
                            // instead of the matched one.
                            if (ret >= 1)
                            {
                                returnvalue = true;
                                break;
                            }
                            returnvalue = false;
                            break;
                        }

                    }
                }
                // No reusable request, or its update changed nothing: a new GUID becomes requestid
                // and a row is inserted. senton is parsed only on this path, so a malformed senton
                // throws only when inserting. The child order differs from the file form: sender
                // comes before reasonfordeny and subject, and created and modified come last.
                if (!returnvalue)
                {
                    Guid id = Guid.NewGuid();
                    string reqid = id.ToString();
                    requestid = reqid;
                    KParameterXmlGenerator myXmlGen = new KParameterXmlGenerator();
                    myXmlGen.fnAddParameter("requester", strRequester);
                    myXmlGen.fnAddParameter("requestid", reqid);
                    myXmlGen.fnAddParameter("gxkid", gxkid);
                    myXmlGen.fnAddParameter("emails", emails);
                    myXmlGen.fnAddParameter("reasonforrequest", reasonforrequest);
                    myXmlGen.fnAddParameter("status", "Requested");
                    myXmlGen.fnAddParameter("sender", sender);

                    myXmlGen.fnAddParameter("reasonfordeny", "");
                    myXmlGen.fnAddParameter("subject", strsubject);
                    DateTime sentondate;
                    if (!string.IsNullOrEmpty(senton))
                    {
                        sentondate = DateTime.ParseExact(senton, "yyyy/MM/dd HH:mm:ss",
                        System.Globalization.CultureInfo.InvariantCulture);
                        myXmlGen.fnAddParameter("senton", sentondate.ToString("yyyy/MM/dd HH:mm:ss"));

                    }
                    myXmlGen.fnAddParameter("created", (DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"));
                    myXmlGen.fnAddParameter("modified", (DateTime.Now).ToString("yyyy/MM/dd HH:mm:ss"));
                    string parentXmlStr = myXmlGen.fnGetXml("", false);

                    // The whole child list is encrypted. gxkid, requestid and sender are also
                    // passed as their own column values, which the SELECTs in this class filter on
                    // without decrypting.
                    parentXmlStr = SymmIOS.Encrypt(parentXmlStr, Constants.IOSEXCHANGE);


                    sqlstr = "INSERT INTO " + RMSFILEPATH + " (creation_date,modification_date,gxkid,requestid,sender,xmldata) VALUES " +
                    "(@creation_date,@modification_date,@gxkid,@requestid,@sender,@xmldata)";
                    cmd = new MySqlCommand(sqlstr, connection);
                    cmd.Parameters.AddWithValue("@creation_date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@modification_date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                    // A null gxkid or sender is stored as an empty string rather than a database
                    // null.
                    cmd.Parameters.AddWithValue("@gxkid", gxkid ?? string.Empty);
                    cmd.Parameters.AddWithValue("@requestid", requestid);
                    cmd.Parameters.AddWithValue("@sender", sender ?? string.Empty);
                    cmd.Parameters.AddWithValue("@xmldata", parentXmlStr ?? string.Empty);
                    // The affected-row count is not checked; getting past ExecuteNonQuery counts
                    // as success.
                    cmd.ExecuteNonQuery();
                    returnvalue = true;

                }
            }
            catch (Exception ex)
            {
                returnvalue = false;
                strerror = ex.Message;
                // The exception is rethrown after strerror is set, so callers of this method must
                // handle exceptions themselves.
                throw;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr = null;
                }
                if (connection != null)
                {
                    // The connection is closed here on both success and failure, so a caller that
                    // runs two of these methods in a row must open it again in between.
                    connection.Close();
                }
            }

            return returnvalue;
        }
        /// <summary>
        /// Looks up requests for a gxkid in one of two modes. With a requestid it returns the first
        /// matching row, wrapped in a request element. Otherwise it returns every row for the
        /// requster, concatenated. If both requestid and requster are empty, cmd stays null,
        /// ExecuteReader throws, and the exception is rethrown after strerror is set.
        /// </summary>
        public static bool fnCheckRMSStatus_Cloud(MySqlConnection connection, string gxkid, string requestid, string requster, out string strerror, out string requestxml)
        {

            bool returnvalue = false;
            MySqlDataReader rdr = null;
            MySqlCommand cmd = null;
            strerror = string.Empty;
            requestxml = string.Empty;
            string sqlstr = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(requestid))
                {
                    sqlstr = "SELECT xmldata FROM " + RMSFILEPATH + " WHERE Lower(gxkid)=Lower(@gxkid) AND Lower(requestid)=Lower(@requestid)";
                    cmd = new MySqlCommand(sqlstr, connection);
                    cmd.Parameters.Add("@gxkid", MySqlDbType.VarChar).Value = gxkid;
                    cmd.Parameters.Add("@requestid", MySqlDbType.VarChar).Value = requestid;
                }
                else if (!string.IsNullOrEmpty(requster))
                {
                    sqlstr = "SELECT xmldata FROM " + RMSFILEPATH + " WHERE Lower(gxkid)=Lower(@gxkid)";
                    cmd = new MySqlCommand(sqlstr, connection);
                    cmd.Parameters.Add("@gxkid", MySqlDbType.VarChar).Value = gxkid;
                }
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string encXmlData = rdr["xmldata"].ToString();
                    string decXmlData = string.Empty;
                    SymmIOS.Decrypt(encXmlData, Constants.IOSEXCHANGE, ref decXmlData);
                    // With a requestid the SQL has already done all the filtering, so the first
                    // row ends the read; this path parses no XML and does not check the requester.
                    if (!string.IsNullOrEmpty(requestid))
                    {
                        returnvalue = true;
                        requestxml = "<request>" + decXmlData + "</request>";
                        break;
                    }
                    // Requester mode: every row with the gxkid is decrypted and parsed, and kept
                    // only if its requester matches ignoring case.
                    if (!string.IsNullOrEmpty(requster))
                    {
                        decXmlData = "<request>" + decXmlData + "</request>";
                        XmlDocument doc = new XmlDocument();
                        if (!string.IsNullOrEmpty(decXmlData))
                        {
                            doc.LoadXml(decXmlData);
                        }
                        XmlNodeList nl = doc.SelectNodes("/request");
                        foreach (XmlNode node in nl)
                        {
                            if (nl.Count > 0)
                            {
                                XmlNode requesternode = node.SelectSingleNode("requester");
                                XmlNode gxkidnode = node.SelectSingleNode("gxkid");
                                if (requesternode != null && gxkidnode != null)
                                {
                                    string strrequester = requesternode.InnerText;
                                    string strgxkid = gxkidnode.InnerText;
                                    if (strrequester.Equals(requster, StringComparison.OrdinalIgnoreCase) && gxkid.Equals(strgxkid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // decXmlData is already wrapped, so the result is a run of
                                        // sibling request elements with no common root. Two
                                        // matches give two request elements side by side, and a
                                        // caller must wrap them before loading them as one
                                        // document.
                                        requestxml += decXmlData;
                                        returnvalue = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Not finding a given id is a failure with a message. Finding nothing for a
                // requester is a success with empty requestxml.
                if (!returnvalue)
                {
                    if (!string.IsNullOrEmpty(requestid))
                    {
                        strerror = "There is no request present with the id:" + requestid;
                    }
                    else
                    {
                        requestxml = string.Empty;
                        returnvalue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                requestxml = string.Empty;
                returnvalue = false;
                strerror = ex.Message;
                throw;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr = null;
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return returnvalue;
        }
 /// <summary>
 /// File form of the status lookup, with the same two modes, the same output shape and the same
 /// not-found rules. A missing file counts as success with empty requestxml. A file that fails to
 /// decrypt is logged and returns false with a message.
 /// </summary>
 public static bool fnCheckRMSStatus(string RMSFilePath, string gxkid, string requestid, string requester, out string strerror, out string requestxml)
        {
            bool returnvalue = false;
            requestxml = string.Empty;
            strerror = string.Empty;
            try
            {
                if (System.IO.File.Exists(RMSFilePath))
                {
                    string txt = System.IO.File.ReadAllText(RMSFilePath);
                    string decryptxt = string.Empty;
                    if (!SymmIOS.Decrypt(txt, Constants.IOSEXCHANGE, ref decryptxt))
                    {
                        KHelper.fnCaptureExceptionToLogs("RMSFunctions", "Application", System.Reflection.MethodInfo.GetCurrentMethod().ToString(), null, "Unable to decrypt the Authorised Data Distribution file");
                        strerror = "Unable to get the status of file";
                    }
                    else
                    {
                        XmlDocument doc = new XmlDocument();
                        if (!string.IsNullOrEmpty(txt))
                        {
                            doc.LoadXml(decryptxt);
                        }
                        XmlNodeList nl = doc.SelectNodes("/rms/request");
                        if (nl.Count > 0)
                        {

                            for (int i = 0; i < nl.Count; i++)
                            {
                                XmlNode node = nl.Item(i);
                                // Requests without requestid or gxkid are skipped. requester is
                                // read without a check, so a request lacking it throws and the
                                // catch returns false.
                                if (node.SelectSingleNode("requestid") != null && node.SelectSingleNode("gxkid") != null)
                                {
                                    string reqid = node.SelectSingleNode("requestid").InnerText;
                                    string gxkids = node.SelectSingleNode("gxkid").InnerText;
                                    string reqster = node.SelectSingleNode("requester").InnerText;
                                    // requestid takes precedence when both are given; the
                                    // requester mode is used only when requestid is empty.
                                    if (!string.IsNullOrEmpty(requestid))
                                    {
                                        if (string.Compare(reqid, requestid, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(gxkid, gxkids, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            // node.InnerXml is wrapped again, giving one request
                                            // element per match, the same shape the database form
                                            // returns. The first match ends the scan.
                                            requestxml = "<request>" + node.InnerXml + "</request>";
                                            returnvalue = true;
                                            break;
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(requester))
                                    {
                                        if (requester.Equals(reqster, StringComparison.OrdinalIgnoreCase) && gxkid.Equals(gxkids, StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Every match for the requester is appended, in file
                                            // order.
                                            requestxml += "<request>" + node.InnerXml + "</request>";
                                            returnvalue = true;
                                        }
                                    }
                                }
                            }
                        }
                        // The same not-found rule as the database form: a missing id is an error,
                        // and an empty requester result is a success.
                        if (!returnvalue)
                        {
                            if (!string.IsNullOrEmpty(requestid))
                            {
                                strerror = "There is no request present with the id:" + requestid;
                            }
                            else
                            {
                                requestxml = string.Empty;
                                returnvalue = true;
                            }
                        }
                    }
                }
                else
                {
                    requestxml = string.Empty;
                    returnvalue = true;
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                requestxml = string.Empty;
                returnvalue = false;
            }

            return returnvalue;
        }
   
        /// <summary>
        /// Returns every row whose sender column matches email ignoring case, each decrypted and
        /// wrapped, concatenated in reader order. No rows gives false with an empty strerror, so
        /// false alone does not mean an error. An empty email leaves cmd null, and the resulting
        /// exception is rethrown.
        /// </summary>
        public static bool fnAllRequestforSender_Cloud(MySqlConnection connection, string email, out string strerror, out string requestxml)
        {
            bool returnvalue = false;
            MySqlDataReader rdr = null;
            MySqlCommand cmd = null;
            strerror = string.Empty;
            requestxml = string.Empty;
            string sqlstr = string.Empty;
            try
            {

                if (!string.IsNullOrEmpty(email))
                {
                    sqlstr = "SELECT xmldata FROM " + RMSFILEPATH + " WHERE Lower(sender)=Lower(@sender)";
                    cmd = new MySqlCommand(sqlstr, connection);
                    cmd.Parameters.Add("@sender", MySqlDbType.VarChar).Value = email;
                }
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string encXmlData = rdr["xmldata"].ToString();
                    string decXmlData = string.Empty;
                    // The Decrypt result flag is not checked, so every row read adds a request
                    // element to requestxml.
                    SymmIOS.Decrypt(encXmlData, Constants.IOSEXCHANGE, ref decXmlData);


                    returnvalue = true;
                    requestxml += "<request>" + decXmlData + "</request>";


                }

            }
            catch (Exception ex)
            {
                requestxml = string.Empty;
                returnvalue = false;
                strerror = ex.Message;
                throw;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr = null;
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return returnvalue;
        }
        /// <summary>
        /// Reads every file in the folder whose name ends in .rms and concatenates all their
        /// requests, one request element each. Unlike the database form it takes no sender and does
        /// not filter. A file that fails to decrypt is logged and sets strerror while the loop goes
        /// on, so the result can be true with a non-empty strerror. A missing folder gives false
        /// with a message; a folder with no requests gives false with an empty strerror.
        /// </summary>
        public static bool fnAllRequestforSender(string RMSFolderPath, out string strerror, out string requestxml)
        {
            bool returnvalue = false;
            requestxml = string.Empty;
            strerror = string.Empty;
            try
            {
                if (System.IO.Directory.Exists(RMSFolderPath))
                {
                    var allrmsfiles = System.IO.Directory.GetFiles(RMSFolderPath);
                    foreach (var rms in allrmsfiles)
                    {
                        // The extension test ignores case, so .RMS files are read too; any other
                        // files in the folder are passed over.
                        if (rms.EndsWith(".rms", StringComparison.OrdinalIgnoreCase))
                        {
                            string rmspath = System.IO.Path.Combine(RMSFolderPath, rms);
                            string txt = System.IO.File.ReadAllText(rmspath);
                            string decryptxt = string.Empty;
                            if (!SymmIOS.Decrypt(txt, Constants.IOSEXCHANGE, ref decryptxt))
                            {
                                KHelper.fnCaptureExceptionToLogs("RMSFunctions", "Application", System.Reflection.MethodInfo.GetCurrentMethod().ToString(), null, "Unable to decrypt the Authorised Data Distribution file");
                                strerror = "Unable to get the status of file";
                            }
                            else
                            {
                                XmlDocument doc = new XmlDocument();
                                // An empty file leaves the document without a root, so it adds no
                                // requests and raises no error.
                                if (!string.IsNullOrEmpty(txt))
                                {
                                    doc.LoadXml(decryptxt);
                                }
                                XmlNodeList nl = doc.SelectNodes("/rms/request");
                                if (nl.Count > 0)
                                {
                                    foreach (XmlNode node in nl)
                                    {
                                        requestxml += "<request>" + node.InnerXml + "</request>";
                                        returnvalue = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    strerror = "No request for the logged in user";
                    returnvalue = false;
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                requestxml = string.Empty;
                returnvalue = false;
            }

            return returnvalue;
        }
 /// <summary>
 /// Sets the status of the request whose requestid and gxkid both match ignoring case, stamps
 /// modified, replaces reasonfordeny when one is given, then saves and encrypts the file. Any
 /// status string is written as given. Each failure returns false with its own message: missing
 /// file, undecryptable file, no requests, no matching request, or a match without a status
 /// element.
 /// </summary>
 public static bool fnChangeRMSStatus(string RMSFilePath, string gxkid, string status, string requestid, string reasonfordeny, out string strerror)
        {
            bool returnvalue = false;
            strerror = string.Empty;
            try
            {
                if (System.IO.File.Exists(RMSFilePath))
                {
                    string txt = System.IO.File.ReadAllText(RMSFilePath);
                    string decryptxt = string.Empty;
                    if (!SymmIOS.Decrypt(txt, Constants.IOSEXCHANGE, ref decryptxt))
                    {
                        KHelper.fnCaptureExceptionToLogs("RMSFunctions", "Application", System.Reflection.MethodInfo.GetCurrentMethod().ToString(), null, "Unable to decrypt the Authorised Data Distribution file");
                        strerror = "Unable to change the status of file";
                    }
                    else
                    {
                        XmlDocument doc = new XmlDocument();
                        if (!string.IsNullOrEmpty(txt))
                        {
                            doc.LoadXml(decryptxt);
                        }
                        XmlNodeList nl = doc.SelectNodes("/rms/request");
                        if (nl.Count > 0)
                        {
                            bool reqfound = false;

                            for (int i = 0; i < nl.Count; i++)
                            {
                                XmlNode node = nl.Item(i);
                                // node and requestnode are the same list item; requestnode is the
                                // old-child argument when the edited node is put back under the
                                // root.
                                XmlNode requestnode = nl.Item(i);
                                if (node.SelectSingleNode("requestid") != null && node.SelectSingleNode("gxkid") != null)
                                {
                                    XmlNode childnode = doc.SelectSingleNode("/rms");
                                    XmlNode childnode1 = doc.SelectSingleNode("/rms");
                                    string reqId = node.SelectSingleNode("requestid").InnerText;
                                    string gxkIds = node.SelectSingleNode("gxkid").InnerText;
                                    if (string.Compare(reqId, requestid, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(gxkid, gxkIds, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        reqfound = true;
                                        XmlNode statusnode = node.SelectSingleNode("status");
                                        XmlNode statusnode1 = node.SelectSingleNode("status");
                                        XmlNode modifiednode = node.SelectSingleNode("modified");
                                        XmlNode modifiednode1 = node.SelectSingleNode("modified");
                                        XmlNode reasonfordenynode = node.SelectSingleNode("reasonfordeny");
                                        XmlNode reasonfordenynode1 = node.SelectSingleNode("reasonfordeny");

                                        if (statusnode != null)
                                        {
                                            statusnode.InnerText = status;
                                            node.ReplaceChild(statusnode, statusnode1);
                                            if (modifiednode != null)
                                            {
                                                modifiednode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                                node.ReplaceChild(modifiednode, modifiednode1);
                                            }
                                            // An empty reasonfordeny keeps the stored text, so
                                            // changing a status away from Denied leaves the
                                            // earlier reason in place.
                                            if (!string.IsNullOrEmpty(reasonfordeny))
                                            {
                                                reasonfordenynode.InnerText = reasonfordeny;
                                                node.ReplaceChild(reasonfordenynode, reasonfordenynode1);
                                            }
                                            childnode1.ReplaceChild(node, requestnode);
                                            doc.ReplaceChild(childnode1, childnode);
                                            returnvalue = true;
                                            doc.Save(RMSFilePath);
                                            KHelper.EncryptFileData(RMSFilePath);
                                            // Save and encryption happen for the first match only,
                                            // and the scan ends there.
                                            break;
                                        }
                                        else
                                        {
                                            // A matching request without a status element sets
                                            // this error, but the loop goes on. reqfound is
                                            // already true, so the closing no-such-request message
                                            // does not replace it.
                                            returnvalue = false;
                                            strerror = "Unable to change the status of the request: " + requestid;
                                        }
                                    }
                                }
                            }
                            if (!reqfound)
                            {
                                returnvalue = false;
                                strerror = "Unable to change the status of the request: " + requestid + " as no such request present";
                            }
                        }
                        else
                        {
                            returnvalue = false;
                            strerror = "Unable to change the status of the request: " + requestid + " as no such request present in the file";
                        }
                    }
                }
                else
                {
                    returnvalue = false;
                    strerror = "Unable to change the status of the request: " + requestid + " as file is not present";
                }
            }
            catch (Exception ex)
            {
                strerror = ex.Message;
                returnvalue = false;
            }

            return returnvalue;
        }
 /// <summary>
 /// Database form of fnChangeRMSStatus. It loads the row for gxkid and requestid, edits status,
 /// modified and reasonfordeny the same way, encrypts the child list and updates the row. If no row
 /// matches, it returns false with an empty strerror. Unlike the other _Cloud methods, exceptions
 /// are not rethrown; they give false with the message.
 /// </summary>
 public static bool fnChangeRMSStatus_cloud(MySqlConnection connection, string gxkid, string status, string requestid, string reasonfordeny, out string strerror)
        {
            bool returnvalue = false;
            strerror = string.Empty;
            MySqlDataReader rdr = null;
            MySqlCommand cmd = null;          
            strerror = string.Empty;
            string sqlstr = string.Empty;
            string strdecryptXml = string.Empty;
            try
            {
                sqlstr = "SELECT xmldata FROM " + RMSFILEPATH + " WHERE Lower(gxkid)=Lower(@gxkid) AND Lower(requestid)=Lower(@requestid)";
                cmd = new MySqlCommand(sqlstr, connection);
                cmd.Parameters.Add("@gxkid", MySqlDbType.VarChar).Value = gxkid;
                cmd.Parameters.Add("@requestid", MySqlDbType.VarChar).Value = requestid;
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    string encXmlData = rdr["xmldata"].ToString();
                    SymmIOS.Decrypt(encXmlData, Constants.IOSEXCHANGE, ref strdecryptXml);
                    strdecryptXml = "<request>" + strdecryptXml + "</request>";                 

                }
                if (rdr != null)
                {
                    rdr.Close();
                    rdr = null;
                }
                XmlDocument doc = new XmlDocument();
                // When no row was read the string is empty, the document has no root, the loop is
                // skipped and false is returned.
                if (!string.IsNullOrEmpty(strdecryptXml))
                {
                    doc.LoadXml(strdecryptXml);
                }
                XmlNodeList nl = doc.SelectNodes("/request");
                foreach (XmlNode node in nl)
                {
                    if (nl.Count > 0)
                    {                       
                        XmlNode statusnode = node.SelectSingleNode("status");
                        XmlNode statusnode1 = node.SelectSingleNode("status");
                        XmlNode modifiednode = node.SelectSingleNode("modified");
                        XmlNode modifiednode1 = node.SelectSingleNode("modified");
                        XmlNode reasonfordenynode = node.SelectSingleNode("reasonfordeny");
                        XmlNode reasonfordenynode1 = node.SelectSingleNode("reasonfordeny");

                        // A request without a status element is left unchanged and no UPDATE runs,
                        // so the result stays false.
                        if (statusnode != null)
                        {
                            statusnode.InnerText = status;
                            node.ReplaceChild(statusnode, statusnode1);
                            if (modifiednode != null)
                            {
                                modifiednode.InnerText = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                node.ReplaceChild(modifiednode, modifiednode1);
                            }
                            if (!string.IsNullOrEmpty(reasonfordeny))
                            {
                                reasonfordenynode.InnerText = reasonfordeny;
                                node.ReplaceChild(reasonfordenynode, reasonfordenynode1);
                            }
                            // InnerXml keeps the child-only layout the readers expect before it is
                            // encrypted back into the row.
                            string strxml = node.InnerXml;
                            string encryptedStr = SymmIOS.Encrypt(strxml, Constants.IOSEXCHANGE);
                            sqlstr = "UPDATE " + RMSFILEPATH + " SET xmldata=@xmldata, " +
                                   "modification_date=@modification_date WHERE " +
                                   "Lower(gxkid)=@gxkid AND Lower(requestid)=@requestid";
                            cmd = new MySqlCommand(sqlstr, connection);
                            cmd.Parameters.AddWithValue("@xmldata", encryptedStr);
                            cmd.Parameters.AddWithValue("@modification_date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                            cmd.Parameters.AddWithValue("@gxkid", gxkid.ToLower());
                            cmd.Parameters.AddWithValue("@requestid", requestid.ToLower());
                            int ret = cmd.ExecuteNonQuery();
                            // Success requires the UPDATE to touch at least one row; the break
                            // ends the loop after the single request either way.
                            if (ret >= 1)
                            {
                                returnvalue = true;
                                break;
                            }
                            returnvalue = false;
                            break;
                        }

                    }                   

                }

            }
            catch (Exception ex)
            {
                returnvalue = false;
                strerror = ex.Message;
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                    rdr = null;
                }
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return returnvalue;
        }
         
        
    }
}
