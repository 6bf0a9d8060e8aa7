/*
 * Defines mailbox record types that turn themselves into small XML fragments by hand and read them
 * back, plus a holder for counters and lists. GWAEntry and ADDEntry each pair getXML, which joins
 * element strings in a fixed order, with setXML, which loads such a string into an XmlDocument and
 * copies recognised child elements onto the object's fields. Dates travel in a dd/MM/yyyy HH:mm
 * pattern, so a value read back has lost its seconds. setXML only overwrites fields whose elements
 * are present, so filling a reused object can keep older values that a fresh object would not
 * have. Statistics starts with every count at zero and every list empty.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace MailboxManager
{
    /// <summary>
    /// A message entry: getXML and setXML carry every field except bRead, so bRead keeps whatever
    /// value it had before setXML ran.
    /// </summary>
    [Serializable()]
    public class GWAEntry
    {
        public string From;        
        public string Recipients;        
        public DateTime DateCreated;
        public string Subject;
        public string gxkid;
        public string strPath;
        public string strType;
        public bool bRead;
        public bool bRevoked;
        public GWAEntry()
        {
            bRead = false;
            bRevoked = false;
        }

        /// <summary>
        /// Free-text fields (from, recpts, sub) go inside CDATA sections, while gxkid, path and
        /// type are entity-escaped instead.
        /// </summary>
        public string getXML()
        {
            string strXml = "";
            try
            {
                strXml = "<gwaentry>";
                strXml = strXml + "<from><![CDATA[" + From + "]]></from>";
                strXml = strXml + "<recpts><![CDATA[" + Recipients + "]]></recpts>";
                // Seconds and finer parts are dropped, so a creation time of 14:05:37 is written
                // as 14:05. The slash in the pattern becomes the current culture's date separator.
                strXml = strXml + "<dt>" + DateCreated.ToString("dd/MM/yyyy HH:mm") + "</dt>";
                strXml = strXml + "<sub><![CDATA[" + Subject + "]]></sub>";
                strXml = strXml + "<gxkid>" + System.Security.SecurityElement.Escape(gxkid) + "</gxkid>";
                strXml = strXml + "<path>" + System.Security.SecurityElement.Escape(strPath) + "</path>";
                strXml = strXml + "<type>" + System.Security.SecurityElement.Escape(strType) + "</type>";
                // bool.ToString gives True or False, which Convert.ToBoolean in setXML reads back.
                strXml = strXml + "<revoked>" + bRevoked.ToString() + "</revoked>";
                strXml = strXml + "</gwaentry>";
            }
            catch (Exception ex)
            {
            }
            return strXml;
        }

        /// <summary>
        /// Copies values from the root's direct children onto this object, matching each child by
        /// element name. Unknown elements are ignored, and fields whose elements are absent stay
        /// unchanged. The method returns false when an exception reaches the outer catch, most
        /// plainly when LoadXml rejects the text.
        /// </summary>
        public bool setXML(string strXML)
        {
            bool bSuccess = true;

            XmlDocument xmlDoc = null;

            try
            {
                xmlDoc = new XmlDocument();
                // With no resolver, external resources such as DTDs or external entities are not
                // fetched while the text is loaded.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strXML);

                XmlNode node = xmlDoc.DocumentElement;

                if (node != null && node != null)
                {
                    XmlNode node1 = null;

                    // Only direct children are visited, and text or comment nodes match none of
                    // the names below.
                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        node1 = node.ChildNodes[i];

                        if (node1 != null)
                        {
                            if (node1.Name == "from")
                            {
                                From = node1.InnerText;
                            }
                            // An empty recpts element keeps the previous Recipients, whereas an
                            // empty from or sub sets its field to an empty string.
                            if (node1.Name == "recpts" && node1.InnerText.Length > 0)
                            {
                                Recipients = node1.InnerText;
                            }
                            if (node1.Name == "dt" && node1.InnerText.Length > 0)
                            {
                                string strDt = node1.InnerText;
                                DateTime dt = DateTime.MinValue;
                                // The text must match the exact pattern getXML writes, read with
                                // the current culture because the provider is null. A single-digit
                                // day or a missing time fails here and leaves DateCreated
                                // unchanged.
                                if (DateTime.TryParseExact(strDt, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
                                {
                                    DateCreated = dt;
                                }
                            }
                            if (node1.Name == "gxkid")
                            {
                                gxkid = node1.InnerText;
                            }
                            if (node1.Name == "sub")
                            {
                                Subject = node1.InnerText;
                            }
                            if (node1.Name == "path")
                            {
                                strPath = node1.InnerText;
                            }
                            if (node1.Name == "type")
                            {
                                strType = node1.InnerText;
                            }
                            if (node1.Name == "revoked" && !String.IsNullOrEmpty(node1.InnerText))
                            {
                                try
                                {
                                    // Accepts True or False in any letter case. Other text throws,
                                    // is caught just below, and keeps the earlier bRevoked without
                                    // making the whole call return false.
                                    bRevoked = Convert.ToBoolean(node1.InnerText);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
            }

            return bSuccess;
        }
    }

    /// <summary>
    /// On construction every count is zero and every list is empty, so callers can add to the lists
    /// without null checks.
    /// </summary>
    [Serializable()]
    public class Statistics
    {
        public int nTotalInboxEmails { get; set; }
        public int nTotalSentItemsEmails { get; set; }
        public int nNewInboxEmails { get; set; }
        public List<GWAEntry> lstTop5NewEmails { get; set; }
        public List<string> lstReadGXK { get; set; }
        public List<string> lstNotifiedGXK { get; set; }

        public Statistics()
        {
            nTotalInboxEmails = 0;
            nNewInboxEmails = 0;
            nTotalSentItemsEmails = 0;
            lstReadGXK = new List<string>();
            lstTop5NewEmails = new List<GWAEntry>();
            lstNotifiedGXK = new List<string>();
        }
    }

    /// <summary>
    /// Settings for an item keyed by gxkid, with an owner and a validity window. Its XML uses the
    /// same hand-built pattern and minute-precision dates as GWAEntry.
    /// </summary>
    [Serializable()]
    public class ADDEntry
    {
        public string gxkid { get; set; }
        public int isForwardBlocked { get; set; }
        public string originalOwner { get; set; }
        public DateTime DateCreated;
        public DateTime validfrom { get; set; }
        public DateTime validtill { get; set; }

        /// <summary>
        /// Nothing here is wrapped in CDATA: gxkid and originalowner are entity-escaped, and the
        /// three dates share one pattern.
        /// </summary>
        public string getXML()
        {
            string strXml = "";
            try
            {
                strXml = "<addentry>";
                strXml = strXml + "<gxkid>" + System.Security.SecurityElement.Escape(gxkid) + "</gxkid>";
                // The integer is written as plain decimal text, which setXML converts back.
                strXml = strXml + "<isforwardblocked>" + isForwardBlocked + "</isforwardblocked>";
                strXml = strXml + "<originalowner>" + System.Security.SecurityElement.Escape(originalOwner) + "</originalowner>";
                strXml = strXml + "<dt>" + DateCreated.ToString("dd/MM/yyyy HH:mm") + "</dt>";
                strXml = strXml + "<validfrom>" + validfrom.ToString("dd/MM/yyyy HH:mm") + "</validfrom>";
                strXml = strXml + "<validtill>" + validtill.ToString("dd/MM/yyyy HH:mm") + "</validtill>";
                strXml = strXml + "</addentry>";
            }
            catch (Exception ex)
            {
            }
            return strXml;
        }

        /// <summary>
        /// Matches children by name as GWAEntry.setXML does. Missing elements leave fields
        /// unchanged, and the method returns false only when an exception reaches the outer catch.
        /// </summary>
        public bool setXML(string strXML)
        {
            bool bSuccess = true;

            XmlDocument xmlDoc = null;

            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strXML);

                XmlNode node = xmlDoc.DocumentElement;

                if (node != null && node != null)
                {
                    XmlNode node1 = null;

                    for (int i = 0; i < node.ChildNodes.Count; i++)
                    {
                        node1 = node.ChildNodes[i];

                        if (node1 != null)
                        {
                            // gxkid is taken even when its element is empty, unlike the date
                            // elements below.
                            if (node1.Name == "gxkid")
                            {
                                gxkid = node1.InnerText;
                            }
                            if (node1.Name == "isforwardblocked")
                            {
                                try
                                {
                                    // The text passes through a 16-bit conversion: text of 1
                                    // yields 1, while non-numeric text or a value above 32767
                                    // throws. That exception is caught just below and keeps the
                                    // previous isForwardBlocked.
                                    isForwardBlocked = Convert.ToInt16(node1.InnerText);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                            // An empty originalowner element sets originalOwner to an empty
                            // string.
                            if (node1.Name == "originalowner")
                            {
                                originalOwner = node1.InnerText;
                            }
                            // DateCreated changes only when the text is non-empty and parses
                            // exactly. Otherwise the earlier value stays, which on a new object is
                            // DateTime.MinValue.
                            if (node1.Name == "dt" && node1.InnerText.Length > 0)
                            {
                                string strDt = node1.InnerText;
                                DateTime dt = DateTime.MinValue;
                                if (DateTime.TryParseExact(strDt, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
                                {
                                    DateCreated = dt;
                                }
                            }
                            // validfrom follows the same rule as dt, so text with seconds or
                            // another layout leaves the previous value in place.
                            if (node1.Name == "validfrom" && node1.InnerText.Length > 0)
                            {
                                string strDt = node1.InnerText;
                                DateTime dt = DateTime.MinValue;
                                if (DateTime.TryParseExact(strDt, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
                                {
                                    validfrom = dt;
                                }
                            }
                            // validtill is parsed independently of validfrom, and nothing here
                            // checks that it falls after validfrom.
                            if (node1.Name == "validtill" && node1.InnerText.Length > 0)
                            {
                                string strDt = node1.InnerText;
                                DateTime dt = DateTime.MinValue;
                                if (DateTime.TryParseExact(strDt, "dd/MM/yyyy HH:mm", null, System.Globalization.DateTimeStyles.None, out dt))
                                {
                                    validtill = dt;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when loading fails, and then none of the fields above has been touched,
                // because LoadXml runs before any assignment.
                bSuccess = false;
            }

            return bSuccess;
        }
    }
}
