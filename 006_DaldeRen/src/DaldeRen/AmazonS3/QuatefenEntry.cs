/*
 * Holds the metadata for one stored object: its key, path, size, MD5 text, timestamps, share
 * details and local flags. getXML writes part of that state as a flat XML fragment and setXML
 * reads the same tags back into an existing instance. The key, size, MD5, the two timestamps and
 * the share details survive that round trip; the path, status and the updated, shared-for-me and
 * sub-folder flags do not. Timestamps travel as Windows file-time tick counts in UTC, and an unset
 * timestamp (DateTime.MinValue) is simply left out.
 */
using System;

namespace DaldeRen.AmazonS3
{
    public class QuatefenEntry
    {
        /// <summary>
        /// Starts as an empty string rather than null, so getXML can build its text before any key
        /// has been set.
        /// </summary>
        private string entryKey = "";
        private string entryPath = "";
        private DateTime
            lastModified;

        private bool
            isFolder;

        private long
            size;

        private string
            md5 = "";

        /// <summary>
        /// A new instance counts as updated. setXML never touches this flag, so it keeps whatever
        /// value it had before the load.
        /// </summary>
        private bool
            bUpdated = true;

        private bool
            bIsSharedForMe;

        private string
            strStatus = "";

        private SelsaLin.AmazonS3.SharedInfo
            sharedInfo;

        private DateTime
            serverTimeStamp;

        private bool
            containsSubFolder;

        public string EntryKey
        {
            set
            {
                this.entryKey = value;
                // The folder flag is derived from the key: "docs/" gives true and "docs/a.txt"
                // gives false. Setting a null key throws from EndsWith. Any value set earlier
                // through IsFolder is overwritten here.
                this.isFolder = this.entryKey.EndsWith("/");
            }
            get
            {
                return this.entryKey;
            }
        }

        public string EntryPath
        {
            set
            {
                this.entryPath = value;
            }
            get
            {
                return this.entryPath;
            }
        }

        public DateTime LastModified
        {
            set
            {
                this.lastModified = value;
            }
            get
            {
                return this.lastModified;
            }
        }

        public bool IsFolder
        {
            // Setting the flag directly is possible, but the next EntryKey assignment recomputes
            // it.
            set
            {
                this.isFolder = value;
            }
            get
            {
                return this.isFolder;
            }
        }

        public long Size
        {
            set
            {
                this.size = value;
            }
            get
            {
                return this.size;
            }
        }

        public string MD5
        {
            set
            {
                this.md5 = value;
            }
            get
            {
                return this.md5;
            }
        }

        public bool Updated
        {
            set
            {
                this.bUpdated = value;
            }
            get
            {
                return this.bUpdated;
            }
        }

        public bool IsSharedForMe
        {
            set
            {
                this.bIsSharedForMe = value;
            }
            get
            {
                return this.bIsSharedForMe;
            }
        }

        public string Status
        {
            set
            {
                this.strStatus = value;
            }
            get
            {
                return this.strStatus;
            }
        }

        public SelsaLin.AmazonS3.SharedInfo QuatefenSharedInfo
        {
            set
            {
                this.sharedInfo = value;
            }
            get
            {
                return this.sharedInfo;
            }
        }

        public DateTime ServerTimeStamp
        {
            set
            {
                this.serverTimeStamp = value;
            }
            get
            {
                return this.serverTimeStamp;
            }
        }

        public bool ContainsSubFolder
        {
            set
            {
                this.containsSubFolder = value;
            }
            get
            {
                return this.containsSubFolder;
            }
        }

        public string getXML()
        {
            string strXML = "";

            try
            {
                // The key and MD5 go inside CDATA sections, so characters such as & or < need no
                // escaping. The lastmodified tag is written only once a real time has been set.
                strXML = strXML + "<quatefenentry>" +
                        "<entrykey><![CDATA[" + this.entryKey + "]]></entrykey>" +
                        (this.lastModified != DateTime.MinValue ? "<lastmodified>" + this.lastModified.ToFileTimeUtc().ToString() + "</lastmodified>" : "") +
                        "<size>" + this.size.ToString() + "</size>" +
                        "<md5><![CDATA[" + this.md5 + "]]></md5>";

                // An unset server timestamp is left out, and setXML then leaves that field as it
                // is.
                if (this.serverTimeStamp != DateTime.MinValue)
                {
                    strXML = strXML + "<servertimestamp>" + this.serverTimeStamp.ToFileTimeUtc().ToString() + "</servertimestamp>";
                }

                if (this.sharedInfo != null)
                {
                    // The share details travel as SharedInfo's own string form; setXML rebuilds
                    // them through setString.
                    strXML = strXML + "<sharedinfo><![CDATA[" + this.sharedInfo.getString() + "]]></sharedinfo>";
                }

                strXML = strXML + "</quatefenentry>";
            }
            catch (Exception)
            { }

            return strXML;
        }

        public void setXML(string strXML)
        {
            System.Xml.XmlDocument xmlDoc = null;

            try
            {
                xmlDoc = new System.Xml.XmlDocument();
                // Clearing the resolver stops LoadXml from fetching external DTDs or entities
                // named in the input.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(strXML);

                System.Xml.XmlNodeList
                    nodeList;

                // Only direct children of the root element are read, and the root's own name is
                // not checked.
                nodeList = xmlDoc.DocumentElement.ChildNodes;

                if (nodeList != null)
                {
                    string
                        strTagName,
                        strLastModified,
                        strSize,
                        strSharedInfo, strServerTimeStamp;

                    long
                        lLastModified,
                        lServerTimeStamp;

                    foreach (System.Xml.XmlNode child in nodeList)
                    {
                        strTagName = child.Name;

                        // Tags that match no case are ignored. Fields whose tags are missing keep
                        // their previous values, so loading into a used instance merges rather
                        // than resets.
                        switch (strTagName)
                        {
                            case "entrykey":
                                {
                                    // Assigning through the property rather than the field makes
                                    // the folder flag follow the loaded key.
                                    this.EntryKey = child.InnerText;
                                    break;
                                }
                            case "lastmodified":
                                {
                                    strLastModified = child.InnerText;
                                    if (!string.IsNullOrEmpty(strLastModified))
                                    {
                                        // Text that is not an integer, for example "abc", throws a
                                        // FormatException. The handler below catches it, and any
                                        // children already read stay applied.
                                        lLastModified = Convert.ToInt64(strLastModified);
                                        // The result has DateTimeKind.Utc, so it round-trips
                                        // exactly with ToFileTimeUtc in getXML.
                                        this.lastModified = DateTime.FromFileTimeUtc(lLastModified);
                                    }

                                    break;
                                }
                            case "size":
                                {
                                    strSize = child.InnerText;
                                    if (!string.IsNullOrEmpty(strSize))
                                    {
                                        this.size = Convert.ToInt64(strSize);
                                    }

                                    break;
                                }
                            case "md5":
                                {
                                    this.md5 = child.InnerText;
                                    break;
                                }
                            case "sharedinfo":
                                {
                                    // Each sharedinfo tag replaces any existing SharedInfo object
                                    // instead of updating it.
                                    this.sharedInfo = new SelsaLin.AmazonS3.SharedInfo();

                                    strSharedInfo = child.InnerText;

                                    this.sharedInfo.setString(strSharedInfo);

                                    break;
                                }
                            case "servertimestamp":
                                {
                                    strServerTimeStamp = child.InnerText;

                                    if (!string.IsNullOrEmpty(strServerTimeStamp))
                                    {
                                        lServerTimeStamp = Convert.ToInt64(strServerTimeStamp);
                                        this.serverTimeStamp = DateTime.FromFileTimeUtc(lServerTimeStamp);
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // A failure is logged rather than thrown, so callers cannot tell a partial load
                // from a full one.
                CodeBehind.fnLogToFile("Exception in setXML, exception = " + ex1.Message, CodeBehind.ERROR, ex1, false);
            }
        }
    }
}
