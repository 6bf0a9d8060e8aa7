/*
 * Loads an XML configuration from a file or from a string and answers lookups against it. Each
 * getter builds a descendant XPath from two or three key names, such as //a//b//c, and reads the
 * first matching element in document order. Missing values give defaults instead of errors.
 * fnSetValue edits only the in-memory document, and fnUpdate writes it back to the file path given
 * at construction, so changes are lost unless fnUpdate follows. When the document cannot be
 * loaded, the getters return their defaults.
 */
using System;
using System.Xml;
using System.IO;

namespace DaldeRen
{
    /// <summary>
    /// Configuration Manager class
    /// </summary>
    public class KConfigMgr
    {
        // to store the physical path to the configuration file
        private string m_strPath    = "";

        // to open configuration file
        private XmlDocument m_objXML;

        #region Class constructor and desctructor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="strPath">strPath = Path to configuration file, or the configuration XML itself when bPath is false</param>
        public KConfigMgr(string strPath, bool bPath = true)
        {
            // A missing file leaves both the path and the document unset. Later getters then
            // return defaults, and fnSetValue returns true without changing anything.
            try
            {
                string strXML = "";
                if (bPath)
                {
                    if (File.Exists(strPath))
                    {
                        m_strPath   = strPath;
                        strXML      = File.ReadAllText(strPath);
                    }
                }
                else
                {
                    strXML = strPath;
                }

                if (strXML.Length > 0)
                {
                    m_objXML = new XmlDocument();
                    // External DTDs and entities named in the input are not resolved.
                    m_objXML.XmlResolver = null;
                    m_objXML.LoadXml(strXML);
                }
            }
            catch (Exception a_excep)
            {
                // If LoadXml fails, m_objXML already holds an empty document. Getters then find
                // nothing, and fnSetValue returns false because there is no quatefen_config
                // element to append to.
                KEventLogger.LogEventStatic(a_excep.Message, KEventLogger.ERROR);
            }

        }
        #endregion


        #region Public member functions

        public bool fnGetBooleanValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            bool bValue = false;
            try
            {
                if (m_objXML != null)
                {
                    // The double slashes match at any depth, so keys a and b find a b element
                    // anywhere under any a element. Key names go into the XPath unescaped and must
                    // be plain element names.
                    string strKeyName = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                    if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                    {
                        strKeyName = strKeyName + "//" + strSecondLevelKey;
                    }
                    XmlNode objNode = m_objXML.SelectSingleNode(strKeyName);
                    if (objNode != null)
                    {
                        // Convert.ToBoolean accepts true or false in any letter case. Other text
                        // throws, and the empty catch turns that into false without logging.
                        bValue = Convert.ToBoolean(objNode.InnerText);
                    }
                }
            }
            catch (Exception)
            {
            }
            //return the value
            return(bValue);

        }

        public int fnGetIntValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            // -1 is returned for a missing or empty value. Non-numeric text such as "abc" makes
            // Convert.ToInt32 throw FormatException to the caller, because no try surrounds it.
            int nValue = -1;

            string strValue = fnGetStringValue(strTopLevelKey, strFirstLevelKey, strSecondLevelKey);

            if (strValue != null && strValue.Length > 0)
            {
                nValue = Convert.ToInt32(strValue);
            }
            //return the value
            return (nValue);
        }

        public string fnGetStringValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
        {
            // An absent element and an element with no text both return an empty string, so
            // callers cannot tell them apart.
            string      strValue    = "";
            try
            {
                if (m_objXML != null)
                {
                    string      strKeyName  = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                    if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                    {
                        strKeyName = strKeyName + "//" + strSecondLevelKey;
                    }
                    XmlNode objNode = m_objXML.SelectSingleNode(strKeyName);
                    if (objNode != null)
                    {
                        strValue = objNode.InnerText;
                    }
                }
            }
            catch (Exception a_excep)
            {
                KEventLogger.LogEventStatic(a_excep.Message, KEventLogger.ERROR);
            }
            return(strValue);
        }

        /// <summary>
        /// Updates the first match, or else creates the missing levels. A new top level is appended
        /// under the first quatefen_config element; without one the call fails and returns false.
        /// Changes stay in memory until fnUpdate. Example: value x with keys a and b on
        /// &lt;quatefen_config/&gt; gives
        /// &lt;quatefen_config&gt;&lt;a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt;&lt;/quatefen_config&gt;.
        /// </summary>
        public bool fnSetValue(string strValue, string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey="")
        {
            bool bSuccess = true;
            try
            {
                if (m_objXML != null)
                {
                    // Found at any depth. It is used only when the top-level element has to be
                    // created.
                    XmlNode objParentNode   = m_objXML.SelectSingleNode("//quatefen_config");

                    string strKeyName       = "//" + strTopLevelKey + "//" + strFirstLevelKey;

                    if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                    {
                        strKeyName = strKeyName + "//" + strSecondLevelKey;
                    }
                    // An existing match anywhere in the document is updated in place. Assigning
                    // InnerText replaces any child elements the match had.
                    XmlNode objNode = m_objXML.SelectSingleNode(strKeyName);
                    if (objNode != null)
                    {
                        objNode.InnerText = strValue;
                    }
                    else
                    {
                        strKeyName                  = "//" + strTopLevelKey;
                        XmlNode objSecondLevelNode  = null;
                        // Each level is looked up with the same descendant search, so an existing
                        // element at any depth is reused. Only the missing levels are created
                        // beneath it.
                        XmlNode objTopLevelNode     = m_objXML.SelectSingleNode(strKeyName);
                        if (objTopLevelNode == null)
                        {
                            objTopLevelNode = m_objXML.CreateNode(XmlNodeType.Element, strTopLevelKey, null);
                            objParentNode.AppendChild(objTopLevelNode);
                        }

                        strKeyName = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                        XmlNode objFirstLevelNode = m_objXML.SelectSingleNode(strKeyName);
                        if (objFirstLevelNode == null)
                        {
                            objFirstLevelNode = m_objXML.CreateNode(XmlNodeType.Element, strFirstLevelKey, null);
                            objTopLevelNode.AppendChild(objFirstLevelNode);
                        }

                        if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                        {
                            strKeyName = strKeyName + "//" + strSecondLevelKey;
                            XmlNode objNewSecondLevelNode = m_objXML.SelectSingleNode(strKeyName);
                            if (objNewSecondLevelNode == null)
                            {
                                objNewSecondLevelNode = m_objXML.CreateNode(XmlNodeType.Element, strSecondLevelKey, null);
                                objFirstLevelNode.AppendChild(objNewSecondLevelNode);

                            }
                            objSecondLevelNode = objNewSecondLevelNode;
                        }
                        else
                        { 
                            // Without a second-level key, the value goes into the first-level
                            // element itself.
                            objSecondLevelNode = objFirstLevelNode;
                        }

                        objSecondLevelNode.InnerText = strValue;

                        objTopLevelNode = null;
                        objFirstLevelNode = null;
                        objSecondLevelNode = null;
                    }
                }
            }
            catch (Exception ex)
            {
                KEventLogger.LogEventStatic(ex.Message, KEventLogger.ERROR);
                bSuccess = false;
            }
            return(bSuccess);
        }

        public void fnUpdate()
        {
            try
            {
                if (m_objXML != null)
                {
                    // The document is saved to the path recorded by the constructor. An instance
                    // built from an XML string has an empty path, so Save throws and the error is
                    // logged.
                    m_objXML.Save(m_strPath);
                }
            }
            catch (Exception a_excep)
            {
                KEventLogger.LogEventStatic("Could not save configuration to file, error: " + a_excep.Message, KEventLogger.ERROR);
            }
        }

        #endregion


    }
}
