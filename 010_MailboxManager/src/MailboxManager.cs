/*
 * Keeps per-address mail lists on disk under a data folder. Each address gets its own folder
 * holding encrypted XML lists (inbox.dat, sent.dat, email.dat, add.dat), an encrypted contacts.bin
 * and a statistics.dat of BinaryFormatter bytes. Writers read the current list through the
 * matching reader, append an entry whose gxkid is not yet present and save the whole list back
 * through writeListToFile, which also refreshes statistics for inbox and sent files. Readers
 * decrypt, parse and return entries newest first; inbox-style readers also apply read flags from
 * statistics and rewrite cloud paths to a sender-based key. writeGWAEntryFromS3 and
 * writeGWAEntryWithHybridCheck add a path that loads a GXK file from S3 and, for recipients whose
 * domain is flagged hybrid in MySQL, queues the entry in a database table instead of writing a
 * local inbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using KSecure;
using KHelperFunctions;
using MySql.Data.MySqlClient;
using DaldeRen;

using SelsaLin.AmazonS3;

using System.Runtime.Serialization.Formatters.Binary;

namespace MailboxManager
{
    public class MailboxManager
    {
        /// <summary>
        /// Message from whichever call last set it. Most write methods reset it to empty on entry,
        /// while readers only overwrite it, so after a successful read it may still hold an earlier
        /// message.
        /// </summary>
        public string strError = "";

        public MailboxManager()
        {

        }

        /// <summary>
        /// Delivers one entry to the sender's sent list and to each recipient's inbox under
        /// strDataPath. Duplicates are detected by gxkid, ignoring case, so a second call with the
        /// same entry writes nothing. Exceptions are caught, stored in strError and reported as
        /// false.
        /// </summary>
        public bool writeGWAEntry(GWAEntry entry, string strDataPath)
        {
            bool bReturn = true;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                Utility.fnCheckDirectory(strDataPath);
                strError = "";
                //entry only for sender
                #region for sender
                List<GWAEntry> lstGWA = readSentItems(entry.From, strDataPath);
                // readSentItems returns null only when its path check, read or decryption throws,
                // for example for an empty sender address or one resolving outside the data
                // folder. In that case the sender side is skipped and the recipients are still
                // processed.
                if (lstGWA != null)
                {
                    // A hit on gxkid means this entry is already stored, so neither the file nor
                    // the contacts cache is touched.
                    GWAEntry sampleGWA = lstGWA.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                    if (sampleGWA == null)
                    {
                        lstGWA.Add(entry);
                        // The sender's contacts cache gains every address in Recipients.
                        fnUpdateContactsCache(entry.From, strDataPath, entry.Recipients);
                        Utility.fnCheckDirectory(strDataPath + entry.From);
                        string strInbox = strDataPath + entry.From + "\\sent.dat";
                        // The result of this sender write is not kept; bReturn only reflects the
                        // recipient writes below.
                        writeListToFile(strInbox, lstGWA);
                    }
                }
                #endregion
                //entry for recipients
                #region for recipients
                string[] arrRecipients = entry.Recipients.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string recipient in arrRecipients)
                {
                    // The sender is skipped even when listed as a recipient, so this method never
                    // puts the message in the sender's own inbox.
                    if (!recipient.Equals(entry.From, StringComparison.OrdinalIgnoreCase))
                    {
                        // Each inbox is read fresh from disk, so an address listed twice in
                        // Recipients is caught by the gxkid check on its second pass.
                        List<GWAEntry> lstGWAREC = readInbox(recipient, strDataPath);
                        if (lstGWAREC != null)
                        {
                            GWAEntry sampleREC = lstGWAREC.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                            if (sampleREC == null)
                            {
                                lstGWAREC.Add(entry);
                                // Each recipient's contacts cache receives the full recipient
                                // list, which includes that recipient's own address.
                                fnUpdateContactsCache(recipient, strDataPath, entry.Recipients);
                                Utility.fnCheckDirectory(strDataPath + recipient);
                                string strInbox = strDataPath + recipient + "\\inbox.dat";
                                // bReturn is overwritten per recipient, so the method's result is
                                // that of the last inbox actually written.
                                bReturn = writeListToFile(strInbox, lstGWAREC);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, for example Split on a null Recipients, ends the loop and leaves
                // later recipients unwritten.
                bReturn = false;
                strError = ex.Message;
            }

            return bReturn;
        }

        /// <summary>
        /// Merges addresses from strEmailsToUpdate into the contacts.bin of strEmail's folder. The
        /// file holds a BinaryFormatter-serialised List&lt;string&gt; encrypted with SymmIOS; it is
        /// read, new addresses are appended and the whole list is written back. Errors are logged
        /// and swallowed, so callers never see a failure here.
        /// </summary>
        public void fnUpdateContactsCache(string strEmail, string strDataPath, string strEmailsToUpdate)
        {
            try
            {
                // Null or empty input is a no-op and creates no file.
                if(!string.IsNullOrEmpty(strEmailsToUpdate))
                {
                    // This split set also includes '|', unlike the recipient split in the write
                    // methods.
                    string[] arrTo = strEmailsToUpdate.Split(new char[] { ',', ';' ,' ' ,'|'}, StringSplitOptions.RemoveEmptyEntries);
                    if(arrTo.Length > 0)
                    {
                        List<string> lstEmailIDs = new List<string>();
                        if (!strDataPath.EndsWith("\\"))
                        {
                            strDataPath += "\\";
                        }
                        // Throws for an empty address or one resolving outside strDataPath; the
                        // outer catch turns that into a log entry and nothing is written.
                        fnCheckMailboxPath(strDataPath, strEmail);
                        Utility.fnCheckDirectory(strDataPath);
                        string strEmailLocalpath = System.IO.Path.Combine(strDataPath, strEmail);
                        Utility.fnCheckDirectory(strEmailLocalpath);

                        string strContactsFilePath = System.IO.Path.Combine(strEmailLocalpath, "contacts.bin");

                        if(System.IO.File.Exists(strContactsFilePath))
                        {
                            // A missing file leaves lstEmailIDs empty, so the first call creates
                            // contacts.bin from scratch.
                            byte[] bInBytes = ReadAllBytes(strContactsFilePath);
                            byte[] bOutBytes = null;

                            SymmIOS.Decrypt(bInBytes, Constants.IOSEXCHANGE, ref bOutBytes);
                            // Decryption that yields no bytes keeps the empty list, which is then
                            // saved over the existing file holding only the new addresses.
                            if (null != bOutBytes && bOutBytes.Length > 0)
                            {
                                lstEmailIDs = (List<string>)fnDeSearaliseFromByteArray(bOutBytes);
                            }
                        }
                        for (int i = 0; i < arrTo.Length; i++)
                        {
                            string strRecepient = arrTo[i];
                            strRecepient = strRecepient.ToLower().Trim();
                            strRecepient = "'" + strRecepient + "'";
                            bool bFound = false;
                            // Linear scan per address; nothing in this method removes entries, so
                            // the list only grows.
                            for (int j = 0; j < lstEmailIDs.Count; j++)
                            {
                                if (lstEmailIDs[j].Equals(strRecepient))
                                {
                                    bFound = true;
                                    break;
                                }
                            }
                            if (!bFound)
                            {
                                lstEmailIDs.Add(strRecepient);
                            }
                        }
                        // Despite the helper's name the bytes are raw BinaryFormatter output; they
                        // are encrypted with the same key before writing.
                        byte[] bEmailListIn = fnSeraliseIntoBase64Object(lstEmailIDs);
                        byte[] bEncryptedEmailList = SymmIOS.Encrypt(bEmailListIn, Constants.IOSEXCHANGE);
                        System.IO.File.WriteAllBytes(strContactsFilePath, bEncryptedEmailList);
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("MailboxManager", "MailboxManager", "fnUpdateEmailCache", ex, "When adding email: " + strEmailsToUpdate + " for email address: " + strEmail);
            }
        }
        /// <summary>
        /// Rejects, by throwing ArgumentException, a mailbox address that is empty or that, joined
        /// to the data path, resolves to the base folder itself or outside it. Callers rely on the
        /// throw: readers catch it and return null, writers catch it and return false or log it.
        /// </summary>
        private static void fnCheckMailboxPath(string strDataPath, string strEmail)
        {
            if (string.IsNullOrEmpty(strEmail))
            {
                throw new ArgumentException("Invalid mailbox address: " + strEmail);
            }
            // An empty data path is treated as the current directory, and GetFullPath collapses
            // any ".." segments before the comparison.
            string strBase = Path.GetFullPath(string.IsNullOrEmpty(strDataPath) ? "." : strDataPath);
            // The trailing separator makes the prefix test match whole folder names only: base
            // "C:\data\" does not prefix "C:\database\x".
            if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strBase += Path.DirectorySeparatorChar;
            }
            string strMailboxPath = Path.GetFullPath(Path.Combine(strBase, strEmail));
            if (!strMailboxPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase) || strMailboxPath.Length <= strBase.Length)
            {
                throw new ArgumentException("Invalid mailbox address: " + strEmail);
            }
        }
        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length with a single Read call.
        /// Used only by fnUpdateContactsCache; the other methods use File.ReadAllBytes.
        /// </summary>
        byte[] ReadAllBytes(string fileName)
        {
            byte[] buffer = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, (int)fs.Length);
            }
            return buffer;
        }
        public string fnGetContactsList(string strEmail, string strDataPath)
        {
            string strContactsList = "";
            try
            {
                fnCheckMailboxPath(strDataPath, strEmail);
                Utility.fnCheckDirectory(strDataPath);
                string strEmailLocalpath = System.IO.Path.Combine(strDataPath, strEmail);
                Utility.fnCheckDirectory(strEmailLocalpath);

                string strContactsFilePath = System.IO.Path.Combine(strEmailLocalpath, "contacts.bin");

                if (System.IO.File.Exists(strContactsFilePath))
                {
                    List<string> lstEmailIDs = new List<string>();
                    byte[] bInBytes = System.IO.File.ReadAllBytes(strContactsFilePath);
                    byte[] bOutBytes = null;

                    SymmIOS.Decrypt(bInBytes, Constants.IOSEXCHANGE, ref bOutBytes);
                    if (null != bOutBytes && bOutBytes.Length > 0)
                    {
                        lstEmailIDs = (List<string>)fnDeSearaliseFromByteArray(bOutBytes);
                    }

                    if(lstEmailIDs.Count > 0)
                    {
                        strContactsList = string.Join(",", lstEmailIDs);
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("MailboxManager", "MailboxManager", "fnGetContactsList", ex, "When getting contact list for email: " + strEmail);
            }
            return strContactsList;
        }
        /// <summary>
        /// Loads strEmail's inbox.dat and returns its entries newest first. The result is null when
        /// the path check, read or decryption throws; an empty list with strError set when the file
        /// is missing; and, if parsing throws, the list built so far, possibly empty.
        /// </summary>
        public System.Collections.Generic.List<GWAEntry> readInbox(string strEmail, string strDataPath)
        {
            System.Collections.Generic.List<GWAEntry> lstGWAEntries = null;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strFilePath = strDataPath + strEmail + "\\inbox.dat";
                // bDoNotCreate is true so a missing statistics file is not rebuilt here; that
                // rebuild calls readInbox, and this flag keeps the two from calling each other
                // endlessly.
                Statistics st = this.fnGetStatistics(strEmail, strDataPath, true);
                if (System.IO.File.Exists(strFilePath))
                {
                    string strFileData = System.IO.File.ReadAllText(strFilePath);
                    string strDecrFileData = "";
                    // The file holds encrypted text; decrypted, it is the "<gwalist>...</gwalist>"
                    // document produced by writeListToFile.
                    SymmIOS.Decrypt(strFileData, KSecure.Constants.IOSEXCHANGE, ref strDecrFileData);
                    lstGWAEntries = new List<GWAEntry>();
                    XmlDocument dModel = null;
                    dModel = new XmlDocument();
                    // LoadXml throws when the decrypted text is not well-formed XML; the catch
                    // then returns the empty list created just above.
                    dModel.LoadXml(strDecrFileData);
                    XmlNode FileverElement = dModel.DocumentElement;
                    if (null != FileverElement)
                    {
                        XmlNode itemNode = null;
                        // The first gwalist element anywhere in the document; each child node is
                        // one serialised entry.
                        XmlNode gwalist = dModel.SelectSingleNode("//gwalist");
                        for (int i = 0; i < gwalist.ChildNodes.Count; i++)
                        {
                            itemNode = gwalist.ChildNodes[i];
                            if(itemNode != null)
                            {
                                string strItemXML = itemNode.OuterXml;
                                GWAEntry gwa = new GWAEntry();
                                gwa.setXML(strItemXML);
                                // Read state is not stored in inbox.dat but in lstReadGXK of
                                // statistics.dat, and is applied on every load, matching ids
                                // ignoring case.
                                if (st != null)
                                {
                                    if (st.lstReadGXK.Contains(gwa.gxkid, StringComparer.OrdinalIgnoreCase))
                                    {
                                        gwa.bRead = true;
                                    }
                                }
                                bool bInserted = false;
                                //S3 normalization Start
                                if (gwa.strType.Equals("cloud", StringComparison.OrdinalIgnoreCase))
                                {
                                    string s3Path = gwa.strPath;
                                    string sender = gwa.From;
                                    if (!s3Path.StartsWith(sender, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string s3KeyName = gwa.gxkid;
                                        s3Path = sender.Trim().ToLower() + "/Emails/" + s3KeyName + ".gxk";
                                        gwa.strPath = s3Path;
                                    }
                                }
                                //S3 normalization End
                                if (lstGWAEntries.Count > 0)
                                {
                                    // Insertion sort, newest first: the entry goes before the
                                    // first one with an older DateCreated, so equal dates keep
                                    // file order. Dates 1, 3, 2 in file order give [1], then [3,
                                    // 1], then [3, 2, 1].
                                    for (int j = 0; j < lstGWAEntries.Count; j++)
                                    {
                                        if (gwa.DateCreated > lstGWAEntries[j].DateCreated)
                                        {
                                            lstGWAEntries.Insert(j, gwa);
                                            bInserted = true;
                                            break;
                                        }
                                    }
                                }
                                // Entries with an empty From are dropped only on this append path;
                                // one placed by the insertion loop above is kept whatever its
                                // From.
                                if (!bInserted && !string.IsNullOrEmpty(gwa.From))
                                {
                                    lstGWAEntries.Add(gwa);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lstGWAEntries = new List<GWAEntry>();
                    // A missing inbox gives callers an empty list, to which a new entry can be
                    // appended and saved as a fresh file.
                    strError = "Inbox file for " + strEmail + "does not exists, Path:" + strFilePath;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            return lstGWAEntries;
        }

        /// <summary>
        /// Same load, parse and newest-first ordering as readInbox, for sent.dat, but without read
        /// flags, cloud path rewriting or the empty-From filter. Writers treat null as "do not
        /// write" and an empty list as a new mailbox.
        /// </summary>
        public System.Collections.Generic.List<GWAEntry> readSentItems(string strEmail, string strDataPath)
        {
            System.Collections.Generic.List<GWAEntry> lstGWAEntries = null;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strFilePath = strDataPath + strEmail + "\\sent.dat";

                if (System.IO.File.Exists(strFilePath))
                {
                    string strFileData = System.IO.File.ReadAllText(strFilePath);
                    string strDecrFileData = "";
                    SymmIOS.Decrypt(strFileData, KSecure.Constants.IOSEXCHANGE, ref strDecrFileData);
                    lstGWAEntries = new List<GWAEntry>();
                    XmlDocument dModel = null;
                    dModel = new XmlDocument();
                    dModel.LoadXml(strDecrFileData);
                    XmlNode FileverElement = dModel.DocumentElement;
                    if (null != FileverElement)
                    {
                        XmlNode itemNode = null;
                        XmlNode gwalist = dModel.SelectSingleNode("//gwalist");
                        for (int i = 0; i < gwalist.ChildNodes.Count; i++)
                        {
                            itemNode = gwalist.ChildNodes[i];
                            if (itemNode != null)
                            {
                                string strItemXML = itemNode.OuterXml;
                                GWAEntry gwa = new GWAEntry();
                                gwa.setXML(strItemXML);
                                bool bInserted = false;
                                if (lstGWAEntries.Count > 0)
                                {
                                    for (int j = 0; j < lstGWAEntries.Count; j++)
                                    {
                                        if (gwa.DateCreated > lstGWAEntries[j].DateCreated)
                                        {
                                            lstGWAEntries.Insert(j, gwa);
                                            bInserted = true;
                                            break;
                                        }
                                    }
                                }
                                if (!bInserted)
                                {
                                    lstGWAEntries.Add(gwa);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lstGWAEntries = new List<GWAEntry>();
                    strError = "Sent Items file for " + strEmail + "does not exists, Path:" + strFilePath;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            return lstGWAEntries;
        }
        
        /// <summary>
        /// Serialises the whole list as "&lt;gwalist&gt;" plus each entry's getXML, encrypts it and
        /// replaces the file. The file name decides which statistics are refreshed: a path
        /// containing "inbox.dat" updates inbox counts, "sent.dat" sent counts, and any other name,
        /// such as email.dat, none.
        /// </summary>
        private bool writeListToFile(string strPath, System.Collections.Generic.List<GWAEntry> lstEntries)
        {
            bool bReturn = true;
            try
            {
                string strFileData = "<gwalist>";
                for (int i = 0; i < lstEntries.Count; i++)
                {
                    GWAEntry entry = lstEntries[i];
                    strFileData += entry.getXML();
                }
                strFileData += "</gwalist>";
                // The encrypted text replaces the whole file; nothing is appended.
                string strEncryptedData = SymmIOS.Encrypt(strFileData, Constants.IOSEXCHANGE);
                System.IO.File.WriteAllText(strPath, strEncryptedData);
                if (strPath.Contains("inbox.dat"))
                {
                    // Statistics run after the list is on disk, because a missing statistics file
                    // is rebuilt by re-reading this very file.
                    fnUpdateInboxStatistics(strPath, lstEntries);
                }
                else if (strPath.Contains("sent.dat"))
                {
                    fnUpdateSentItemStatistics(strPath, lstEntries);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the statistics updates never reach here, as those methods
                // swallow their own.
                bReturn = false;
                strError = ex.Message;
            }
            return bReturn;
        }
        /// <summary>
        /// Refreshes statistics.dat beside an inbox file after it is written, taking the mailbox
        /// address from the folder name in strPath. With an existing statistics file the new-mail
        /// count and top-five list are recomputed from lstEntries against lstReadGXK; without one a
        /// fresh record is built from the files on disk. All exceptions are swallowed.
        /// </summary>
        private void fnUpdateInboxStatistics(string strPath,List<GWAEntry> lstEntries)
        {
            try
            {
                string[] arrPath = strPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if(arrPath != null && arrPath.Length >2)
                {
                    string strEmail = arrPath[arrPath.Length - 2];
                    // A folder not named as a valid email address gets no statistics.
                    if (!string.IsNullOrEmpty(strEmail) && KHelperFunctions.KValidation.ValidateEmail(strEmail))
                    {
                        string strFileName = Path.GetFileName(strPath);

                        string strStatFilePath = strPath.Replace(strFileName, "statistics.dat");

                        int index = strPath.IndexOf(strEmail);

                        // Everything before the first occurrence of the address is the data path,
                        // "D:\data\" in the example, used by the rebuild branch.
                        string strDataPath = strPath.Substring(0, index);
                        Statistics st = null;
                        byte[] bOutData;
                        if (File.Exists(strStatFilePath))
                        {
                            try
                            {
                                bOutData = File.ReadAllBytes(strStatFilePath);
                                st = (Statistics)fnDeSearaliseFromByteArray(bOutData);
                                // Counts restart from zero: the total is the list length, and new
                                // is the number of entries whose gxkid is not in lstReadGXK,
                                // ignoring case.
                                st.nNewInboxEmails = 0;
                                st.nTotalInboxEmails = lstEntries.Count;
                                st.lstTop5NewEmails = new List<GWAEntry>();
                                for (int i = 0; i < lstEntries.Count; i++)
                                {
                                    int lstReadCount = -1;
                                    GWAEntry gwa = lstEntries[i];
                                    bool bFound = false;
                                    for (lstReadCount = 0; lstReadCount < st.lstReadGXK.Count; lstReadCount++)
                                    {
                                        if (gwa.gxkid.Equals(st.lstReadGXK[lstReadCount], StringComparison.OrdinalIgnoreCase))
                                        {
                                            bFound = true;
                                        }
                                    }
                                    if (!bFound)
                                    {
                                        st.nNewInboxEmails += 1;
                                        // The top five are the first five unread entries in
                                        // lstEntries order. The write paths append the newest
                                        // arrival to a newest-first list, so it comes after older
                                        // unread entries.
                                        if (st.lstTop5NewEmails.Count < 5)
                                            st.lstTop5NewEmails.Add(lstEntries[i]);

                                    }
                                }
                                // Written as plain BinaryFormatter bytes, not encrypted like the
                                // list and contacts files.
                                bOutData = fnSeraliseIntoBase64Object(st);
                                File.WriteAllBytes(strStatFilePath, bOutData);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {
                            // No statistics file yet: counts come from re-reading inbox and sent
                            // from disk, every inbox entry counts as new, and the top five are the
                            // first five of the newest-first inbox.
                            st = new Statistics();
                            List<GWAEntry> lstEntriesInbox = this.readInbox(strEmail, strDataPath);
                            List<GWAEntry> lstEntriesSent = this.readSentItems(strEmail, strDataPath);

                            if (null != lstEntriesInbox)
                            {
                                st.nNewInboxEmails = lstEntriesInbox.Count;
                            }
                            else
                            {
                                st.nNewInboxEmails = 0;
                            }

                            st.nTotalInboxEmails = lstEntriesInbox.Count;

                            if (null != lstEntriesInbox)
                            {
                                st.nTotalInboxEmails = lstEntriesInbox.Count;
                            }
                            else
                            {
                                st.nTotalInboxEmails = 0;
                            }

                            if (null != lstEntriesSent)
                            {
                                st.nTotalSentItemsEmails = lstEntriesSent.Count;
                            }
                            else
                            {
                                st.nTotalSentItemsEmails = lstEntriesSent.Count;
                            }

                            st.lstTop5NewEmails = new List<GWAEntry>();
                            // iCount caps at the inbox size: 3 entries give 3 and 8 entries give
                            // 5.
                            int iCount = 5;
                            if (st.nTotalInboxEmails < 5)
                            {
                                iCount = st.nTotalInboxEmails;
                            }
                            for (int i = 0; i < iCount; i++)
                            {
                                st.lstTop5NewEmails.Add(lstEntriesInbox[i]);
                            }
                            bOutData = fnSeraliseIntoBase64Object(st);
                            File.WriteAllBytes(strStatFilePath, bOutData);
                        }
                    }
                }
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Counterpart of fnUpdateInboxStatistics for sent.dat, with the same address and data-path
        /// derivation. With an existing statistics file only the sent total is set to
        /// lstEntries.Count; otherwise the full record, inbox counts included, is built from the
        /// files on disk. All exceptions are swallowed.
        /// </summary>
        private void fnUpdateSentItemStatistics(string strPath, List<GWAEntry> lstEntries)
        {
            try
            {
                string[] arrPath = strPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (arrPath != null && arrPath.Length > 2)
                {
                    string strEmail = arrPath[arrPath.Length - 2];
                    if (!string.IsNullOrEmpty(strEmail) && KHelperFunctions.KValidation.ValidateEmail(strEmail))
                    {
                        string strFileName = Path.GetFileName(strPath);

                        string strStatFilePath = strPath.Replace(strFileName, "statistics.dat");

                        int index = strPath.IndexOf(strEmail);

                        string strDataPath = strPath.Substring(0, index);
                        Statistics st = null;
                        byte[] bOutData;
                        if (File.Exists(strStatFilePath))
                        {
                            try
                            {
                                bOutData = File.ReadAllBytes(strStatFilePath);
                                st = (Statistics)fnDeSearaliseFromByteArray(bOutData);
                                // Only the sent total changes; read lists, notified lists and
                                // inbox counts are kept as stored.
                                st.nTotalSentItemsEmails = lstEntries.Count;
                                bOutData = fnSeraliseIntoBase64Object(st);
                                File.WriteAllBytes(strStatFilePath, bOutData);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {
                            st = new Statistics();
                            List<GWAEntry> lstEntriesInbox = this.readInbox(strEmail, strDataPath);
                            List<GWAEntry> lstEntriesSent = this.readSentItems(strEmail, strDataPath);

                            if (null != lstEntriesInbox)
                            {
                                st.nNewInboxEmails = lstEntriesInbox.Count;
                            }
                            else
                            {
                                st.nNewInboxEmails = 0;
                            }

                            st.nTotalInboxEmails = lstEntriesInbox.Count;

                            if (null != lstEntriesInbox)
                            {
                                st.nTotalInboxEmails = lstEntriesInbox.Count;
                            }
                            else
                            {
                                st.nTotalInboxEmails = 0;
                            }

                            if (null != lstEntriesSent)
                            {
                                st.nTotalSentItemsEmails = lstEntriesSent.Count;
                            }
                            else
                            {
                                st.nTotalSentItemsEmails = lstEntriesSent.Count;
                            }

                            st.lstTop5NewEmails = new List<GWAEntry>();
                            int iCount = 5;
                            if (st.nTotalInboxEmails < 5)
                            {
                                iCount = st.nTotalInboxEmails;
                            }
                            for (int i = 0; i < iCount; i++)
                            {
                                st.lstTop5NewEmails.Add(lstEntriesInbox[i]);
                            }
                            bOutData = fnSeraliseIntoBase64Object(st);
                            File.WriteAllBytes(strStatFilePath, bOutData);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks strGXKID as read by adding it to lstReadGXK in statistics.dat and lowering the
        /// new-mail count by one, never below zero. Nothing changes when the statistics file is
        /// missing or the id is already listed, so repeated calls do not keep decrementing. Errors
        /// inside are swallowed; a failed path check is logged.
        /// </summary>
        public void fnSetEmailRead(string strEmail, string strDataPath, string strGXKID)
        {
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strStatFile = strDataPath + strEmail + "\\statistics.dat";
                if(System.IO.File.Exists(strStatFile))
                {
                    try
                    {
                        byte[] bData = System.IO.File.ReadAllBytes(strStatFile);
                        Statistics stats = (Statistics)fnDeSearaliseFromByteArray(bData);
                        bool bFound = false;
                        // Match ignoring case, the same rule readInbox uses when applying read
                        // flags.
                        for (int i = stats.lstReadGXK.Count - 1; i >= 0; i--)
                        {
                            if (stats.lstReadGXK[i].Equals(strGXKID, StringComparison.OrdinalIgnoreCase))
                            {
                                bFound = true;
                                break;
                            }
                        }
                        // Only a newly added id adjusts the count and rewrites the file.
                        if (!bFound)
                        {
                            stats.lstReadGXK.Add(strGXKID);
                            if(stats.nNewInboxEmails > 0)
                                stats.nNewInboxEmails = stats.nNewInboxEmails - 1;
                            bData = fnSeraliseIntoBase64Object(stats);
                            System.IO.File.WriteAllBytes(strStatFile, bData);
                        }
                    }
                    catch(Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }
        }
        /// <summary>
        /// Reverses fnSetEmailRead: removes the last matching id from lstReadGXK and raises the new
        /// count by one. An id that was never marked read leaves the counts unchanged, but the file
        /// is still rewritten.
        /// </summary>
        public void fnSetEmailUnRead(string strEmail, string strDataPath, string strGXKID)
        {
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strStatFile = strDataPath + strEmail + "\\statistics.dat";
                if (System.IO.File.Exists(strStatFile))
                {
                    try
                    {
                        byte[] bData = System.IO.File.ReadAllBytes(strStatFile);
                        Statistics stats = (Statistics)fnDeSearaliseFromByteArray(bData);
                        for (int i = stats.lstReadGXK.Count - 1; i >= 0; i--)
                        {
                            if (stats.lstReadGXK[i].Equals(strGXKID, StringComparison.OrdinalIgnoreCase))
                            {
                                stats.lstReadGXK.RemoveAt(i);
                                stats.nNewInboxEmails = stats.nNewInboxEmails + 1;
                                break;
                            }
                        }
                        bData = fnSeraliseIntoBase64Object(stats);
                        System.IO.File.WriteAllBytes(strStatFile, bData);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }
        }
        /// <summary>
        /// Returns the stored statistics for strEmail, or a default Statistics when the file is
        /// missing, unreadable or the path check fails. With bDoNotCreate false a missing file is
        /// built from inbox and sent, written and returned; readInbox and readGDPREmail pass true
        /// so that rebuild never calls back into them. The mailbox folder is created if absent in
        /// every case that passes the path check.
        /// </summary>
        public Statistics fnGetStatistics(string strEmail, string strDataPath, bool bDoNotCreate = false)
        {
            Statistics st = new Statistics();
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                if (!System.IO.Directory.Exists(strDataPath + strEmail))
                {
                    System.IO.Directory.CreateDirectory(strDataPath + strEmail);
                }
                string strStatFile = strDataPath + strEmail + "\\statistics.dat";
                if (System.IO.File.Exists(strStatFile))
                {
                    try
                    {
                        byte[] bData = System.IO.File.ReadAllBytes(strStatFile);
                        // A deserialisation failure is ignored, leaving the default instance
                        // created above.
                        st = (Statistics)fnDeSearaliseFromByteArray(bData);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    if (!bDoNotCreate)
                    {
                        List<GWAEntry> lstEntries = readInbox(strEmail, strDataPath);
                        List<GWAEntry> lstEntriesSent = readSentItems(strEmail, strDataPath);
                        // Every inbox entry counts as new because no read list exists yet.
                        st.nNewInboxEmails = lstEntries.Count;
                        st.nTotalInboxEmails = lstEntries.Count;
                        st.nTotalSentItemsEmails = lstEntriesSent.Count;
                        st.lstTop5NewEmails = new List<GWAEntry>();
                        int iCount = 5;
                        if (st.nTotalInboxEmails < 5)
                        {
                            iCount = st.nTotalInboxEmails;
                        }
                        for (int i = 0; i < iCount; i++)
                        {
                            st.lstTop5NewEmails.Add(lstEntries[i]);
                        }
                        byte[] bOutData = fnSeraliseIntoBase64Object(st);
                        File.WriteAllBytes(strStatFile, bOutData);
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }
            return st;
        }

        /// <summary>
        /// Serialises any object with BinaryFormatter and returns the raw bytes; no Base64 encoding
        /// happens here. Failures propagate to the caller.
        /// </summary>
        public static byte[] fnSeraliseIntoBase64Object(object objectToSeralise)
        {
            byte[] resultBytes = null;
            try
            {
                BinaryFormatter serializer = new BinaryFormatter();
                MemoryStream memoryStream = new MemoryStream();
                serializer.Serialize(memoryStream, objectToSeralise);
                resultBytes = memoryStream.ToArray();
            }
            catch (Exception ex)
            {
                throw;
            }
            return resultBytes;
        }
        /// <summary>
        /// Inverse of fnSeraliseIntoBase64Object. Callers cast the result to the type they stored,
        /// List&lt;string&gt; for contacts and Statistics for statistics.dat, so a file holding
        /// another type fails at the cast.
        /// </summary>
        public static object fnDeSearaliseFromByteArray(byte[] bytes)
        {
            object obj = null;
            try
            {
                MemoryStream memStream = new MemoryStream(bytes);
                BinaryFormatter binForm = new BinaryFormatter();
                obj = binForm.Deserialize(memStream);
            }
            catch (Exception ex)
            {
                throw;
            }
            return obj;
        }
        /// <summary>
        /// Records strGXKID in lstNotifiedGXK of statistics.dat, creating the list when a stored
        /// record has none. Matching here is case-sensitive, unlike the read list, so ids differing
        /// only in case are stored twice. Does nothing when the statistics file is missing.
        /// </summary>
        public void fnSetEmailNotified(string strEmail, string strDataPath, string strGXKID)
        {
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strStatFile = strDataPath + strEmail + "\\statistics.dat";
                if (System.IO.File.Exists(strStatFile))
                {
                    try
                    {
                        byte[] bData = System.IO.File.ReadAllBytes(strStatFile);
                        Statistics stats = (Statistics)fnDeSearaliseFromByteArray(bData);
                        if (null == stats.lstNotifiedGXK)
                        {
                            stats.lstNotifiedGXK = new List<string>();
                        }
                        if (!stats.lstNotifiedGXK.Contains(strGXKID))
                        {
                            stats.lstNotifiedGXK.Add(strGXKID);
                        }

                        bData = fnSeraliseIntoBase64Object(stats);
                        System.IO.File.WriteAllBytes(strStatFile, bData);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }
        }
        /// <summary>
        /// Deletes the first entry with gxkid from the INBOX or SENTITEMS list of strEmailAddress,
        /// saves the list and drops the id from lstReadGXK. Folder names are matched exactly and
        /// case-sensitively; any other name leaves lstGWA null, the loop throws, and the error is
        /// logged with false returned. The result is that of the list write, or false when no entry
        /// matched.
        /// </summary>
        public bool removeItem(string strEmailAddress, string strDataPath, string gxkid, string strFolderName)
        {
            bool bResult = false;
            try
            {
                List<GWAEntry> lstGWA = null;
                if(strFolderName.Equals("INBOX"))
                {
                    lstGWA = this.readInbox(strEmailAddress, strDataPath);
                }
                else if(strFolderName.Equals("SENTITEMS"))
                {
                    lstGWA = this.readSentItems(strEmailAddress, strDataPath);
                }
                bool bDeleteItemIfFound = false;
                for (int i = 0; i < lstGWA.Count; i++)
                {
                    if(lstGWA[i].gxkid.Equals(gxkid,StringComparison.OrdinalIgnoreCase))
                    {
                        lstGWA.RemoveAt(i);
                        bDeleteItemIfFound = true;
                        break;
                    }
                }
                if(bDeleteItemIfFound)
                {
                    // Path.Combine is used from here on, so strDataPath need not end in a
                    // backslash.
                    Utility.fnCheckDirectory(Path.Combine(strDataPath, strEmailAddress));
                    string strInboxFilePath = "";
                    if(strFolderName.Equals("INBOX"))
                    {
                        strInboxFilePath = Path.Combine(strDataPath, strEmailAddress, "inbox.dat");
                    }
                    else if(strFolderName.Equals("SENTITEMS"))
                    {
                        strInboxFilePath = Path.Combine(strDataPath, strEmailAddress, "sent.dat");
                    }
                    // Writing first lets writeListToFile recount statistics from the shortened
                    // list; the read id is removed afterwards, which does not affect the counts
                    // because the entry is already gone.
                    bResult = writeListToFile(strInboxFilePath, lstGWA);


                    #region Update Statistics 
                    string strStatFile = Path.Combine(strDataPath, strEmailAddress, "statistics.dat");
                    if (File.Exists(strStatFile))
                    {
                        try
                        {
                            byte[] bData = File.ReadAllBytes(strStatFile);
                            Statistics stats = (Statistics)fnDeSearaliseFromByteArray(bData);
                            bool bGXKFound = false;
                            for (int i = stats.lstReadGXK.Count - 1; i >= 0; i--)
                            {
                                if (stats.lstReadGXK[i].Equals(gxkid, StringComparison.OrdinalIgnoreCase))
                                {
                                    stats.lstReadGXK.RemoveAt(i);
                                    bGXKFound = true;
                                    break;
                                }
                            }
                            // The statistics file is rewritten only when the id was in the read
                            // list.
                            if (bGXKFound)
                            {
                                bData = fnSeraliseIntoBase64Object(stats);
                                File.WriteAllBytes(strStatFile, bData);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    #endregion Update Statistics
                }
            }
            catch(Exception ex)
            {
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }
            return bResult;
        }
        /// <summary>
        /// Sets bRevoked on the first sent entry with gxkid and rewrites sent.dat, which also
        /// refreshes the sent total. The file is rewritten even when no entry matches, and the
        /// result is the write's outcome; a null list from readSentItems throws and is logged,
        /// giving false.
        /// </summary>
        public bool revokeItem(string strEmailAddress, string strDataPath, string gxkid)
        {
            bool bResult = false;
            try
            {
                List<GWAEntry> lstGWA = null;
                lstGWA = this.readSentItems(strEmailAddress, strDataPath);
                string strInboxFilePath = "";
                strInboxFilePath = Path.Combine(strDataPath, strEmailAddress, "sent.dat");
                for (int i = 0; i < lstGWA.Count; i++)
                {
                    if (lstGWA[i].gxkid.Equals(gxkid, StringComparison.OrdinalIgnoreCase))
                    {
                        lstGWA[i].bRevoked = true;
                        break;
                    }
                }
                bResult = writeListToFile(strInboxFilePath, lstGWA);
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }
            return bResult;
        }
        
        /// <summary>
        /// Sender-only variant of writeGWAEntry: stores entry in the sent list of entry.From and
        /// updates that address's contacts cache, without touching recipients. Cloud paths are
        /// normalised against strSender before storing.
        /// </summary>
        public bool writeGWAEntryOnSent(string strSender, GWAEntry entry, string strDataPath)
        {
            bool bReturn = true;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                Utility.fnCheckDirectory(strDataPath);
                // tmpEntry is the same object as entry, so the rewritten strPath is what gets
                // saved and what the caller sees afterwards.
                GWAEntry tmpEntry = entry;
                //S3 normalization Start
                if(tmpEntry.strType.Equals("cloud", StringComparison.OrdinalIgnoreCase))
                {
                    string s3Path = tmpEntry.strPath;
                    if(!s3Path.StartsWith(strSender, StringComparison.OrdinalIgnoreCase))
                    {
                        string s3KeyName = tmpEntry.gxkid;
                        s3Path = strSender.Trim().ToLower() + "/Emails/" + s3KeyName + ".gxk";
                        tmpEntry.strPath = s3Path;
                    }
                }
                //S3 normalization End
                strError = "";
                //entry only for sender
                fnCheckMailboxPath(strDataPath, entry.From);
                List<GWAEntry> lstGWA = readSentItems(entry.From, strDataPath);
                if (lstGWA != null)
                {
                    // A gxkid already in the sent list means nothing is written and true is
                    // returned.
                    GWAEntry sampleGWA = lstGWA.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                    if (sampleGWA == null)
                    {
                        lstGWA.Add(entry);
                        fnUpdateContactsCache(entry.From, strDataPath, entry.Recipients);
                        Utility.fnCheckDirectory(strDataPath + entry.From);
                        string strInbox = strDataPath + entry.From + "\\sent.dat";
                        // The write result is not checked; the method returns true unless an
                        // exception occurred.
                        writeListToFile(strInbox, lstGWA);
                    }
                }
            }
            catch (Exception ex)
            {
                bReturn = false;
                strError = ex.Message;
            }
            return bReturn;
        }

        /// <summary>
        /// Stores entry in the inbox of strEmail only, and only if strEmail appears in Recipients
        /// and is not the sender. If strEmail is not listed, nothing is written and true is
        /// returned. Cloud paths are normalised against entry.From first.
        /// </summary>
        public bool writeGWAEntryOnInbox(string strEmail, GWAEntry entry, string strDataPath)
        {
            bool bReturn = true;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                Utility.fnCheckDirectory(strDataPath);
                strError = "";
                GWAEntry tempEntry = entry;
                string strSender = tempEntry.From;
                //S3 normalization Start
                if(tempEntry.strType.Equals("cloud", StringComparison.OrdinalIgnoreCase))
                {
                    string s3Path = tempEntry.strPath;
                    if(!s3Path.StartsWith(strSender, StringComparison.OrdinalIgnoreCase))
                    {
                        string s3KeyName = tempEntry.gxkid;
                        s3Path = strSender.Trim().ToLower() + "/Emails/" + s3KeyName + ".gxk";
                        tempEntry.strPath = s3Path;
                    }
                }
                //S3 normalization End
                //entry for recipient
                #region for recipients
                string[] arrRecipients = entry.Recipients.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string recipient in arrRecipients)
                {
                    if (!recipient.Equals(entry.From, StringComparison.OrdinalIgnoreCase) && recipient.Equals(strEmail, StringComparison.OrdinalIgnoreCase))
                    {
                        // readInbox returns null when the address fails the path check, which
                        // skips the write and still returns true.
                        List<GWAEntry> lstGWAREC = readInbox(recipient, strDataPath);
                        if (lstGWAREC != null)
                        {
                            GWAEntry sampleREC = lstGWAREC.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                            if (sampleREC == null)
                            {
                                lstGWAREC.Add(entry);
                                fnUpdateContactsCache(recipient, strDataPath, entry.Recipients);
                                Utility.fnCheckDirectory(strDataPath + recipient);
                                string strInbox = strDataPath + recipient + "\\inbox.dat";
                                bReturn = writeListToFile(strInbox, lstGWAREC);
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                bReturn = false;
                strError = ex.Message;
            }

            return bReturn;
        }

        /// <summary>
        /// Downloads a GXK file from S3 to strTempDownloadPath, builds an entry from its owner,
        /// first document name and user list, and passes it to writeGWAEntryWithHybridCheck.
        /// Returns false when the download leaves no file, the load fails (strError set), or any
        /// exception occurs.
        /// </summary>
        public bool writeGWAEntryFromS3(string strS3Key, string strAccessKey, string strSecretKey, string strBucket, string strRegion,string strTempDownloadPath,DateTime dtCreated, string strDataPath, MySqlConnection connectionMailDB, MySqlConnection connectionMain)
        {
            bool bReturn = false;
            try
            {
                S3Wrapper s3Wrapper = new S3Wrapper(strAccessKey, strSecretKey, strRegion);
                s3Wrapper.BucketName = strBucket;
                s3Wrapper.BasePath = "";
                // The file's existence afterwards is the only check on the download.
                s3Wrapper.getObject(strS3Key, "", strTempDownloadPath);
                if(File.Exists(strTempDownloadPath))
                {
                    GXK.GXKFile gxk = new GXK.GXKFile();
                    int result = gxk.fnLoadGXK(strTempDownloadPath);
                    // fnLoadGXK returns 0 on success; any other value takes the error branch.
                    if(result == 0)
                    {
                        GWAEntry entry = new GWAEntry();
                        entry.From = gxk.Owner;
                        entry.Subject = gxk.fnGetDocumentAt(0).Name;
                        for (int i = 0; i < gxk.Users.Count; i++)
                        {
                            GXK.QuatefenUser user = gxk.Users[i] as GXK.QuatefenUser;
                            entry.Recipients += user.EmailId + ";";
                        }
                        entry.Recipients = entry.Recipients.TrimEnd(new char[] { ';' });
                        string strS3KeyLocal = strS3Key.Substring(strS3Key.LastIndexOf('/') + 1);
                        strS3KeyLocal = strS3KeyLocal.Substring(0, strS3KeyLocal.LastIndexOf('.'));
                        entry.gxkid = strS3KeyLocal;
                        entry.DateCreated = dtCreated;
                        // The full S3 key becomes the path and the type is set to cloud, the form
                        // the readers' path normalisation checks against the sender.
                        entry.strPath = strS3Key;
                        entry.strType = "cloud";
                        // bReturn is the hybrid writer's result; that method clears strError
                        // first.
                        bReturn = writeGWAEntryWithHybridCheck(entry, strDataPath, connectionMailDB, connectionMain);
                    }
                    else
                    {
                        strError = "Failed to Load gxk file : " + strTempDownloadPath + ", error:" + gxk.Error;
                    }
                    // The temp file is removed after a load attempt, whatever its result; an
                    // exception before this point leaves it in place.
                    File.Delete(strTempDownloadPath);
                }
                else
                {
                    KHelper.fnCaptureInfoToLogs("Unable to download the file: " + strS3Key, false);
                }
            }
            catch(Exception ex)
            {
                strError = ex.Message;
            }
            return bReturn;
        }
        /// <summary>
        /// Looks up, for a non-deleted domain, whether its owning account is hybrid and that
        /// account's user_master_id. No matching row leaves false and -1. Query errors are not
        /// caught here and reach the caller's handler.
        /// </summary>
        private void fnCheckHybridUser(string strDomain,MySqlConnection connectionMain, out bool bIsHybrid, out long nCorproateID)
        {
            bIsHybrid = false;
            nCorproateID = -1;
            string strQry = "SELECT user_master.ishybrid, user_master.user_master_id FROM user_master,domains WHERE domains.user_master_id=user_master.user_master_id AND domains.domain=@domain and domains.deleted=false";
            MySqlCommand commandMain = new MySqlCommand(strQry, connectionMain);
            commandMain.Parameters.AddWithValue("@domain", strDomain);
            // ExecuteReader requires connectionMain to be open already.
            MySqlDataReader readerMain = commandMain.ExecuteReader();
            if (readerMain.Read())
            {
                bIsHybrid = Convert.ToBoolean(readerMain["ishybrid"].ToString());
                nCorproateID = Convert.ToInt64(readerMain["user_master_id"].ToString());
            }
            // The reader must be closed before another command runs on connectionMain, since a
            // MySQL connection serves one open reader at a time.
            if (readerMain != null)
            {
                readerMain.Close();
                readerMain = null;
            }
        }
        /// <summary>
        /// Like writeGWAEntry, but each recipient's domain is checked in the main database:
        /// non-hybrid recipients get a local inbox write, hybrid ones get a queued row in
        /// domain_uploads on the mail database. bIgnoreSenderEmail with strSenderEmailToIgnore
        /// suppresses writes for that one address, whether it is the sender or a recipient.
        /// </summary>
        public bool writeGWAEntryWithHybridCheck(GWAEntry entry, string strDataPath, MySqlConnection connectionMailDB, MySqlConnection connectionMain, bool bIgnoreSenderEmail = false, string strSenderEmailToIgnore="")
        {
            bool bReturn = true;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                Utility.fnCheckDirectory(strDataPath);
                strError = "";
                bool bWriteData = true;
                // With the flag set and From matching, the sent list and sender contacts are left
                // alone, but recipients are still processed.
                if (bIgnoreSenderEmail && entry.From.Equals(strSenderEmailToIgnore, StringComparison.OrdinalIgnoreCase))
                {
                    bWriteData = false;
                }
                if (bWriteData)
                {
                    #region for sender
                    // Same sent-list append as writeGWAEntry; its write result is not kept.
                    List<GWAEntry> lstGWA = readSentItems(entry.From, strDataPath);
                    if (lstGWA != null)
                    {
                        GWAEntry sampleGWA = lstGWA.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                        if (sampleGWA == null)
                        {
                            lstGWA.Add(entry);
                            fnUpdateContactsCache(entry.From, strDataPath, entry.Recipients);
                            Utility.fnCheckDirectory(strDataPath + entry.From);
                            string strInbox = strDataPath + entry.From + "\\sent.dat";
                            writeListToFile(strInbox, lstGWA);
                        }
                    }
                    #endregion
                }
                //entry for recipient
                #region for recipients
                string[] arrRecipients = entry.Recipients.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string recipient in arrRecipients)
                {
                    if (!recipient.Equals(entry.From, StringComparison.OrdinalIgnoreCase))
                    {
                        // bWriteData is reset per recipient because the sender check above may
                        // have cleared it.
                        bWriteData = true;
                        if (bIgnoreSenderEmail && recipient.Equals(strSenderEmailToIgnore, StringComparison.OrdinalIgnoreCase))
                        {
                            bWriteData = false;
                        }
                        if (bWriteData)
                        {
                            string[] arrSplit = recipient.Split('@');
                            string strDomain = arrSplit[1];
                            bool bIsHybrid = false;
                            long nCustomerID = -1;
                            // One database lookup per recipient; nothing is cached between
                            // recipients.
                            fnCheckHybridUser(strDomain, connectionMain, out bIsHybrid, out nCustomerID);
                            if (!bIsHybrid)
                            {
                                // Local delivery covers non-hybrid domains, including those with
                                // no row in domains, since the lookup then reports false.
                                List<GWAEntry> lstGWAREC = readInbox(recipient, strDataPath);
                                if (lstGWAREC != null)
                                {
                                    GWAEntry sampleREC = lstGWAREC.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                                    if (sampleREC == null)
                                    {
                                        lstGWAREC.Add(entry);
                                        fnUpdateContactsCache(recipient, strDataPath, entry.Recipients);
                                        Utility.fnCheckDirectory(strDataPath + recipient);
                                        string strInbox = strDataPath + recipient + "\\inbox.dat";
                                        bReturn = writeListToFile(strInbox, lstGWAREC);
                                    }
                                }
                            }
                            else
                            {
                                string strUrl = "";
                                // Hybrid recipient: fetch the account's hybrid point URL, left
                                // empty when no configuration row exists.
                                string strCoporateConfigurationSelectQry = "SELECT * FROM onsite_configuration WHERE user_master_id=@user_master_id";
                                MySqlCommand commandCoporateConfigurarion = new MySqlCommand(strCoporateConfigurationSelectQry, connectionMain);
                                commandCoporateConfigurarion.Parameters.AddWithValue("@user_master_id", nCustomerID);
                                MySqlDataReader readerCoporateConfigurarion= commandCoporateConfigurarion.ExecuteReader();
                                if (readerCoporateConfigurarion.Read())
                                {
                                    strUrl = readerCoporateConfigurarion["hybrid_point_url"].ToString();
                                }
                                // Closing the reader frees connectionMain for the next recipient's
                                // lookup.
                                if (readerCoporateConfigurarion != null)
                                {
                                    readerCoporateConfigurarion.Close();
                                    readerCoporateConfigurarion = null;
                                }
                                // The entry's XML is Base64-encoded for the gwaentry column, and
                                // every new row starts with status 0.
                                string entrystring = KHelperFunctions.KHelper.fnConvertToBase64(entry.getXML());
                                strCoporateConfigurationSelectQry = "INSERT INTO `domain_uploads` (`domain`, `gwaentry`, `email`, `status`, `hybrid_point_url`) VALUES ( @domain, @gwaentry, @email, @status, @hybrid_point_url);";
                                MySqlCommand commandmailingDB = new MySqlCommand(strCoporateConfigurationSelectQry, connectionMailDB);
                                commandmailingDB.Parameters.AddWithValue("@domain", strDomain);
                                commandmailingDB.Parameters.AddWithValue("@gwaentry", entrystring);
                                commandmailingDB.Parameters.AddWithValue("@email", recipient);
                                commandmailingDB.Parameters.AddWithValue("@status", 0);
                                commandmailingDB.Parameters.AddWithValue("@hybrid_point_url", strUrl);
                                // Each call inserts one new row per hybrid recipient.
                                commandmailingDB.ExecuteNonQuery();
                                // A queued row counts as success regardless of earlier results,
                                // and the recipient's local inbox and contacts are not touched.
                                bReturn = true;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                bReturn = false;
                strError = ex.Message;
            }

            return bReturn;
        }

        /// <summary>
        /// Appends entry, after cloud path normalisation against strSender, to email.dat in
        /// stremail's folder. Because writeListToFile only refreshes statistics for inbox and sent
        /// files, this list leaves statistics.dat alone. When the existing file cannot be read the
        /// method returns false and creates an empty list file only if none exists yet.
        /// </summary>
        public bool writeGWAEntryOnGDPR(string strSender, string stremail, GWAEntry entry, string strDataPath)
        {
            bool bReturn = true;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                Utility.fnCheckDirectory(strDataPath);
                GWAEntry tmpEntry = entry;
                //S3 normalization Start
                if (tmpEntry.strType.Equals("cloud", StringComparison.OrdinalIgnoreCase))
                {
                    string s3Path = tmpEntry.strPath;
                    if (!s3Path.StartsWith(strSender, StringComparison.OrdinalIgnoreCase))
                    {
                        string s3KeyName = tmpEntry.gxkid;
                        s3Path = strSender.Trim().ToLower() + "/Emails/" + s3KeyName + ".gxk";
                        tmpEntry.strPath = s3Path;
                    }
                }
                //S3 normalization End
                strError = "";
                // The path check runs before the mailbox folder is passed to
                // Utility.fnCheckDirectory, so a rejected address never reaches it.
                fnCheckMailboxPath(strDataPath, stremail);
                Utility.fnCheckDirectory(strDataPath + stremail);
                string strInbox = strDataPath + stremail + "\\email.dat";
                List<GWAEntry> lstGWA = readGDPRItems(stremail, strDataPath);
                if (lstGWA != null)
                {
                    GWAEntry sampleGWA = lstGWA.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                    if (sampleGWA == null)
                    {
                        // No contacts update happens for this list.
                        lstGWA.Add(entry);
                        writeListToFile(strInbox, lstGWA);
                    }
                }
                else
                {
                    // The path check has already passed, so a null here comes from reading or
                    // decrypting an existing file; that file is left as it is.
                    bReturn = false;
                    if (!System.IO.File.Exists(strInbox))
                    {
                        lstGWA = new List<GWAEntry>();
                        writeListToFile(strInbox, lstGWA);
                    }
                }
            }
            catch (Exception ex)
            {
                bReturn = false;
                strError = ex.Message;
            }
            return bReturn;
        }

        /// <summary>
        /// Loads email.dat for strEmail and returns its entries newest first, with the same null,
        /// empty-list and ordering rules as readSentItems; no read flags or path rewriting are
        /// applied.
        /// </summary>
        public System.Collections.Generic.List<GWAEntry> readGDPRItems(string strEmail, string strDataPath)
        {
            System.Collections.Generic.List<GWAEntry> lstGWAEntries = null;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strFilePath = strDataPath + strEmail + "\\email.dat";

                if (System.IO.File.Exists(strFilePath))
                {
                    string strFileData = System.IO.File.ReadAllText(strFilePath);
                    string strDecrFileData = "";
                    SymmIOS.Decrypt(strFileData, KSecure.Constants.IOSEXCHANGE, ref strDecrFileData);
                    lstGWAEntries = new List<GWAEntry>();
                    XmlDocument dModel = null;
                    dModel = new XmlDocument();
                    dModel.LoadXml(strDecrFileData);
                    XmlNode FileverElement = dModel.DocumentElement;
                    if (null != FileverElement)
                    {
                        XmlNode itemNode = null;
                        XmlNode gwalist = dModel.SelectSingleNode("//gwalist");
                        for (int i = 0; i < gwalist.ChildNodes.Count; i++)
                        {
                            itemNode = gwalist.ChildNodes[i];
                            if (itemNode != null)
                            {
                                string strItemXML = itemNode.OuterXml;
                                GWAEntry gwa = new GWAEntry();
                                gwa.setXML(strItemXML);
                                bool bInserted = false;
                                if (lstGWAEntries.Count > 0)
                                {
                                    for (int j = 0; j < lstGWAEntries.Count; j++)
                                    {
                                        if (gwa.DateCreated > lstGWAEntries[j].DateCreated)
                                        {
                                            lstGWAEntries.Insert(j, gwa);
                                            bInserted = true;
                                            break;
                                        }
                                    }
                                }
                                if (!bInserted)
                                {
                                    lstGWAEntries.Add(gwa);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lstGWAEntries = new List<GWAEntry>();
                    strError = "Sent Items file for " + strEmail + "does not exists, Path:" + strFilePath;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            return lstGWAEntries;
        }

        /**
         * Authorise Data Distribution funcitons starts here 
         */
        public bool writeAddEntry(string strEmail, ADDEntry entry, string strDataPath)
        {
            // Adds entry to add.dat in strEmail's folder unless an item with the same gxkid,
            // ignoring case, is present. Returns the write result, or true when the entry was
            // already there.
            bool bReturn = true;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                Utility.fnCheckDirectory(strDataPath);
                Utility.fnCheckDirectory(strDataPath + strEmail);
                strError = "";
                List<ADDEntry> lstADD = readADDEntry(strEmail, strDataPath);
                if (lstADD != null)
                {
                    ADDEntry sampleADD = lstADD.Find(x => x.gxkid.Equals(entry.gxkid, StringComparison.OrdinalIgnoreCase));
                    if (sampleADD == null)
                    {
                        lstADD.Add(entry);
                        string strInbox = strDataPath + strEmail + "\\add.dat";
                        bReturn = writeADDListToFile(strInbox, lstADD);
                    }
                }
            }
            catch (Exception ex)
            {
                bReturn = false;
                strError = ex.Message;
            }
            return bReturn;
        }
        /// <summary>
        /// Same encrypted XML format as writeListToFile, but with an addlist root and no statistics
        /// update.
        /// </summary>
        private bool writeADDListToFile(string strPath, System.Collections.Generic.List<ADDEntry> addEntries)
        {
            bool bReturn = true;
            try
            {
                string strFileData = "<addlist>";
                for (int i = 0; i < addEntries.Count; i++)
                {
                    ADDEntry entry = addEntries[i];
                    strFileData += entry.getXML();
                }
                strFileData += "</addlist>";
                string strEncryptedData = SymmIOS.Encrypt(strFileData, Constants.IOSEXCHANGE);
                System.IO.File.WriteAllText(strPath, strEncryptedData);
            }
            catch (Exception ex)
            {
                bReturn = false;
                strError = ex.Message;
            }
            return bReturn;
        }
        /// <summary>
        /// Reads add.dat with the same decrypt, parse and newest-first insertion as readSentItems.
        /// Returns null on a failed path check, read or decryption, and an empty list with strError
        /// set when the file is missing.
        /// </summary>
        public System.Collections.Generic.List<ADDEntry> readADDEntry(string strEmail, string strDataPath)
        {
            System.Collections.Generic.List<ADDEntry> lstADDEntries = null;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strFilePath = strDataPath + strEmail + "\\add.dat";

                if (System.IO.File.Exists(strFilePath))
                {
                    string strFileData = System.IO.File.ReadAllText(strFilePath);
                    string strDecrFileData = "";
                    SymmIOS.Decrypt(strFileData, KSecure.Constants.IOSEXCHANGE, ref strDecrFileData);
                    lstADDEntries = new List<ADDEntry>();
                    XmlDocument dModel = null;
                    dModel = new XmlDocument();
                    dModel.LoadXml(strDecrFileData);
                    XmlNode FileverElement = dModel.DocumentElement;
                    if (null != FileverElement)
                    {
                        XmlNode itemNode = null;
                        XmlNode addlist = dModel.SelectSingleNode("//addlist");
                        for (int i = 0; i < addlist.ChildNodes.Count; i++)
                        {
                            itemNode = addlist.ChildNodes[i];
                            if (itemNode != null)
                            {
                                string strItemXML = itemNode.OuterXml;
                                ADDEntry gwa = new ADDEntry();
                                gwa.setXML(strItemXML);
                                bool bInserted = false;
                                if (lstADDEntries.Count > 0)
                                {
                                    for (int j = 0; j < lstADDEntries.Count; j++)
                                    {
                                        // Newest first by DateCreated; equal dates keep file
                                        // order.
                                        if (gwa.DateCreated > lstADDEntries[j].DateCreated)
                                        {
                                            lstADDEntries.Insert(j, gwa);
                                            bInserted = true;
                                            break;
                                        }
                                    }
                                }
                                if (!bInserted)
                                {
                                    lstADDEntries.Add(gwa);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lstADDEntries = new List<ADDEntry>();
                    strError = "Authorised Data Distribution file for " + strEmail + "does not exists, Path:" + strFilePath;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            return lstADDEntries;
        }
        /**
         * Authorise Data Distribution funcitons ends here 
         */

        public System.Collections.Generic.List<GWAEntry> readGDPREmail(string strEmail, string strDataPath)
        {
            // Inbox-style reader for email.dat: unlike readGDPRItems it applies read flags from
            // statistics.dat, rewrites cloud paths to the sender-based key and drops empty-From
            // entries on the append path, as readInbox does.
            System.Collections.Generic.List<GWAEntry> lstGWAEntries = null;
            try
            {
                if (!strDataPath.EndsWith("\\"))
                {
                    strDataPath += "\\";
                }
                fnCheckMailboxPath(strDataPath, strEmail);
                string strFilePath = strDataPath + strEmail + "\\email.dat";
                // bDoNotCreate true keeps a missing statistics file from being rebuilt here.
                Statistics st = this.fnGetStatistics(strEmail, strDataPath, true);
                if (System.IO.File.Exists(strFilePath))
                {
                    string strFileData = System.IO.File.ReadAllText(strFilePath);
                    string strDecrFileData = "";
                    SymmIOS.Decrypt(strFileData, KSecure.Constants.IOSEXCHANGE, ref strDecrFileData);
                    lstGWAEntries = new List<GWAEntry>();
                    XmlDocument dModel = null;
                    dModel = new XmlDocument();
                    dModel.LoadXml(strDecrFileData);
                    XmlNode FileverElement = dModel.DocumentElement;
                    if (null != FileverElement)
                    {
                        XmlNode itemNode = null;
                        XmlNode gwalist = dModel.SelectSingleNode("//gwalist");
                        for (int i = 0; i < gwalist.ChildNodes.Count; i++)
                        {
                            itemNode = gwalist.ChildNodes[i];
                            if (itemNode != null)
                            {
                                string strItemXML = itemNode.OuterXml;
                                GWAEntry gwa = new GWAEntry();
                                gwa.setXML(strItemXML);
                                if (st != null)
                                {
                                    // Read ids come from the same statistics.dat that readInbox
                                    // uses, so an id marked read for the inbox shows as read here
                                    // too.
                                    if (st.lstReadGXK.Contains(gwa.gxkid, StringComparer.OrdinalIgnoreCase))
                                    {
                                        gwa.bRead = true;
                                    }
                                }
                                bool bInserted = false;
                                //S3 normalization Start
                                if (gwa.strType.Equals("cloud", StringComparison.OrdinalIgnoreCase))
                                {
                                    string s3Path = gwa.strPath;
                                    string sender = gwa.From;
                                    if (!s3Path.StartsWith(sender, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string s3KeyName = gwa.gxkid;
                                        s3Path = sender.Trim().ToLower() + "/Emails/" + s3KeyName + ".gxk";
                                        gwa.strPath = s3Path;
                                    }
                                }
                                //S3 normalization End
                                if (lstGWAEntries.Count > 0)
                                {
                                    for (int j = 0; j < lstGWAEntries.Count; j++)
                                    {
                                        if (gwa.DateCreated > lstGWAEntries[j].DateCreated)
                                        {
                                            lstGWAEntries.Insert(j, gwa);
                                            bInserted = true;
                                            break;
                                        }
                                    }
                                }
                                if (!bInserted && !string.IsNullOrEmpty(gwa.From))
                                {
                                    lstGWAEntries.Add(gwa);
                                }
                            }
                        }
                    }
                }
                else
                {
                    lstGWAEntries = new List<GWAEntry>();
                    strError = "Inbox file for " + strEmail + "does not exists, Path:" + strFilePath;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
            }
            return lstGWAEntries;
        }

    }
}
