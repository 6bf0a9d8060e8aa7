/*
 * Holds one group's name, folder name and member id list, and converts it to and from a small XML
 * form. getXML writes a group element with name, foldername and a members list of member/id
 * entries. setXML reads the same shape back by element name. setXML adds members to the list
 * already held instead of replacing it, so reading twice into one instance repeats the ids. Both
 * methods log failures through CodeBehind.fnLogToFile and do not throw.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Security;

using CommunicationLayer_GWPAuth;

namespace DaldeRen
{
    public class GroupInfo
    {
        private string               strGroupName;
        private string               strFolderName;
        private List<string>         lstGroupMembers;

        public string GroupName
        {
            set
            {
                strGroupName = value;
            }
            get
            {
                return strGroupName;
            }
        }

        public string FolderName
        {
            set
            {
                strFolderName = value;
            }

            get
            {
                return strFolderName;
            }
        }

        /// <summary>
        /// The list is handed out and stored by reference, so changes a caller makes through it are
        /// seen by getXML.
        /// </summary>
        public List<string> GroupMembers
        {
            set
            {
                lstGroupMembers = value;

            }
            get
            {
                return lstGroupMembers;

            }
        }

        /// <summary>
        /// Values are escaped as XML text; a null member list gives an empty members element. Errors
        /// are logged, and whatever was built so far is returned.
        /// </summary>
        public string getXML()
        {
            string strData = "";

            try
            {
                // SecurityElement.Escape turns characters such as & and < into entities, so a name
                // "A&B" is written as "A&amp;B". A null name gives an empty name element.
                strData = strData + "<group><name>" + SecurityElement.Escape(this.GroupName) + "</name><foldername>" + SecurityElement.Escape(strFolderName) + "</foldername><members>";

                for (int iIndex = 0; lstGroupMembers != null && iIndex < lstGroupMembers.Count; iIndex++)
                {
                    strData = strData + "<member><id>" + SecurityElement.Escape(lstGroupMembers[iIndex]) + "</id></member>";
                }

                strData = strData + "</members></group>";
            }
            catch(Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in getXML, exception = " + ex.Message, CodeBehind.ERROR, ex, false);
            }

            return strData;
        }

        public void setXML(string strXML)
        {
            XmlDocument         objXML      = null;
            try
            {
                // The list is created only when absent. Ids already held are kept, and parsed ids
                // are appended after them.
                if (lstGroupMembers == null)
                {
                    lstGroupMembers = new List<string>();
                }
                objXML = new XmlDocument();
                // With no resolver, external DTDs and entities named in the input are not fetched.
                objXML.XmlResolver = null;
                objXML.LoadXml(strXML);
                // The root element's name is not checked. Only its direct children are matched,
                // and unknown names fall to the default case.
                XmlNodeList dataNodes = objXML.DocumentElement.ChildNodes;

                if (dataNodes != null)
                {
                    foreach (XmlNode node in dataNodes)
                    {
                        string strElementName = node.Name;
                        switch (strElementName)
                        {
                            case "name":
                                strGroupName = node.InnerText;
                                break;
                            case "foldername":
                                strFolderName = node.InnerText;
                                break;
                            case "members":
                                XmlNodeList lstMembers = node.ChildNodes;
                                if (lstMembers != null && lstMembers.Count > 0)
                                {
                                    for (int nMemberIndex = 0; nMemberIndex < lstMembers.Count; nMemberIndex++)
                                    {
                                        XmlNode     objMemberNode   = lstMembers[nMemberIndex];
                                        if (objMemberNode != null)
                                        {
                                            XmlNodeList lstInnerMemberNodes = objMemberNode.ChildNodes;

                                            if (lstInnerMemberNodes != null && lstInnerMemberNodes.Count > 0)
                                            {
                                                // The id is the text of the member's first child
                                                // node, whatever that child is named. For example,
                                                // <member><id>u1</id></member> adds "u1", and an
                                                // empty <member/> adds nothing.
                                                XmlNode     objMemberId         = lstInnerMemberNodes[0];
                                                string      strMemberId         = objMemberId.InnerText;
                                                if(lstGroupMembers == null)
                                                {
                                                    lstGroupMembers = new List<string>();
                                                }
                                                lstGroupMembers.Add(strMemberId);
                                            }    
                                        }
                                    }  
                                }
                                break;


                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields set before the failure keep their new values. Malformed input fails in
                // LoadXml, before any field changes apart from the list being created.
                CodeBehind.fnLogToFile("Exception in setXML, exception = " + ex.Message, CodeBehind.ERROR, ex, false);
            }
        }

    }
}
