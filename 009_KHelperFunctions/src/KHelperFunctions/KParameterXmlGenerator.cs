/*
 * Collects key/value pairs and writes them out as a flat string of XML elements, one per key,
 * optionally wrapped in a root tag. fnAddParameter entity-escapes each value through
 * fnNormaliseXML unless the caller turns that off. fnGetXml can instead put each value in a CDATA
 * section, where fnCDATAValue first undoes that escaping. Pairs stay in the instance across calls
 * until fnClearParams empties it.
 */
using System;
using System.Collections.Generic;

namespace KHelperFunctions
{
    public class KParameterXmlGenerator
    {
        /// <summary>
        /// Keys become element names exactly as given, with no escaping; values are stored already
        /// escaped when normalisation is on.
        /// </summary>
        private Dictionary<string, string> m_dirParameters = new Dictionary<string, string>();

        public KParameterXmlGenerator()
        {
        }

        public void fnAddParameter(string strParamKey, string strParamValue, bool bNormalize = true)
        {
            try
            {
                if (bNormalize == true)
                {
                    strParamValue = fnNormaliseXML(strParamValue);
                }

                // Add rejects a key that is already present (ArgumentException) or a null key, and
                // the exception goes on to the caller.
                m_dirParameters.Add(strParamKey, strParamValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string fnGetXml(string strRootTag = "", bool bAddCDATA = false)
        {
            // A null root tag makes Trim throw; an empty or whitespace-only tag means no wrapper
            // element is written.
            strRootTag = strRootTag.Trim();

            string strReturnValue = "";
            if (strRootTag != "")
            {
                strReturnValue = strReturnValue + "<" + strRootTag + ">";
            }

            try
            {
                string value;
                foreach (string strKeyString in m_dirParameters.Keys)
                {
                    value = "";

                    if (m_dirParameters.TryGetValue(strKeyString, out value) == true)
                    {
                        if (bAddCDATA == false)
                        {
                            strReturnValue = strReturnValue + "<" + strKeyString + ">" + value + "</" + strKeyString + ">";
                        }
                        else
                        {
                            // With "a&lt;b" stored under key k, this emits <k><![CDATA[a<b]]></k>.
                            strReturnValue = strReturnValue + "<" + strKeyString + "><![CDATA[" + fnCDATAValue(value) + "]]></" + strKeyString + ">";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (strRootTag != "")
            {
                strReturnValue = strReturnValue + "</" + strRootTag + ">";
            }

            return strReturnValue;
        }

        public void fnClearParams()
        {
            m_dirParameters.Clear();
        }

        private static string fnCDATAValue(string strValue)
        {
            // &amp; is undone last so that a stored "&amp;lt;" becomes "&lt;", not "<".
            string strText = strValue.Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
            return strText.Replace("]]>", "]]]]><![CDATA[>");
        }

        public static string fnNormaliseXML(string strXMLString)
        {
            string strXML = strXMLString;

            // & is escaped first because, done later, it would turn the "&lt;" made by the next
            // steps into "&amp;lt;". A null input throws here.
            strXML = strXML.Replace("&", "&amp;");
            strXML = strXML.Replace("\"", "&quot;");
            strXML = strXML.Replace("<", "&lt;");
            strXML = strXML.Replace(">", "&gt;");

            return strXML;
        }
    }
}
