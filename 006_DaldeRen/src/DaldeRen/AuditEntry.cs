/*
 * Holds one audit record as strings, a timestamp and a flag, and turns it into flat XML and back.
 * getXML writes every field as a CDATA child of a parameters element in a fixed order.
 * getParametersXML encrypts that whole text with SymmIOS under Constants.IOSEXCHANGE and wraps the
 * result in another parameters element. setXML reads the unencrypted form and matches children by
 * element name, so it takes getXML output but finds nothing to set in the encrypted wrapper. The
 * fields are the only shared state, and setXML changes only those whose element carries text.
 */
using System;
using System.Xml;

using KSecure;

namespace DaldeRen
{
    public class AuditEntry
    {
        private string m_strOwner;
        private string m_strAction;
        private string m_strAgent;
        private string m_strRecipients;
        private string m_strSecuredObject;
        private string m_strDetails;
        private string m_strOldVal;
        private string m_strNewVal;
        private string m_strAffectedIdentity;
        /// <summary>
        /// Starts at DateTime.MinValue, so an entry whose time was never set serializes that
        /// minimum value in the getXML time format rather than an empty value.
        /// </summary>
        private DateTime m_dtTime;
        /// <summary>
        /// Serialized under the element name LOGTOSQL, and setXML reads it back from that same
        /// name.
        /// </summary>
        private bool m_bLogToDB;
        private string m_strLoggedinUser;

        public string Owner
        {
            get { return m_strOwner; }
            set { m_strOwner = value; }
        }
        public string Action
        {
            get { return m_strAction; }
            set { m_strAction = value; }
        }

        public string Agent
        {
            get { return m_strAgent; }
            set { m_strAgent = value; }
        }

        public string Recipients
        {
            get { return m_strRecipients; }
            set { m_strRecipients = value; }
        }

        public string SecuredObject
        {
            get { return m_strSecuredObject; }
            set { m_strSecuredObject = value; }
        }

        public string Details
        {
            get { return m_strDetails; }
            set { m_strDetails = value; }
        }

        public string OldValue
        {
            get { return m_strOldVal; }
            set { m_strOldVal = value; }
        }

        public string NewValue
        {
            get { return m_strNewVal; }
            set { m_strNewVal = value; }
        }

        public string AffectedIdentity
        {
            get { return m_strAffectedIdentity; }
            set { m_strAffectedIdentity = value; }
        }

        public DateTime AuditDateTime
        {
            get { return m_dtTime; }
            set { m_dtTime = value; }
        }

        public bool LogToDB
        {
            get { return m_bLogToDB; }
            set { m_bLogToDB = value; }
        }

        public string LoggedinUser
        {
            get { return m_strLoggedinUser; }
            set { m_strLoggedinUser = value; }
        }

        /// <summary>
        /// Every string starts empty, so a fresh entry's XML has empty CDATA sections instead of
        /// missing elements; setXML later overwrites only what its input supplies.
        /// </summary>
        public AuditEntry()
        {
            m_strOwner = "";
            m_strLoggedinUser = "";
            m_strAction = "";
            m_strAgent = "";
            m_strRecipients = "";
            m_strSecuredObject = "";
            m_strDetails = "";
            m_strOldVal = "";
            m_strNewVal = "";
            m_strAffectedIdentity = "";
            m_dtTime = DateTime.MinValue;
            m_bLogToDB = false;
        }

        /// <summary>
        /// Builds the XML by plain concatenation with no escaping; the CDATA sections let
        /// characters such as &lt; and &amp; pass through unchanged. setXML matches children by
        /// name, so reordering the elements here does not affect reading them back.
        /// </summary>
        public string getXML()
        {
            string strXML = "";
            try
            {
                // 24-hour pattern with seconds and no fractions or zone, the same pattern setXML
                // parses; for example 2:05:09 PM is written as 14:05:09 after the date part, and
                // any fractional seconds are dropped.
                string strTime = m_dtTime.ToString("yyyy-MM-dd HH:mm:ss");
                // bool.ToString yields True or False, which Convert.ToBoolean in setXML accepts.
                string strLogToDB = m_bLogToDB.ToString();

                strXML = "<parameters>";
                strXML = strXML + "<OWNERIDENTITY><![CDATA[" + m_strOwner + "]]></OWNERIDENTITY>";
                strXML = strXML + "<LOGGEDINUSER><![CDATA[" + m_strLoggedinUser + "]]></LOGGEDINUSER>";
                strXML = strXML + "<ACTION><![CDATA[" + m_strAction + "]]></ACTION>";
                strXML = strXML + "<AGENT><![CDATA[" + m_strAgent + "]]></AGENT>";
                strXML = strXML + "<RECIPIENTS><![CDATA[" + m_strRecipients + "]]></RECIPIENTS>";
                strXML = strXML + "<SECUREDOBJECT><![CDATA[" + m_strSecuredObject + "]]></SECUREDOBJECT>";
                strXML = strXML + "<DETAILS><![CDATA[" + m_strDetails + "]]></DETAILS>";
                strXML = strXML + "<OLDVALUE><![CDATA[" + m_strOldVal + "]]></OLDVALUE>";
                strXML = strXML + "<NEWVALUE><![CDATA[" + m_strNewVal + "]]></NEWVALUE>";
                strXML = strXML + "<AFFECTEDIDENTITY><![CDATA[" + m_strAffectedIdentity + "]]></AFFECTEDIDENTITY>";
                strXML = strXML + "<DATETIME><![CDATA[" + strTime + "]]></DATETIME>";
                strXML = strXML + "<LOGTOSQL><![CDATA[" + strLogToDB + "]]></LOGTOSQL>";
                strXML = strXML + "</parameters>";
            }
            catch (Exception /* excp */)
            {
            }

            return strXML;
        }

        /// <summary>
        /// Encrypts the complete getXML text rather than individual fields, then wraps it in a
        /// second parameters element. If the encryption throws, the exception is swallowed and an
        /// empty string is returned.
        /// </summary>
        public string getParametersXML()
        {
            string strXML = "";
            try
            {
                string strText = this.getXML();
                strXML = "<parameters>" + SymmIOS.Encrypt(strText, Constants.IOSEXCHANGE) + "</parameters>";
            }
            catch (Exception /* excp */)
            {
            }

            return strXML;
        }

        /// <summary>
        /// Returns false only when loading or walking the XML throws, for example on empty or
        /// malformed input; unknown elements and unparsable date or boolean values still leave the
        /// result true.
        /// </summary>
        public bool setXML(string strXML)
        {
            bool bRet = true;

            try
            {
                XmlDocument xDoc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external resources such as a
                // referenced DTD.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(strXML);

                // The root element's name is not checked. Only its direct children are read, and
                // nodes whose names match no case, including text and comment nodes, are skipped.
                if (xDoc.DocumentElement.ChildNodes != null)
                {
                    for (int nIndex = 0; nIndex < xDoc.DocumentElement.ChildNodes.Count; nIndex++)
                    {
                        XmlNode xNode = xDoc.DocumentElement.ChildNodes[nIndex];

                        string strNodeValue = xNode.InnerText;
                        // An empty element leaves the current value in place, so setXML cannot
                        // clear a field to an empty string, and an empty DATETIME does not reset
                        // the time.
                        if (string.IsNullOrEmpty(strNodeValue) == false)
                        {
                            // Names are compared case-sensitively; if an element repeats, the last
                            // non-empty one wins.
                            switch (xNode.Name)
                            {
                                case "LOGGEDINUSER":
                                    {
                                        this.m_strLoggedinUser = xNode.InnerText;
                                        break;
                                    }
                                case "OWNERIDENTITY":
                                    {
                                        this.m_strOwner = xNode.InnerText;
                                        break;
                                    }
                                case "ACTION":
                                    {
                                        this.m_strAction = xNode.InnerText;
                                        break;
                                    }
                                case "AGENT":
                                    {
                                        this.m_strAgent = xNode.InnerText;
                                        break;
                                    }
                                case "RECIPIENTS":
                                    {
                                        this.m_strRecipients = xNode.InnerText;
                                        break;
                                    }
                                case "SECUREDOBJECT":
                                    {
                                        this.m_strSecuredObject = xNode.InnerText;
                                        break;
                                    }
                                case "DETAILS":
                                    {
                                        this.m_strDetails = xNode.InnerText;
                                        break;
                                    }
                                case "OLDVALUE":
                                    {
                                        this.m_strOldVal = xNode.InnerText;
                                        break;
                                    }
                                case "NEWVALUE":
                                    {
                                        this.m_strNewVal = xNode.InnerText;
                                        break;
                                    }
                                case "AFFECTEDIDENTITY":
                                    {
                                        this.m_strAffectedIdentity = xNode.InnerText;
                                        break;
                                    }
                                case "DATETIME":
                                    {
                                        // The DateTime.Now seed is overwritten by TryParseExact
                                        // either way. On a parse failure the stored time stays as
                                        // it was. The null provider means the current culture is
                                        // used.
                                        DateTime dtTime = DateTime.Now;
                                        if (DateTime.TryParseExact(xNode.InnerText, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out dtTime))
                                        {
                                            this.m_dtTime = dtTime;
                                        }
                                        break;
                                    }
                                case "LOGTOSQL":
                                    {
                                        // Text other than True or False in any case makes
                                        // Convert.ToBoolean throw. The exception is swallowed
                                        // here, so the remaining elements are still read and the
                                        // previous flag is kept.
                                        try
                                        {
                                            this.m_bLogToDB = Convert.ToBoolean(xNode.InnerText);
                                        }
                                        catch (Exception /*excp*/)
                                        {
                                            //do nothing
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception /* excp */)
            {
                bRet = false;
            }

            return bRet;
        }
    }
}
