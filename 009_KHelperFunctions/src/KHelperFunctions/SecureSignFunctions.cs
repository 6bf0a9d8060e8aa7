using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Xml;
using System.Data;
using System.Web;
using System.Globalization;
using KSecure;
using System.Data.Common;
using System.Net.Mail;
using System.IO;
using System.IO.Compression;


namespace KHelperFunctions
{
    public class SecureSignFunctions
    {
        public static string fnListAllDocumentsCreated(string strIndividualFolderPath, string strLoginID,
            out string strError)
        {
            strError = string.Empty;
            string strDecryptedData = string.Empty;
            try
            {
                string docsfolder = Path.Combine(strIndividualFolderPath, strLoginID, "Created");

                string secureSignMetadataFile = Path.Combine(docsfolder, "metadata.xml");
                if (System.IO.File.Exists(secureSignMetadataFile))
                {
                    string encryptedData = System.IO.File.ReadAllText(secureSignMetadataFile);
                    if (!SymmIOS.Decrypt(encryptedData, Constants.IOSEXCHANGE, ref strDecryptedData))
                    {
                        strError =
                            string.Concat("Unable to decrypt the file: ",
                                secureSignMetadataFile);
                    }
                }
                else
                {
                    strError = string.Concat("Can not list the documents , file: ",
                                secureSignMetadataFile,
                                " does not exists");
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            return strDecryptedData;
        }

        public static bool fnIsAnyDocumentPresentForSign(string strLoginID)
        {
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            MySqlConnection connection = null;
            string strDecryptedData = string.Empty;
            bool isPresentForSigning = false;
            try
            {
                if (connection == null)
                {
                    string strConnectionString =
                        ConfigReader.ConfigReader.fnReadConnectionString("quatefentransactiondb");
                    connection = new MySqlConnection(strConnectionString);
                    connection.Open();
                } // END IF
                strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    mySqlCommand = new MySqlCommand(strquery, connection);
                    mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = strLoginID;
                    reader = mySqlCommand.ExecuteReader();
                    strDecryptedData = string.Empty;

                    if (reader.Read())
                    {
                        isPresentForSigning = true;
                    }
                    else
                    {
                        isPresentForSigning = false;
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return isPresentForSigning;
        }

        public static List<SecureSignDocument> fnGetListofSecureDocumentsfromXML(string securesigndocumentData,
            string strLoginID, string referenceNo, int type)
        {
            List<SecureSignDocument> docList = new List<SecureSignDocument>();
            try
            {
                XmlDocument metadata_doc = new XmlDocument();
                metadata_doc.LoadXml(securesigndocumentData);
                XmlNodeList documentNodeList = metadata_doc.SelectNodes("/securedocument/metadata");
                if (documentNodeList.Count > 0)
                {
                    for (int i = 0; i < documentNodeList.Count; i++)
                    {
                        XmlNode node = documentNodeList.Item(i);
                        if (node.SelectSingleNode("lid") != null)
                        {
                            bool statecheck = false;
                            string signatoryemail = node.SelectSingleNode("lid").InnerText;
                            if (type == 1 && string.Compare(signatoryemail, strLoginID,
                                StringComparison.OrdinalIgnoreCase) == 0)
                                statecheck = true;
                            if (type == 2 || type == 3)
                                statecheck = true;
                            if (statecheck)
                            {
                                SecureSignDocument doc = new SecureSignDocument();
                                string document_name = string.Empty;
                                if (node["docname"] != null)
                                    document_name = node["docname"].InnerText;

                                string document_file_extension = string.Empty;

                                if (node["docext"] != null)
                                    document_file_extension = node["docext"].InnerText;

                                string document_Reference = string.Empty;
                                if (node["docreference"] != null)
                                    document_Reference = node["docreference"].InnerText;

                                string document_message = string.Empty;

                                if (node["docsubject"] != null)
                                    document_message = node["docsubject"].InnerText;

                                string document_file_name = string.Empty;

                                if (node["docfilename"] != null)
                                    document_file_name = node["docfilename"].InnerText;

                                string document_path = string.Empty;
                                if (node["docpath"] != null)
                                    document_path = node["docpath"].InnerText;

                                string sign_method = string.Empty;
                                if (node["signtype"] != null)
                                    sign_method = node["signtype"].InnerText;

                                string document_status = string.Empty;
                                if (node["docstatus"] != null)
                                    document_status = node["docstatus"].InnerText;

                                string document_owner = string.Empty;
                                if (node["docowner"] != null)
                                    document_owner = node["docowner"].InnerText;

                                string expiry_date = string.Empty;
                                if (node["docexpiry"] != null)
                                    expiry_date = node["docexpiry"].InnerText;

                                string docexpiryfromdate = string.Empty;
                                if (node["docexpiryfromdate"] != null)
                                    docexpiryfromdate = node["docexpiryfromdate"].InnerText;

                                string allowexpiry = string.Empty;
                                if (node["allowexpiry"] != null)
                                    allowexpiry = node["allowexpiry"].InnerText;

                                string creationdate = string.Empty;
                                if (node["creationdate"] != null)
                                    creationdate = node["creationdate"].InnerText;

                                XmlNode Signatorynode = null;
                                if (node.SelectSingleNode("signatories") != null)
                                    Signatorynode = node.SelectSingleNode("signatories");

                                XmlNodeList signatoryInfoList = null;

                                if (Signatorynode.SelectNodes("signatoryinfo") != null)
                                    signatoryInfoList = Signatorynode.SelectNodes("signatoryinfo");

                                //stamp xmlnode
                                XmlNode StampInfoNode = null;
                                if (node.SelectSingleNode("DocumentStampInfo") != null)
                                    StampInfoNode = node.SelectSingleNode("DocumentStampInfo");

                                XmlNode SigningInfoNode = null;
                                XmlNodeList stampInfoList = null;

                                if (StampInfoNode != null)
                                {
                                    if (StampInfoNode.SelectSingleNode("SigningInfo") != null)
                                        SigningInfoNode = StampInfoNode.SelectSingleNode("SigningInfo");

                                    if (SigningInfoNode != null && SigningInfoNode.SelectNodes("StampInfo") != null)
                                        stampInfoList = SigningInfoNode.SelectNodes("StampInfo");
                                }

                                if (!string.IsNullOrEmpty(document_name))
                                    doc.document_message = document_name;
                                if (!string.IsNullOrEmpty(document_Reference))
                                    doc.document_Reference = document_Reference;
                                if (!string.IsNullOrEmpty(document_message))
                                    doc.document_subject = document_message;
                                if (!string.IsNullOrEmpty(document_file_name))
                                    doc.document_file_name = document_file_name;
                                if (!string.IsNullOrEmpty(document_file_extension))
                                    doc.document_file_extension = document_file_extension;
                                if (!string.IsNullOrEmpty(document_path))
                                    doc.document_path = document_path;
                                if (!string.IsNullOrEmpty(sign_method))
                                    doc.sign_method = sign_method;
                                if (!string.IsNullOrEmpty(document_status))
                                    doc.document_status = document_status;
                                if (!string.IsNullOrEmpty(document_owner))
                                    doc.document_owner = document_owner;
                                if (!string.IsNullOrEmpty(expiry_date))
                                    doc.expiry_date = Convert.ToDateTime(expiry_date, CultureInfo.InvariantCulture);

                                if (!string.IsNullOrEmpty(docexpiryfromdate))
                                    doc.from_expiry_date =
                                        Convert.ToDateTime(docexpiryfromdate, CultureInfo.InvariantCulture);

                                if (!string.IsNullOrEmpty(creationdate))
                                    doc.CreationDate =
                                        Convert.ToDateTime(creationdate, CultureInfo.InvariantCulture);
                                if (!string.IsNullOrEmpty(allowexpiry))
                                    doc.allow_Expiry = allowexpiry;
                                bool signStatus = false;

                                if (signatoryInfoList.Count > 0)
                                {
                                    doc.lstSignatoryInfo = new List<SignatoryInfo>();
                                    for (int j = 0; j < signatoryInfoList.Count; j++)
                                    {
                                        XmlNode signatoryinfoNode = signatoryInfoList.Item(j);
                                        string name = string.Empty;
                                        string displayname = string.Empty;
                                        string signStatusnode = string.Empty;
                                        string strDeclineStatus = "false";
                                        string strDeclineReason = string.Empty;
                                        string strSignDateTime = string.Empty;
                                        string strNotificationreminderCount = "0";
                                        string strSignatoryorder = string.Empty;
                                        if (signatoryinfoNode != null)
                                        {
                                            if (signatoryinfoNode["signatoryname"] != null)
                                                name = signatoryinfoNode["signatoryname"].InnerText;

                                            if (signatoryinfoNode["signatorydisplayname"] != null)
                                                displayname = signatoryinfoNode["signatorydisplayname"].InnerText;

                                            if (signatoryinfoNode["hassigned"] != null)
                                                signStatusnode = signatoryinfoNode["hassigned"].InnerText;
                                            if (signStatusnode.Equals("Yes", StringComparison.OrdinalIgnoreCase) &&
                                                name.Equals(strLoginID, StringComparison.OrdinalIgnoreCase))
                                                signStatus = true;

                                            if (signatoryinfoNode["hasdeclined"] != null)
                                                strDeclineStatus = signatoryinfoNode["hasdeclined"].InnerText;
                                            if (signatoryinfoNode["declinedreason"] != null)
                                                strDeclineReason = signatoryinfoNode["declinedreason"].InnerText;

                                            if (signatoryinfoNode["signdatetime"] != null)
                                                strSignDateTime = signatoryinfoNode["signdatetime"].InnerText;

                                            if (signatoryinfoNode["notificationremindercount"] != null)
                                                strNotificationreminderCount = signatoryinfoNode["notificationremindercount"].InnerText;
                                            if (signatoryinfoNode["signatoryorder"] != null)
                                                strSignatoryorder = signatoryinfoNode["signatoryorder"].InnerText;
                                        }
                                        doc.lstSignatoryInfo.Add(new SignatoryInfo
                                        {
                                            SignatoryEmail = name,
                                            SignatoryName = displayname,
                                            SignStatus = signStatusnode,
                                            SignatoryOrderforNotification = Convert.ToInt16(strSignatoryorder),
                                            HasDeclined = (strDeclineStatus.Equals("false", StringComparison.InvariantCultureIgnoreCase) ? 0 : 1) == 1,
                                            DeclineReason = strDeclineReason,
                                            SignDateTime = strSignDateTime,
                                            NotificationReminderCount = Convert.ToInt16(strNotificationreminderCount)
                                        });
                                    }
                                    //logic to fetch stamp info xml nodes
                                    doc.lstStampInfo = new List<StampInfo>();
                                    if (stampInfoList != null)
                                    {
                                        for (int k = 0; k < stampInfoList.Count; k++)
                                        {
                                            XmlNode stampInfoNode = stampInfoList.Item(k);

                                            string signatoryid = string.Empty;
                                            string xaxis = string.Empty;
                                            string yaxis = string.Empty;
                                            string width = string.Empty;
                                            string height = string.Empty;
                                            string ratio = string.Empty;
                                            string page = string.Empty;
                                            string stampType = string.Empty;

                                            string fontsize = string.Empty;
                                            string fontcolor = string.Empty;
                                            string fonttext = string.Empty;
                                            string fontstyle = string.Empty;
                                            string fontweight = string.Empty;

                                            StampInfo stamp = new StampInfo();
                                            if (stampInfoNode != null)
                                            {

                                                if (stampInfoNode["SignatoryId"] != null)
                                                {
                                                    signatoryid = stampInfoNode["SignatoryId"].InnerText;

                                                    stamp.Signatory = signatoryid;

                                                }

                                                if (stampInfoNode["XAxis"] != null)
                                                {
                                                    xaxis = stampInfoNode["XAxis"].InnerText;
                                                    stamp.XAxis = Convert.ToDouble(xaxis);
                                                }

                                                if (stampInfoNode["YAxis"] != null)
                                                {
                                                    yaxis = stampInfoNode["YAxis"].InnerText;
                                                    stamp.YAxis = Convert.ToDouble(yaxis);
                                                }

                                                if (stampInfoNode["Width"] != null)
                                                {
                                                    width = stampInfoNode["Width"].InnerText;
                                                    stamp.Width = Convert.ToDouble(width);
                                                }

                                                if (stampInfoNode["Height"] != null)
                                                {
                                                    height = stampInfoNode["Height"].InnerText;
                                                    stamp.Height = Convert.ToDouble(height);
                                                }

                                                if (stampInfoNode["Ratio"] != null)
                                                {
                                                    ratio = stampInfoNode["Ratio"].InnerText;
                                                    stamp.Ratio = Convert.ToDouble(ratio);
                                                }

                                                if (stampInfoNode["Page"] != null)
                                                {
                                                    page = stampInfoNode["Page"].InnerText;
                                                    stamp.Page = Convert.ToInt16(page);
                                                }

                                                if (stampInfoNode["StampType"] != null)
                                                {
                                                    stampType = stampInfoNode["StampType"].InnerText;
                                                    stamp.StampType = stampType;
                                                }

                                                if (stampInfoNode["FontSize"] != null)
                                                {
                                                    fontsize = stampInfoNode["FontSize"].InnerText;
                                                    stamp.FontSize = fontsize;
                                                }

                                                if (stampInfoNode["FontColor"] != null)
                                                {
                                                    fontcolor = stampInfoNode["FontColor"].InnerText;
                                                    stamp.FontColor = fontcolor;
                                                }

                                                if (stampInfoNode["FontText"] != null)
                                                {
                                                    fonttext = stampInfoNode["FontText"].InnerText;
                                                    stamp.FontText = fonttext;
                                                }

                                                if (stampInfoNode["FontStyle"] != null)
                                                {
                                                    fontstyle = stampInfoNode["FontStyle"].InnerText;
                                                    stamp.FontStyle = fontstyle;
                                                }

                                                if (stampInfoNode["FontWeight"] != null)
                                                {
                                                    fontweight = stampInfoNode["FontWeight"].InnerText;
                                                    stamp.FontWieght = fontweight;
                                                }

                                                doc.lstStampInfo.Add(stamp);
                                            }
                                        }
                                    }
                                }
                                int count = doc.lstStampInfo.Count;
                                if (!string.IsNullOrEmpty(referenceNo) &&
                                    string.Compare(document_Reference, referenceNo,
                                        StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (type == 2 && !signStatus)
                                    {
                                        docList.Add(doc);
                                        break;
                                    }
                                    if (type == 3)
                                    {
                                        if (signStatus)
                                        {
                                            docList.Add(doc);
                                            break;
                                        }
                                    }
                                    if (type == 1)
                                    {
                                        docList.Add(doc);
                                        break;
                                    }
                                    continue;
                                }
                                if (string.IsNullOrEmpty(referenceNo))
                                {
                                    if (type == 2 && !signStatus)
                                        docList.Add(doc);
                                    else if (type == 3 && signStatus == true)
                                        docList.Add(doc);
                                    else if (type == 1)
                                        docList.Add(doc);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SucureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            return docList;
        }

        public static string fnListAllDocumentsNeedToSign(string strLoginID, string docRefNo, out string strError, MySqlConnection connection)
        {
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            strError = string.Empty;
            string strDecryptedData = string.Empty;
            string strTotalDecryptedData = "<securedocument>";
            KHelper.fnCaptureInfoToLogs("fnListAllDocumentsNeedToSign", false);
            try
            {
                strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                mySqlCommand = new MySqlCommand(strquery, connection);
                mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = strLoginID;
                reader = mySqlCommand.ExecuteReader();

                if (reader.Read())
                {
                    string strData = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                    if (!SymmIOS.Decrypt(strData, Constants.IOSEXCHANGE, ref strDecryptedData))
                    {
                        strError =
                            string.Concat("Unable to decrypt the file: ",
                                strDecryptedData);
                    }
                    else
                    {
                        XmlDocument metadata_doc = new XmlDocument();
                        metadata_doc.LoadXml(strDecryptedData);
                        XmlNodeList metadataNodeList = metadata_doc.SelectNodes("/securedocument/metadata");
                        if (metadataNodeList.Count > 0)
                        {
                            for (int i = 0; i < metadataNodeList.Count; i++)
                            {
                                XmlNode node = metadataNodeList.Item(i);
                                if (node.SelectSingleNode("lid") != null)
                                {
                                    if (node["docstatus"] != null)
                                    {
                                        string nodeStatus = node["docstatus"].InnerText;
                                        if (!nodeStatus.Equals("recalled", StringComparison.OrdinalIgnoreCase) && !nodeStatus.Equals("deleted", StringComparison.OrdinalIgnoreCase))
                                            strTotalDecryptedData = string.Concat(strTotalDecryptedData, "<metadata>", node.InnerXml, "</metadata>");
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    strError = string.Concat("Can not list the documents as no record present for: ", strLoginID);
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SucureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            strTotalDecryptedData = string.Concat( strTotalDecryptedData, "</securedocument>");
            return strTotalDecryptedData;
        }

        public static string get_document(string secureSignMetadataFileSignatory)
        {
            string xml_data = string.Empty;
            if (File.Exists(secureSignMetadataFileSignatory))
            {
                byte[] filedata = System.IO.File.ReadAllBytes(secureSignMetadataFileSignatory);
                string filedataBase64String = KHelper.fnConvertToBase64(filedata);
                xml_data = KHelper.fnGenerateReturnXML("gwp", "true", "", filedataBase64String);
            }
            else
                xml_data = KHelper.fnGenerateReturnXML("gwp", "false", string.Concat("File does not exists."), "");
            return xml_data;
        }

        public static string put_document(string strXMLParameters, string strIndividualFolderPath, 
            out List<string> EmailsTobeNotified, out string status, out string owner, MySqlConnection connection)
        {

            string strRetValue = "";
            status = string.Empty;
            owner = string.Empty;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            String selectstr = "";
            MySqlTransaction transaction = null;
            EmailsTobeNotified = new List<string>();
            string hasdeclined = "False";
            try
            {
                string strFileName = string.Empty;
                int intDataSize = 0;
                XmlDocument secureSignDoc = new XmlDocument();
                secureSignDoc.LoadXml(strXMLParameters);
                string strEncryptedfileName = secureSignDoc.SelectSingleNode("/parameters/fn").InnerText;
                SymmIOS.Decrypt(strEncryptedfileName, Constants.IOSEXCHANGE, ref strFileName);
                string stdEncryptedDataSize = secureSignDoc.SelectSingleNode("/parameters/ds").InnerText;
                string stdDataSize = string.Empty;
                SymmIOS.Decrypt(stdEncryptedDataSize, Constants.IOSEXCHANGE, ref stdDataSize);

                bool bLastPagenew = false;
                string bLastPage = "false";
                string referenceno = string.Empty;
                if (secureSignDoc.SelectSingleNode("/parameters/lp") != null)
                    bLastPage = secureSignDoc.SelectSingleNode("/parameters/lp").InnerText;

                if (secureSignDoc.SelectSingleNode("/parameters/referenceno") != null)
                    referenceno = secureSignDoc.SelectSingleNode("/parameters/referenceno").InnerText;

                string strLoginId = string.Empty;
                if (secureSignDoc.SelectSingleNode("/parameters/lid") != null)
                    strLoginId = secureSignDoc.SelectSingleNode("/parameters/lid").InnerText;

                string machine_name = string.Empty;
                if (secureSignDoc.SelectSingleNode("/parameters/machine_name") != null)
                    machine_name = secureSignDoc.SelectSingleNode("/parameters/machine_name").InnerText;

                string machine_ip = string.Empty;
                if (secureSignDoc.SelectSingleNode("/parameters/machine_ip") != null)
                    machine_ip = secureSignDoc.SelectSingleNode("/parameters/machine_ip").InnerText;

                if (secureSignDoc.SelectSingleNode("/parameters/hasdeclined") != null)
                    hasdeclined = secureSignDoc.SelectSingleNode("/parameters/hasdeclined").InnerText;

                string strDeclineReason = string.Empty;
                if (secureSignDoc.SelectSingleNode("/parameters/declinedreason") != null)
                    strDeclineReason = secureSignDoc.SelectSingleNode("/parameters/declinedreason").InnerText;

                try
                {
                    bLastPagenew = Convert.ToBoolean(bLastPage);
                }
                catch (Exception ex)
                {
#if DEBUG
                    Console.WriteLine("put_document() : Exception converting bLastPage string to bool" + ex.Message);
#endif
                }

                try
                {
                    intDataSize = Convert.ToInt32(stdDataSize);
                }
                catch (Exception ex)
                {
#if DEBUG
                    Console.WriteLine("put_document() : Exception converting stdDataSize string to int" + ex.Message);
#endif
                }

                strLoginId = strLoginId.ToLower();
                if (!string.IsNullOrEmpty(strFileName) &&
                    IsPathInsideFolder(Path.Combine(strIndividualFolderPath, strLoginId, "TemporaryWorkFolder"),
                        strIndividualFolderPath) &&
                    IsPathInsideFolder(Path.Combine(strIndividualFolderPath, strLoginId, "TemporaryWorkFolder", strFileName.ToLower()),
                        Path.Combine(strIndividualFolderPath, strLoginId, "TemporaryWorkFolder")))
                {
                    if (intDataSize > 0)
                    {
                        //Get the FD from xml
                        XmlNode nodeFileData = secureSignDoc.SelectSingleNode("/parameters/d");
                        if (nodeFileData != null)
                        {
                            string strFileData = nodeFileData.InnerText;
                            byte[] decompressedBytes = new byte[intDataSize];
                            int decompressedByteCounter = 0;
                            byte[] gZipBuffer = Convert.FromBase64String(strFileData);

                            MemoryStream memoryStream = new MemoryStream(gZipBuffer);
                            GZipStream decompressionStream = new GZipStream(memoryStream,
                                CompressionMode.Decompress);
                            var buffer = new byte[1024];
                            int nRead;

                            while ((nRead = decompressionStream.Read(buffer, 0, buffer.Length)) !=
                                   0)
                            {
                                for (int i = 0; i < nRead; i++)
                                {
                                    decompressedBytes[(decompressedByteCounter++)] = buffer[i];
                                }
                            }
                            decompressionStream.Close();
                            memoryStream.Close();
                            decompressionStream.Dispose();
                            memoryStream.Dispose();

                            //Now copy the file to respeective file
                            if (decompressedBytes.Length > 0)
                            {

                                string strSignatoryFolderPath = Path.Combine(strIndividualFolderPath,
                                                                strLoginId, "TemporaryWorkFolder");
                                if (!System.IO.Directory.Exists(strSignatoryFolderPath))
                                {
                                    System.IO.Directory.CreateDirectory(strSignatoryFolderPath);
                                }
                                string strdocxfile = Path.Combine(strSignatoryFolderPath,
                                    strFileName.ToLower());
                                bool append = false;
                                if (File.Exists(strdocxfile))
                                    append = true;
                                using (FileStream fs = new FileStream(strdocxfile,
                                    append ? FileMode.Append : FileMode.Create))
                                {
                                    using (var bw = new BinaryWriter(fs))
                                    {
                                        bw.Write(decompressedBytes);
                                        bw.Flush();
                                    }
                                }
                                if (bLastPagenew)
                                {
                                    //Copy the created file to this folder for own created document
                                    if (!System.IO.Directory.Exists(strIndividualFolderPath))
                                    {
                                        System.IO.Directory.CreateDirectory(strIndividualFolderPath);
                                    }
                                    //Update metadata file for signatories
                                    string strExtension = Path.GetExtension(strdocxfile);

                                    selectstr = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";

                                    mySqlCommand = new MySqlCommand(selectstr, connection);

                                    mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = strLoginId;

                                    reader = mySqlCommand.ExecuteReader();

                                    if (reader.Read())
                                    {
                                        string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                                        if (reader != null)
                                        {
                                            reader.Close();
                                            reader = null;
                                        }
                                        string strdecryptedattachment = string.Empty;
                                        SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strdecryptedattachment);

                                        XmlDocument doc = new XmlDocument();
                                        doc.LoadXml(strdecryptedattachment);
                                        XmlNodeList nodeList = doc.SelectNodes("/securedocument/metadata");
                                        if (nodeList.Count > 0)
                                        {
                                            bool found = false;
                                            for (int i = 0; i < nodeList.Count; i++)
                                            {
                                                XmlNode node = nodeList.Item(i);
                                                if (node["docreference"] != null && node["lid"] != null)
                                                {
                                                    string foundreferenceno = node["docreference"].InnerText;
                                                    string owneremail = node["lid"].InnerText;
                                                    owner = owneremail;
                                                    string signtype = node["signtype"].InnerText;
                                                    string documentName = node["docname"].InnerText;
                                                    string documentfilename = node["docfilename"].InnerText;
                                                    string document_file_extension = node["docext"].InnerText;
                                                    if (!String.IsNullOrEmpty(owneremail) &&
                                                        foundreferenceno.Equals(referenceno,
                                                            StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        found = true;
                                                        EmailsTobeNotified.Add(owneremail);
                                                        EmailsTobeNotified.Add(documentName);

                                                        int nextidtobeupdated = 0;

                                                        bool updatestatus = false;
                                                        XmlNode signatoryNode = node.SelectSingleNode("signatories");
                                                        XmlNodeList signatoryInfo1 =
                                                            signatoryNode.SelectNodes("signatoryinfo");
                                                        List<SignatoryInfo> signatoryinfoForEmailNotification = new List<SignatoryInfo>();

                                                        if (signtype.Equals("Parallel",
                                                            StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            nextidtobeupdated = signatoryInfo1.Count;
                                                        }
                                                        else
                                                        {
                                                            if (signatoryInfo1.Count > 0)
                                                            {
                                                                for (int j = 0; j < signatoryInfo1.Count; j++)
                                                                {
                                                                    XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                                                    if (signatoryinfoNode["signatoryname"] != null)
                                                                    {
                                                                        string name =
                                                                            signatoryinfoNode["signatoryname"].InnerText;
                                                                        if (name.Equals(strLoginId, StringComparison.OrdinalIgnoreCase))
                                                                        {
                                                                            nextidtobeupdated = j;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }


                                                        transaction = connection.BeginTransaction();
                                                        if (signatoryInfo1.Count > 0)
                                                        {

                                                            for (int j = 0; j <= nextidtobeupdated; j++)
                                                            {
                                                                XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                                                string name = "";
                                                                if (signatoryinfoNode != null &&
                                                                    signatoryinfoNode["signatoryname"] != null)
                                                                {
                                                                    name = signatoryinfoNode["signatoryname"].InnerText;
                                                                    string signOrder =
                                                                        signatoryinfoNode["signatoryorder"].InnerText;
                                                                    int nexId = 0;
                                                                    updatestatus = UpdateSignStatusofsignatory(name, referenceno, strLoginId, false, hasdeclined, strDeclineReason, out nexId, connection, transaction);
                                                                }
                                                            }
                                                            for (int j = 0; j <= nextidtobeupdated + 1; j++)
                                                            {
                                                                XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                                                string name = "";
                                                                string displayname = "";
                                                                if (signatoryinfoNode != null &&
                                                                    signatoryinfoNode["signatoryname"] != null)
                                                                {
                                                                    name =
                                                                        signatoryinfoNode["signatoryname"].InnerText;
                                                                    if (signatoryinfoNode["signatorydisplayname"] != null)
                                                                        displayname =
                                                                            signatoryinfoNode[
                                                                                "signatorydisplayname"].InnerText;
                                                                    string signOrder = signatoryinfoNode["signatoryorder"].InnerText;
                                                                    signatoryinfoForEmailNotification.Add(new SignatoryInfo
                                                                    {
                                                                        SignatoryEmail = name,
                                                                        SignatoryName = displayname,
                                                                        SignatoryOrderforNotification = Convert.ToInt32(signOrder)
                                                                    });
                                                                }
                                                            }
                                                            if (updatestatus)
                                                            {
                                                                string secureSignMetadataFile = Path.Combine(strIndividualFolderPath, owneremail, "Created", "metadata.xml");
                                                                bool isupdated = UpdateFileStatusandSignStatusofowner(secureSignMetadataFile, referenceno, strLoginId, strIndividualFolderPath, hasdeclined, strDeclineReason, out nextidtobeupdated,
                                                                    out status, connection, transaction);
                                                                if (isupdated)
                                                                {
                                                                    string nameofsigners = "";
                                                                    if (!status.ToLower().Equals("completed"))
                                                                        nameofsigners += strLoginId;
                                                                    else
                                                                    {
                                                                        if (signatoryInfo1.Count > 0)
                                                                            for (int j = 0; j < signatoryInfo1.Count; j++)
                                                                            {
                                                                                XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                                                                if (signatoryinfoNode["signatoryname"] != null)
                                                                                {
                                                                                    nameofsigners += signatoryinfoNode["signatoryname"]
                                                                                                         .InnerText + ",";
                                                                                }
                                                                            }

                                                                    }

                                                                    KMailManager.sendMail_DocuSignNotification(owneremail, referenceno, strLoginId, documentfilename, signtype);

                                                                    if (signtype.Equals("Parallel",
                                                                    StringComparison.OrdinalIgnoreCase))
                                                                    {
                                                                        string temporaryfolder = Path.Combine(strIndividualFolderPath, owneremail, "Created", foundreferenceno);
                                                                        if (!System.IO.Directory.Exists(temporaryfolder))
                                                                        {
                                                                            System.IO.Directory.CreateDirectory(temporaryfolder);
                                                                        }
                                                                        string signatoryfolder = Path.Combine(strIndividualFolderPath, owneremail, "Created", foundreferenceno, strLoginId);
                                                                        if (!System.IO.Directory.Exists(signatoryfolder))
                                                                        {
                                                                            System.IO.Directory.CreateDirectory(signatoryfolder);
                                                                        }

                                                                        string filetobecopied = Path.Combine(signatoryfolder, strFileName.ToLower());
                                                                        System.IO.File.Copy(strdocxfile, filetobecopied, true);
                                                                        if (status.ToLower().Equals("completed"))
                                                                            KMailManager.sendMail_DocSignedNotificationToSignatories(owneremail, referenceno, nameofsigners, documentfilename, "", signtype, status.ToLower().Equals("completed"));
                                                                        KMailManager.sendMail_DocSignedNotificationToSignatories(owneremail, referenceno, strLoginId, documentfilename, filetobecopied, signtype, false);
                                                                    }
                                                                    else
                                                                    {
                                                                        string finalfile = Path.Combine(strIndividualFolderPath, owneremail, "Created");
                                                                        string filetobecopied = Path.Combine(finalfile, strFileName.ToLower());
                                                                        System.IO.File.Copy(strdocxfile, filetobecopied, true);
                                                                        if (status.ToLower().Equals("completed"))
                                                                            KMailManager.sendMail_DocSignedNotificationToSignatories(owneremail, referenceno, nameofsigners, documentfilename, filetobecopied, signtype, status.ToLower().Equals("completed"));
                                                                        KMailManager.sendMail_DocSignedNotificationToSignatories(owneremail, referenceno, strLoginId, documentfilename, filetobecopied, signtype, false);
                                                                    }
                                                                    transaction.Commit();
                                                                    transaction = null;
                                                                    make_entry_in_transactions_for_optimization(strLoginId, "Document refernece no:" + referenceno, "DOCUMENT_SIGNED", machine_name, machine_ip, connection);
                                                                    strRetValue = KHelper.fnGenerateReturnXML(
                                                                    "gwp", "true", owner, "");
                                                                    if (signtype.Equals("Sequential", StringComparison.OrdinalIgnoreCase) && nextidtobeupdated != signatoryInfo1.Count && nextidtobeupdated != 0)
                                                                    {
                                                                        List<SignatoryInfo> signatoriestoNotify = signatoryinfoForEmailNotification
                                                                                                               .Where(x => x.SignatoryOrderforNotification == nextidtobeupdated + 1).ToList();
                                                                        foreach (SignatoryInfo signatoryinfotobenotified in signatoriestoNotify)
                                                                        {
                                                                            EmailsTobeNotified.Add(signatoryinfotobenotified.SignatoryEmail);
                                                                        }

                                                                        SecureSignDocument securesigndocument = new SecureSignDocument()
                                                                        {
                                                                            document_owner = owneremail,
                                                                            document_Reference = foundreferenceno,
                                                                            document_message = documentName,
                                                                            document_file_extension = document_file_extension
                                                                        };
                                                                        bool notificationsentsuccess = fnNotifySignatoriesParallely(securesigndocument, signatoriestoNotify);
                                                                        if (!notificationsentsuccess)
                                                                            strRetValue = KHelper.fnGenerateReturnXML(
                                                                    "gwp", "true", owner, "Mail not sent to next signatory");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (transaction != null)
                                                                    {
                                                                        transaction.Rollback();
                                                                        transaction = null;
                                                                    }
                                                                    if (hasdeclined.Equals("true", StringComparison.OrdinalIgnoreCase))
                                                                        strRetValue = KHelper.fnGenerateReturnXML(
                                                                    "gwp", "false", "Unable to decline the document", "2");
                                                                    else
                                                                        strRetValue = KHelper.fnGenerateReturnXML(
                                                                    "gwp", "false", "Unable to sign the document", "2");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (transaction != null)
                                                                {
                                                                    transaction.Rollback();
                                                                    transaction = null;
                                                                }
                                                                if (hasdeclined.Equals("true", StringComparison.OrdinalIgnoreCase))
                                                                    strRetValue = KHelper.fnGenerateReturnXML(
                                                                "gwp", "false", "Unable to decline the document", "2");
                                                                else
                                                                    strRetValue = KHelper.fnGenerateReturnXML(
                                                            "gwp", "false", "Unable to sign the document", "2");
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!found)
                                            {
                                                if (hasdeclined.Equals("true", StringComparison.OrdinalIgnoreCase))
                                                    strRetValue = KHelper.fnGenerateReturnXML(
                                        "gwp", "false", "No such file present for declining", "2");
                                                else
                                                    strRetValue = KHelper.fnGenerateReturnXML(
                                        "gwp", "false", "No such file present for signing", "2");

                                            }
                                        }
                                        else
                                        {
                                            if (hasdeclined.Equals("true", StringComparison.OrdinalIgnoreCase))
                                                strRetValue = KHelper.fnGenerateReturnXML(
                                        "gwp", "false", "No such file present for declining", "2");
                                            else
                                                strRetValue = KHelper.fnGenerateReturnXML(
                                        "gwp", "false", "No such file present for signing", "2");
                                        }
                                    }
                                    try
                                    {
                                        File.Delete(strdocxfile); //Delete the temporary file
                                    }
                                    catch (Exception ex)
                                    {
                                        throw;
                                    }
                                }
                                else
                                {
                                    strRetValue = KHelper.fnGenerateReturnXML(
                                        "gwp", "true", owner, "");
                                }
                            }
                            else
                            {
                                strRetValue = KHelper.fnGenerateReturnXML(
                                    "gwp", "false", "Invalid filedata", "2");
                            }
                        }
                        else
                        {
                            strRetValue = KHelper.fnGenerateReturnXML(
                                "gwp", "false", "Invalid filedata", "2");
                        }
                    }
                    else
                    {
                        strRetValue = KHelper.fnGenerateReturnXML("gwp", "false",
                            "Invalid Datasize", "1");
                    }
                }
                else
                {
                    strRetValue = KHelper.fnGenerateReturnXML("gwp", "false",
                        "Invalid Filename", "0");
                }
            }
            catch (Exception ex)
            {
                if (hasdeclined.Equals("true", StringComparison.OrdinalIgnoreCase))
                    strRetValue = KHelper.fnGenerateReturnXML(
                        "gwp", "false", "Unable to decline the document", "2");
                else
                    strRetValue = KHelper.fnGenerateReturnXML(
                        "gwp", "false", "Unable to sign the document", "2");
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                    transaction = null;
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return strRetValue;
        }

        private static bool IsPathInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullFolder += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static bool UpdateSignStatusofsignatoryForHybrid(string name, string strReferanceNo, string strLoginId, bool p, 
            string strDeclineStatus, string strDeclineReason, out int nextidtobeupdated, MySqlConnection connection, 
            MySqlTransaction transaction,out string nameOfNextSignatory,out string metadatatobeupdated)
        {
            string Status = "In Progress";
            bool isupdated = false;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            nameOfNextSignatory = "";
            metadatatobeupdated = "";
            try
            {
                nextidtobeupdated = 0;
                strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                mySqlCommand = new MySqlCommand(strquery, connection);
                mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = name;
                reader = mySqlCommand.ExecuteReader();
                if (reader.Read())
                {
                    string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    string strDecryptedData = string.Empty;
                    SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strDecryptedData);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedData);
                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                    if (nodelist.Count > 0)
                    {
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            XmlNode node = nodelist.Item(i);
                            XmlNode parentnode = nodelist.Item(i);
                            if (node["docreference"] != null)
                            {
                                string condition = node["docreference"].InnerText;
                                string orderOfSigning = node["signtype"].InnerText;
                                XmlNode signatoryParentNode = node.SelectSingleNode("signatories");
                                XmlNode parentsignatoryNode = node.SelectSingleNode("signatories");
                                XmlNodeList signatoryInfo1 = signatoryParentNode.SelectNodes("signatoryinfo");
                                if (condition.Equals(strReferanceNo, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                    XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                    int count = 0;
                                    foreach (XmlNode signatoryinfoNode in signatoryInfo1)
                                    {
                                        XmlNode hasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                        string name1 = signatoryinfoNode.SelectSingleNode("signatoryname").InnerText;
                                        if (!name1.Equals(strLoginId, StringComparison.OrdinalIgnoreCase)) //Exclude if the name is signatory
                                        {
                                            if (hasSignedNode.InnerText.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                                            {
                                                count++;
                                            }
                                        }
                                    }
                                    if (count == (signatoryInfo1.Count - 1))
                                    {
                                        Status = "Completed";
                                    }
                                    if (signatoryInfo1.Count == 1)
                                    {
                                        Status = "Completed";
                                    }
                                    int count1 = 0;
                                    foreach (XmlNode signatoryinfoNode in signatoryInfo1)
                                    {
                                        XmlNode tempNode = signatoryinfoNode;
                                        if (signatoryinfoNode.SelectSingleNode("signatoryname") != null)
                                        {
                                            count1++;
                                            string signatoryName = signatoryinfoNode.SelectSingleNode("signatoryname").InnerText;
                                            nameOfNextSignatory = signatoryName;
                                            if (!string.IsNullOrEmpty(signatoryName) && signatoryName.ToLower().Equals(strLoginId.ToLower()))
                                            {
                                                XmlNode statusNode = signatoryinfoNode.SelectSingleNode("hasdeclined");
                                                XmlNode parentstatusNode = signatoryinfoNode.SelectSingleNode("hasdeclined");
                                                if (statusNode != null)
                                                {
                                                    statusNode.InnerText = strDeclineStatus;
                                                    signatoryinfoNode.ReplaceChild(statusNode, parentstatusNode);
                                                }
                                                XmlNode reasonNode = signatoryinfoNode.SelectSingleNode("declinedreason");
                                                XmlNode parentreasonNode = signatoryinfoNode.SelectSingleNode("declinedreason");
                                                if (reasonNode != null)
                                                {
                                                    reasonNode.InnerText = strDeclineReason;
                                                    signatoryinfoNode.ReplaceChild(reasonNode, parentreasonNode);
                                                }
                                                XmlNode SignDateTimenode = signatoryinfoNode.SelectSingleNode("signdatetime");
                                                XmlNode parentSignDateTimenode = signatoryinfoNode.SelectSingleNode("signdatetime");
                                                if (SignDateTimenode != null)
                                                {
                                                    SignDateTimenode.InnerText = DateTime.Now.ToString();
                                                    KHelper.fnCaptureInfoToLogs("66:", false);
                                                    signatoryinfoNode.ReplaceChild(SignDateTimenode, parentSignDateTimenode);
                                                    KHelper.fnCaptureInfoToLogs("67", false);
                                                }
                                                XmlNode hasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                                XmlNode parenthasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                                if (hasSignedNode != null)
                                                {
                                                    hasSignedNode.InnerText = "Yes";
                                                    signatoryinfoNode.ReplaceChild(hasSignedNode, parenthasSignedNode);
                                                    signatoryParentNode.ReplaceChild(signatoryinfoNode, tempNode);
                                                    node.ReplaceChild(signatoryParentNode, parentsignatoryNode);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                    XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                    if (docstatusNode != null)
                                    {
                                        docstatusNode.InnerText = Status;
                                        node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                        securedocumentparent1.ReplaceChild(node, parentnode);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                    }
                                    metadatatobeupdated = node.InnerXml;
                                    string strEncryptedData = SymmIOS.Encrypt(doc.InnerXml, Constants.IOSEXCHANGE);
                                    byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                    mySqlCommand = new MySqlCommand();
                                    mySqlCommand.Connection = connection;
                                    mySqlCommand.Transaction = transaction;
                                    mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                    MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                    MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                    MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob, gZipBufferCompressed.Length);

                                    parameter.Value = name;
                                    modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                    dataparameter.Value = gZipBufferCompressed;

                                    mySqlCommand.Parameters.Add(parameter);
                                    mySqlCommand.Parameters.Add(modifiedparameter);
                                    mySqlCommand.Parameters.Add(dataparameter);

                                    int ret = mySqlCommand.ExecuteNonQuery();
                                    if (ret >= 1)
                                    {
                                        KHelper.fnCaptureInfoToLogs("82" + ret, false);
                                        isupdated = true;
                                    }
                                    else
                                    {
                                        KHelper.fnCaptureInfoToLogs("83", false);
                                        isupdated = false;
                                    }
                                    if (orderOfSigning.Equals("sequential", StringComparison.OrdinalIgnoreCase))
                                        nextidtobeupdated = Status.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? 0 : count1;
                                    else
                                        nextidtobeupdated = 0;
                                    KHelper.fnCaptureInfoToLogs("84: " + nextidtobeupdated, false);
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                    KHelper.fnCaptureInfoToLogs("86",false);
                }
            }
            KHelper.fnCaptureInfoToLogs("87:"+ isupdated, false);
            return isupdated;
        }
        private static bool UpdateSignStatusofsignatory(string name, string strReferanceNo, string strLoginId, bool p,
            string strDeclineStatus,string strDeclineReason, out int nextidtobeupdated, MySqlConnection connection, MySqlTransaction transaction)
        {
            string Status = "In Progress";
            bool isupdated = false;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            try
            {
                nextidtobeupdated = 0;
                strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                mySqlCommand = new MySqlCommand(strquery, connection);
                mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = name;
                reader = mySqlCommand.ExecuteReader();
                if (reader.Read())
                {
                    string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    string strDecryptedData = string.Empty;
                    SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strDecryptedData);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedData);
                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                    if (nodelist.Count > 0)
                    {
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            XmlNode node = nodelist.Item(i);
                            XmlNode parentnode = nodelist.Item(i);
                            if (node["docreference"] != null)
                            {
                                string condition = node["docreference"].InnerText;
                                string orderOfSigning = node["signtype"].InnerText;
                                XmlNode signatoryParentNode = node.SelectSingleNode("signatories");
                                XmlNode parentsignatoryNode = node.SelectSingleNode("signatories");
                                XmlNodeList signatoryInfo1 = signatoryParentNode.SelectNodes("signatoryinfo");
                                if (condition.Equals(strReferanceNo, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                    XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                    int count = 0;
                                    foreach (XmlNode signatoryinfoNode in signatoryInfo1)
                                    {
                                        XmlNode hasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                        string name1 = signatoryinfoNode.SelectSingleNode("signatoryname").InnerText;
                                        if (!name1.Equals(strLoginId, StringComparison.OrdinalIgnoreCase)) //Exclude if the name is signatory
                                        {
                                            if (hasSignedNode.InnerText.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                                            {
                                                count++;
                                            }
                                        }
                                    }
                                    if (count == (signatoryInfo1.Count - 1))
                                    {
                                        Status = "Completed";
                                    }
                                    if (signatoryInfo1.Count == 1)
                                    {
                                        Status = "Completed";
                                    }
                                    int count1 = 0;
                                    foreach (XmlNode signatoryinfoNode in signatoryInfo1)
                                    {
                                        XmlNode tempNode = signatoryinfoNode;
                                        if (signatoryinfoNode.SelectSingleNode("signatoryname") != null)
                                        {
                                            count1++;
                                            string signatoryName = signatoryinfoNode.SelectSingleNode("signatoryname").InnerText;
                                            if (!string.IsNullOrEmpty(signatoryName) && signatoryName.ToLower().Equals(strLoginId.ToLower()))
                                            {
                                                XmlNode statusNode = signatoryinfoNode.SelectSingleNode("hasdeclined");
                                                XmlNode parentstatusNode = signatoryinfoNode.SelectSingleNode("hasdeclined");
                                                if (statusNode != null)
                                                {
                                                    statusNode.InnerText = strDeclineStatus;
                                                    signatoryinfoNode.ReplaceChild(statusNode, parentstatusNode);
                                                }
                                                XmlNode reasonNode = signatoryinfoNode.SelectSingleNode("declinedreason");
                                                XmlNode parentreasonNode = signatoryinfoNode.SelectSingleNode("declinedreason");
                                                if (reasonNode != null)
                                                {
                                                    reasonNode.InnerText = strDeclineReason;
                                                    signatoryinfoNode.ReplaceChild(reasonNode, parentreasonNode);
                                                }
                                                XmlNode SignDateTimenode = signatoryinfoNode.SelectSingleNode("signdatetime");
                                                XmlNode parentSignDateTimenode = signatoryinfoNode.SelectSingleNode("signdatetime");
                                                if (SignDateTimenode != null)
                                                {
                                                    SignDateTimenode.InnerText = DateTime.Now.ToString();
                                                    KHelper.fnCaptureInfoToLogs("66:", false);
                                                    signatoryinfoNode.ReplaceChild(SignDateTimenode, parentSignDateTimenode);
                                                    KHelper.fnCaptureInfoToLogs("67", false);
                                                }

                                                XmlNode hasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                                XmlNode parenthasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                                if (hasSignedNode != null)
                                                {
                                                    hasSignedNode.InnerText = "Yes";
                                                    signatoryinfoNode.ReplaceChild(hasSignedNode, parenthasSignedNode);
                                                    signatoryParentNode.ReplaceChild(signatoryinfoNode, tempNode);
                                                    node.ReplaceChild(signatoryParentNode, parentsignatoryNode);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                    XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                    if (docstatusNode != null)
                                    {
                                        docstatusNode.InnerText = Status;
                                        node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                        securedocumentparent1.ReplaceChild(node, parentnode);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                    }
                                    string strEncryptedData = SymmIOS.Encrypt(doc.InnerXml, Constants.IOSEXCHANGE);
                                    byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                    mySqlCommand = new MySqlCommand();
                                    mySqlCommand.Connection = connection;
                                    mySqlCommand.Transaction = transaction;
                                    mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                    MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                    MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                    MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob, gZipBufferCompressed.Length);

                                    parameter.Value = name;
                                    modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                    dataparameter.Value = gZipBufferCompressed;

                                    mySqlCommand.Parameters.Add(parameter);
                                    mySqlCommand.Parameters.Add(modifiedparameter);
                                    mySqlCommand.Parameters.Add(dataparameter);

                                    int ret = mySqlCommand.ExecuteNonQuery();
                                    if (ret >= 1)
                                    {
                                        KHelper.fnCaptureInfoToLogs("82" + ret, false);
                                        isupdated = true;
                                    }
                                    else
                                    {
                                        KHelper.fnCaptureInfoToLogs("83", false);
                                        isupdated = false;
                                    }
                                    nextidtobeupdated = Status.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? 0 : count1;
                                    KHelper.fnCaptureInfoToLogs("84: " + nextidtobeupdated, false);
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                    KHelper.fnCaptureInfoToLogs("86", false);
                }
            }
            KHelper.fnCaptureInfoToLogs("87:" + isupdated, false);
            return isupdated;
        }
        public static bool fnUpdatesignatoriesfromhybridputdoc(MySqlConnection connection, string strReferanceNo, 
            string strLoginId, string strHasDeclined, string strDeclineReason, out string owner, 
            string machine_name = "", string machine_ip = "")
        {
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            bool isupdated = false;
            MySqlTransaction transaction = null;
            owner = "";
            try
            {
                strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                mySqlCommand = new MySqlCommand(strquery, connection);
                mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = strLoginId;
                reader = mySqlCommand.ExecuteReader();
                if (reader.Read())
                {
                    string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    string strDecryptedData = string.Empty;
                    SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strDecryptedData);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedData);
                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                    if (nodelist.Count > 0)
                    {
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            XmlNode node = nodelist.Item(i);
                            if (node["docreference"] != null && node["lid"] != null)
                            {
                                string foundreferenceno = node["docreference"].InnerText;
                                string owneremail = node["lid"].InnerText;
                                owner = owneremail;
                                string signtype = node["signtype"].InnerText;
                                string documentName = node["docname"].InnerText;
                                if (!String.IsNullOrEmpty(owneremail) &&
                                    foundreferenceno.Equals(strReferanceNo,
                                        StringComparison.OrdinalIgnoreCase))
                                {
                                    int nextidtobeupdated = 0;

                                    bool updatestatus = false;
                                    XmlNode signatoryNode = node.SelectSingleNode("signatories");
                                    XmlNodeList signatoryInfo1 =
                                        signatoryNode.SelectNodes("signatoryinfo");
                                    List<SignatoryInfo> signatoryinfotobenotified = new List<SignatoryInfo>();

                                    if (signtype.Equals("Parallel",
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        nextidtobeupdated = signatoryInfo1.Count;
                                    }
                                    else
                                    {
                                        if (signatoryInfo1.Count > 0)
                                        {
                                            for (int j = 0; j < signatoryInfo1.Count; j++)
                                            {
                                                XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                                if (signatoryinfoNode["signatoryname"] != null)
                                                {
                                                    string name =
                                                        signatoryinfoNode["signatoryname"].InnerText;
                                                    if (name.Equals(strLoginId, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        nextidtobeupdated = j;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }


                                    transaction = connection.BeginTransaction();
                                    if (signatoryInfo1.Count > 0)
                                    {
                                        int nextindextobeupdated = 0;
                                        string nexttobenotified = "";
                                        string metadatatobeupdatated = "";
                                        for (int j = 0; j <= nextidtobeupdated; j++)
                                        {
                                            XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                            string name = "";
                                            if (signatoryinfoNode != null &&
                                                signatoryinfoNode["signatoryname"] != null)
                                            {
                                                name = signatoryinfoNode["signatoryname"].InnerText;
                                                string signOrder =
                                                    signatoryinfoNode["signatoryorder"].InnerText;
                                                signatoryinfotobenotified.Add(new SignatoryInfo { SignatoryName = name, SignatoryOrderforNotification = Convert.ToInt32(signOrder) });
                                                updatestatus = UpdateSignStatusofsignatoryForHybrid(name, strReferanceNo, strLoginId, false, strHasDeclined, strDeclineReason, out nextindextobeupdated, connection, transaction,out nexttobenotified,out metadatatobeupdatated);
                                            }
                                        }
                                        if (updatestatus)
                                        {
                                            if (nextindextobeupdated != 0&&signtype.Equals("sequential",StringComparison.OrdinalIgnoreCase)&&signatoryInfo1.Count!=nextindextobeupdated)
                                            {
                                                string notifynextsignatory = "";
                                                XmlNode signatoryinfoNode = signatoryInfo1.Item(nextindextobeupdated);
                                                string nameofnotified = string.Empty;
                                                if (signatoryinfoNode != null &&
                                                    signatoryinfoNode["signatoryname"] != null)
                                                {
                                                    nameofnotified = signatoryinfoNode["signatoryname"].InnerText;
                                                }
                                                bool updatenextsignatory = updateNextSignatoryFromHybrid(strReferanceNo, metadatatobeupdatated, out notifynextsignatory, 
                                                    connection, nameofnotified, transaction);
                                                if (updatenextsignatory)
                                                {
                                                    transaction.Commit();
                                                    transaction = null;
                                                    isupdated = true;
                                                }
                                                else
                                                {
                                                    if (transaction != null)
                                                    {
                                                        transaction.Rollback();
                                                        KHelper.fnCaptureInfoToLogs("89. rolling back", false);
                                                        transaction = null;
                                                    }
                                                    isupdated = false;
                                                }
                                            }
                                            else
                                            {
                                                transaction.Commit();
                                                transaction = null;
                                                isupdated = true;
                                            }
                                            if (isupdated && !string.IsNullOrWhiteSpace(machine_name) && !string.IsNullOrWhiteSpace(machine_ip)) {
                                                make_entry_in_transactions_for_optimization(strLoginId, metadatatobeupdatated, "DOCUMENT_SIGNED", machine_name, machine_ip, connection);
                                            }
                                        }
                                        else
                                        {
                                            if (transaction != null)
                                            {
                                                transaction.Rollback();
                                                KHelper.fnCaptureInfoToLogs("89. rolling back", false);
                                                transaction = null;
                                            }
                                            isupdated = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                if (transaction != null)
                {
                    transaction.Rollback();
                    KHelper.fnCaptureInfoToLogs("89. rolling back", false);
                    transaction = null;
                }
                isupdated = false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                    KHelper.fnCaptureInfoToLogs("91:", false);
                }
            }
            KHelper.fnCaptureInfoToLogs("92:" + isupdated, false);
            return isupdated;
        }

        public static bool UpdateFileStatusandSignStatusofowner(string secureSignMetadataFileSignatory, string strReferanceNo, 
            string strLoginId,string strIndividualFolderPath, string strDeclineStatus, string strDeclineReason, 
            out int nextidtobeupdated, out string Status, MySqlConnection connection,
            MySqlTransaction transaction)
        {
            Status = "In Progress";
            bool signStatus = false;
            try
            {
                nextidtobeupdated = 0;

                if (File.Exists(secureSignMetadataFileSignatory))
                {
                    string encryptedattachment = string.Empty;
                    using (FileStream reader = new FileStream(secureSignMetadataFileSignatory, FileMode.Open, FileAccess.Read))
                    {
                        byte[] bytes = new byte[reader.Length];
                        int numBytesToRead = (int)reader.Length;
                        int numBytesRead = 0;
                        while (numBytesToRead > 0)
                        {
                            // Read may return anything from 0 to numBytesToRead.
                            int n = reader.Read(bytes, numBytesRead, numBytesToRead);

                            // Break when the end of the file is reached.
                            if (n == 0)
                                break;

                            numBytesRead += n;
                            numBytesToRead -= n;
                        }
                        encryptedattachment = UTF8Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    }
                    string strDecryptedAttachment = string.Empty;
                    SymmIOS.Decrypt(encryptedattachment, Constants.IOSEXCHANGE, ref strDecryptedAttachment);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedAttachment);
                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                    if (nodelist.Count > 0)
                    {
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            XmlNode node = nodelist.Item(i);
                            XmlNode parentnode = nodelist.Item(i);
                            if (node["docreference"] != null)
                            {
                                string conditionofnode = node["docreference"].InnerText;
                                string orderOfSigning = node["signtype"].InnerText;
                                XmlNode signatoryNode = node.SelectSingleNode("signatories");
                                XmlNode parentsignatoryNode = node.SelectSingleNode("signatories");
                                XmlNodeList signatoryInfo1 = signatoryNode.SelectNodes("signatoryinfo");
                                if (conditionofnode.Equals(strReferanceNo, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                    XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                    int count = 0;
                                    foreach (XmlNode signatoryinfoNode in signatoryInfo1)
                                    {
                                        XmlNode hasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                        string name1 = signatoryinfoNode.SelectSingleNode("signatoryname").InnerText;
                                        if (!name1.Equals(strLoginId, StringComparison.OrdinalIgnoreCase)) 
                                        {
                                            if (hasSignedNode.InnerText.Equals("Yes", StringComparison.OrdinalIgnoreCase))
                                            {
                                                count++;
                                            }
                                        }
                                    }
                                    if (count == (signatoryInfo1.Count - 1))
                                    {
                                        Status = "Completed";
                                    }
                                    if (signatoryInfo1.Count == 1)
                                    {
                                        Status = "Completed";
                                    }
                                    int count1 = 0;
                                    foreach (XmlNode signatoryinfoNode in signatoryInfo1)
                                    {
                                        XmlNode tempNode = signatoryinfoNode;
                                        if (signatoryinfoNode.SelectSingleNode("signatoryname") != null)
                                        {
                                            count1++;
                                            string name = signatoryinfoNode.SelectSingleNode("signatoryname").InnerText;
                                            if (!string.IsNullOrEmpty(name) && name.ToLower().Equals(strLoginId.ToLower()))
                                            {
                                                XmlNode statusNode = signatoryinfoNode.SelectSingleNode("hasdeclined");
                                                XmlNode parentstatusNode = signatoryinfoNode.SelectSingleNode("hasdeclined");
                                                if (statusNode != null)
                                                {
                                                    statusNode.InnerText = strDeclineStatus;
                                                    signatoryinfoNode.ReplaceChild(statusNode, parentstatusNode);
                                                }
                                                XmlNode reasonNode = signatoryinfoNode.SelectSingleNode("declinedreason");
                                                XmlNode parentreasonNode = signatoryinfoNode.SelectSingleNode("declinedreason");
                                                if (reasonNode != null)
                                                {
                                                    reasonNode.InnerText = strDeclineReason;
                                                    signatoryinfoNode.ReplaceChild(reasonNode, parentreasonNode);
                                                }
                                                XmlNode SignDateTimenode = signatoryinfoNode.SelectSingleNode("signdatetime");
                                                XmlNode parentSignDateTimenode = signatoryinfoNode.SelectSingleNode("signdatetime");
                                                if (SignDateTimenode != null)
                                                {
                                                    SignDateTimenode.InnerText = DateTime.Now.ToString();
                                                    signatoryinfoNode.ReplaceChild(SignDateTimenode, parentSignDateTimenode);
                                                }

                                                XmlNode hasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                                XmlNode parenthasSignedNode = signatoryinfoNode.SelectSingleNode("hassigned");
                                                if (hasSignedNode != null)
                                                {
                                                    hasSignedNode.InnerText = "Yes";
                                                    signatoryinfoNode.ReplaceChild(hasSignedNode, parenthasSignedNode);
                                                    signatoryNode.ReplaceChild(signatoryinfoNode, tempNode);
                                                    node.ReplaceChild(signatoryNode, parentsignatoryNode);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                    XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                    if (docstatusNode != null)
                                    {
                                        docstatusNode.InnerText = Status;
                                        node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                        securedocumentparent1.ReplaceChild(node, parentnode);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                    }
                                    if (Status.Equals("In Progress",StringComparison.OrdinalIgnoreCase) && orderOfSigning.Equals("Sequential", StringComparison.OrdinalIgnoreCase))
                                    {
                                        string notifynextsignatory = "";
                                        signStatus = updateNextSignatory(strReferanceNo,Status, strIndividualFolderPath, signatoryInfo1, count1, node.InnerXml, orderOfSigning, out notifynextsignatory,
                                            connection, transaction);
                                    }
                                    else
                                    {
                                        signStatus = true;
                                    }
                                    if (signStatus)
                                    {
                                        doc.Save(secureSignMetadataFileSignatory);
                                        KHelper.EncryptFileData(secureSignMetadataFileSignatory);
                                    }
                                    else
                                    {
                                        signStatus = false;
                                    }
                                    nextidtobeupdated = Status.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? 0 : count1;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            return signStatus;
        }

        public static bool updateNextSignatory(string strReferanceNo,string Status, string strIndividualFolderPath, XmlNodeList signatoryInfo1,
            int signatoryindexToBeUpdated, string metadata, string signmethod, out string strError, MySqlConnection connection,
            MySqlTransaction transaction)
        {
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            bool isupdated = false;
            strError = "";
            try
            {
                if ((signatoryInfo1.Count != signatoryindexToBeUpdated)&&signmethod.Equals("Sequential",StringComparison.OrdinalIgnoreCase))
                {
                    strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                    if (Status.Equals("In Progress"))
                    {
                        XmlNode notifynextsignatory = signatoryInfo1[signatoryindexToBeUpdated];
                        string nameleftToNotify = notifynextsignatory.SelectSingleNode("signatoryname").InnerText;
                        nameleftToNotify = nameleftToNotify.ToLower();

                        mySqlCommand = new MySqlCommand(strquery, connection);
                        mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = nameleftToNotify;
                        reader = mySqlCommand.ExecuteReader();
                        if (reader.Read())
                        {
                            string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                            string strDecryptedData = string.Empty;

                            if (!SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strDecryptedData))
                            {
                                strError = "Unable to save document metadata for signatories";
                                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), null,
                                    "Unable to decrypt the secure sign metadata file");
                            }
                            else
                            {
                                {
                                    bool saveflag = false;
                                    XmlDocument doc = new XmlDocument();
                                    string newspecificXmlData = "";
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        doc.LoadXml(strDecryptedData);

                                    }
                                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                                    if (nodelist.Count > 0)
                                    {
                                        XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                                        metadatachildnode.InnerXml = metadata;
                                        XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                                        XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                                        metadatabaseparent1.AppendChild(metadatachildnode);
                                        doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                        newspecificXmlData = doc.InnerXml;
                                        saveflag = true;
                                    }
                                    else if (string.IsNullOrEmpty(strDecryptedData))
                                    {
                                        string secXmlData = "<securedocument>" + "<metadata>" + metadata + "</metadata>" +
                                                            "</securedocument>";
                                        newspecificXmlData = secXmlData;
                                        saveflag = true;
                                    }
                                    else
                                    {
                                        XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                                        metadatachildnode.InnerXml = metadata;
                                        XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                                        XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                                        metadatabaseparent1.AppendChild(metadatachildnode);
                                        doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                        newspecificXmlData = doc.InnerXml;
                                        saveflag = true;
                                    }
                                    if (saveflag)
                                    {
                                        if (reader != null)
                                        {
                                            reader.Close();
                                            reader = null;
                                        }
                                        string strEncryptedData = SymmIOS.Encrypt(newspecificXmlData, Constants.IOSEXCHANGE);
                                        byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                        mySqlCommand = new MySqlCommand();
                                        mySqlCommand.Connection = connection;
                                        mySqlCommand.Transaction = transaction;
                                        mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                        MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                        MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                        MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob,
                                            gZipBufferCompressed.Length);

                                        parameter.Value = nameleftToNotify;
                                        modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                        dataparameter.Value = gZipBufferCompressed;

                                        mySqlCommand.Parameters.Add(parameter);
                                        mySqlCommand.Parameters.Add(modifiedparameter);
                                        mySqlCommand.Parameters.Add(dataparameter);

                                        int ret = mySqlCommand.ExecuteNonQuery();
                                        if (ret >= 1)
                                            isupdated = true;
                                        else
                                            isupdated = false;

                                    }
                                }
                            }
                        }
                        else
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader = null;
                            }
                            string secXmlData = "<securedocument>" + "<metadata>" + metadata + "</metadata>" + "</securedocument>";
                            string strEncryptedData = SymmIOS.Encrypt(secXmlData, Constants.IOSEXCHANGE);
                            byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                            mySqlCommand = new MySqlCommand();
                            mySqlCommand.Connection = connection;
                            mySqlCommand.Transaction = transaction;
                            mySqlCommand.CommandText =
                                "INSERT INTO securesign (email_id, metadata, modified) VALUES (?email_id, ?metadata, ?modified);";

                            MySqlParameter parameter = new MySqlParameter("?email_id", MySqlDbType.VarChar);

                            MySqlParameter modifiedparameter = new MySqlParameter("?modified", MySqlDbType.Text);

                            MySqlParameter dataparameter = new MySqlParameter("?metadata", MySqlDbType.Blob,
                                gZipBufferCompressed.Length);

                            parameter.Value = nameleftToNotify;
                            modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                            dataparameter.Value = gZipBufferCompressed;

                            mySqlCommand.Parameters.Add(parameter);
                            mySqlCommand.Parameters.Add(modifiedparameter);
                            mySqlCommand.Parameters.Add(dataparameter);

                            int ret = mySqlCommand.ExecuteNonQuery();
                            if (ret >= 1)
                                isupdated = true;
                            else
                                isupdated = false;
                        }
                    }
                }
                else
                    isupdated = true;
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return isupdated;
        }
        public static bool updateNextSignatoryFromHybrid(string strReferanceNo, string metadata, out string strError, 
            MySqlConnection connection,string name, MySqlTransaction transaction)
        {
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            bool isupdated = false;
            strError = "";
            try
                {
                name = name.ToLower();
                strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";
                mySqlCommand = new MySqlCommand(strquery, connection);
                mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = name;
                reader = mySqlCommand.ExecuteReader();
                if (reader.Read())
                {
                    string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                    string strDecryptedData = string.Empty;

                    if (!SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strDecryptedData))
                    {
                        strError = "Unable to save document metadata for signatories";
                        KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                            System.Reflection.MethodBase.GetCurrentMethod().ToString(), null,
                            "Unable to decrypt the secure sign metadata file");
                    }
                    else
                    {
                        {
                            bool saveflag = false;
                            XmlDocument doc = new XmlDocument();
                            string newspecificXmlData = "";
                            if (!string.IsNullOrEmpty(data))
                            {
                                doc.LoadXml(strDecryptedData);

                            }
                            XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                            if (nodelist.Count > 0)
                            {
                                XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                                metadatachildnode.InnerXml = metadata;
                                XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                                XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                                metadatabaseparent1.AppendChild(metadatachildnode);
                                doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                newspecificXmlData = doc.InnerXml;
                                saveflag = true;
                            }
                            else if (string.IsNullOrEmpty(strDecryptedData))
                            {
                                string secXmlData = "<securedocument>" + "<metadata>" + metadata + "</metadata>" +
                                                    "</securedocument>";
                                newspecificXmlData = secXmlData;
                                saveflag = true;
                            }
                            else
                            {
                                XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                                metadatachildnode.InnerXml = metadata;
                                XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                                XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                                metadatabaseparent1.AppendChild(metadatachildnode);
                                doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                newspecificXmlData = doc.InnerXml;
                                saveflag = true;
                            }
                            if (saveflag)
                            {
                                if (reader != null)
                                {
                                    reader.Close();
                                    reader = null;
                                }
                                string strEncryptedData = SymmIOS.Encrypt(newspecificXmlData, Constants.IOSEXCHANGE);
                                byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                mySqlCommand = new MySqlCommand();
                                mySqlCommand.Connection = connection;
                                mySqlCommand.Transaction = transaction;
                                mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob,
                                    gZipBufferCompressed.Length);

                                parameter.Value = name;
                                modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                dataparameter.Value = gZipBufferCompressed;

                                mySqlCommand.Parameters.Add(parameter);
                                mySqlCommand.Parameters.Add(modifiedparameter);
                                mySqlCommand.Parameters.Add(dataparameter);

                                int ret = mySqlCommand.ExecuteNonQuery();
                                if (ret >= 1)
                                    isupdated = true;
                                else
                                    isupdated = false;

                            }
                        }
                    }
                }
                else
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    string secXmlData = "<securedocument>" + "<metadata>" + metadata + "</metadata>" + "</securedocument>";
                    string strEncryptedData = SymmIOS.Encrypt(secXmlData, Constants.IOSEXCHANGE);
                    byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                    mySqlCommand = new MySqlCommand();
                    mySqlCommand.Connection = connection;
                    mySqlCommand.CommandText =
                        "INSERT INTO securesign (email_id, metadata, modified) VALUES (?email_id, ?metadata, ?modified);";

                    MySqlParameter parameter = new MySqlParameter("?email_id", MySqlDbType.VarChar,256);

                    MySqlParameter modifiedparameter = new MySqlParameter("?modified", MySqlDbType.Text);

                    MySqlParameter dataparameter = new MySqlParameter("?metadata", MySqlDbType.Blob,
                        gZipBufferCompressed.Length);

                    parameter.Value = name;
                    modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    dataparameter.Value = gZipBufferCompressed;

                    mySqlCommand.Parameters.Add(parameter);
                    mySqlCommand.Parameters.Add(modifiedparameter);
                    mySqlCommand.Parameters.Add(dataparameter);

                    int ret = mySqlCommand.ExecuteNonQuery();
                    if (ret >= 1)
                        isupdated = true;
                    else
                        isupdated = false;
                }
                }
                catch(Exception ex)
                {
                if (transaction != null)
                {
                    transaction.Rollback();
                    KHelper.fnCaptureInfoToLogs("89. rolling back", false);
                    transaction = null;
                }
                isupdated = false; 
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                    isupdated = false;
                }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return isupdated;
        }
       


        public static bool fnDeleteDocumentMetaData(string strIndividualFolderPath, string strLoginID,
            string referenceno, out string strError)
        {
            bool isdeleted = false;
            strError = "";
            try
            {
                string strDocPath = Path.Combine(strIndividualFolderPath, strLoginID, "Created");
                string secureSignMetadataFileDocOwner = Path.Combine(strDocPath, "metadata.xml");
                if (File.Exists(secureSignMetadataFileDocOwner))
                {
                    string encryptedData = System.IO.File.ReadAllText(secureSignMetadataFileDocOwner);
                    string strDecryptedData = string.Empty;
                    SymmIOS.Decrypt(encryptedData, Constants.IOSEXCHANGE, ref strDecryptedData);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedData);
                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                    if (nodelist.Count > 0)
                    {
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            XmlNode node = nodelist.Item(i);
                            if (node["docreference"] != null && node["lid"] != null)
                            {
                                string conditionofnode = node["docreference"].InnerText;
                                string conditionofownernode = node["lid"].InnerText;
                                if (conditionofnode.Equals(referenceno, StringComparison.OrdinalIgnoreCase)&& conditionofownernode.Equals(strLoginID, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode signatoryNodeList = node.SelectSingleNode("signatories");
                                    XmlNodeList signatoryList = signatoryNodeList.SelectNodes("signatoryinfo");
                                    bool hasanySigned = false;
                                    if (signatoryList.Count > 0)
                                    {
                                        for (int j = 0; j < signatoryList.Count; j++)
                                        {
                                            XmlNode signatoryNode = signatoryList.Item(j);
                                            string hasSignednode = signatoryNode["hassigned"].InnerText;
                                            if(hasSignednode.ToLower().Equals("yes"))
                                            {
                                                hasanySigned = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (hasanySigned)
                                    {
                                        XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                        XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                        securedocumentparent1.RemoveChild(node);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);

                                        XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                        XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                        if (docstatusNode != null)
                                        {
                                            docstatusNode.InnerText = "Deleted";
                                            node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                            securedocumentparent1.AppendChild(node);
                                            doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                        }
                                    }
                                    else
                                    {
                                        XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                        XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                        securedocumentparent1.RemoveChild(node);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                    }
                                    doc.Save(secureSignMetadataFileDocOwner);
                                    KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                                    isdeleted = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    strError = string.Concat("Can not delete document , file: ",
                                secureSignMetadataFileDocOwner,
                                " does not exists");
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to delete document";
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                                  MethodBase.GetCurrentMethod().ToString(), ex,"");
                return false;
            }
            return isdeleted;
        }
        public static bool fnDeleteSignatoryDocumnetMetadata(string referenceno,
            out string strError,MySqlConnection  connection,string strsignatorylist)
        {
            bool isdeleted = false;
            strError = "";
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            String selectstr = "";
            try
            {
                List<string> signatorylist = strsignatorylist.Split(new char[] { ','
 }, StringSplitOptions.RemoveEmptyEntries).ToList();
                for (int k = 0; k < signatorylist.Count; k++)
                {
                    string mailId = signatorylist[k];
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    selectstr = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";

                    mySqlCommand = new MySqlCommand(selectstr, connection);

                    mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = mailId;

                    reader = mySqlCommand.ExecuteReader();

                    if (reader.Read())
                    {
                        string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                        }
                        string strdecryptedattachment = string.Empty;
                        SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strdecryptedattachment);

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(strdecryptedattachment);
                        XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                        if (nodelist.Count > 0)
                        {
                            for (int i = 0; i < nodelist.Count; i++)
                            {
                                XmlNode node = nodelist.Item(i);
                                if (node["docreference"] != null)
                                {
                                    string conditionofnode = node["docreference"].InnerText;
                                    if (conditionofnode.Equals(referenceno, StringComparison.OrdinalIgnoreCase))
                                    {
                                        XmlNode signatoryNodeList = node.SelectSingleNode("signatories");
                                        XmlNodeList signatoryList = signatoryNodeList.SelectNodes("signatoryinfo");
                                        bool hasanySigned = false;
                                        if (signatoryList.Count > 0)
                                        {
                                            for (int j = 0; j < signatoryList.Count; j++)
                                            {
                                                XmlNode signatoryNode = signatoryList.Item(j);
                                                string hasSignednode = signatoryNode["hassigned"].InnerText;
                                                if (hasSignednode.ToLower().Equals("yes"))
                                                {
                                                    hasanySigned = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (hasanySigned)
                                        {
                                            XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                            XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                            securedocumentparent1.RemoveChild(node);
                                            doc.ReplaceChild(securedocumentparent1, securedocumentparent);

                                            XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                            XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                            if (docstatusNode != null)
                                            {
                                                docstatusNode.InnerText = "Deleted";
                                                node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                                securedocumentparent1.AppendChild(node);
                                                doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                            }
                                        }
                                        else
                                        {
                                            XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                            XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                            securedocumentparent1.RemoveChild(node);
                                            doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                        }
                                        string strEncryptedData = SymmIOS.Encrypt(doc.InnerXml, Constants.IOSEXCHANGE);
                                        byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                        mySqlCommand = new MySqlCommand();
                                        mySqlCommand.Connection = connection;
                                        mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                        MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                        MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                        MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob, gZipBufferCompressed.Length);

                                        parameter.Value = mailId;
                                        modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                        dataparameter.Value = gZipBufferCompressed;

                                        mySqlCommand.Parameters.Add(parameter);
                                        mySqlCommand.Parameters.Add(modifiedparameter);
                                        mySqlCommand.Parameters.Add(dataparameter);

                                        int ret = mySqlCommand.ExecuteNonQuery();
                                        if (ret >= 1)
                                        {
                                            isdeleted = true;
                                            break;
                                        }
                                        else
                                        {
                                            isdeleted =false; 
                                            break;
                                            
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        strError = "Unable to delete document from signatory";
                    }
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to delete document";
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                                  MethodBase.GetCurrentMethod().ToString(), ex, "");
                return false;
            }
            finally {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return isdeleted;
        }
        public static bool fnRecallSignatoryDocumnetMetadata(string referenceno,
          out string strError, MySqlConnection connection, string strsignatorylist)
        {
            bool isdeleted = false;
            strError = "";
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            String selectstr = "";
            try
            {
                List<string> signatorylist = strsignatorylist.Split(new char[] { ','
 }, StringSplitOptions.RemoveEmptyEntries).ToList();
                for (int k = 0; k < signatorylist.Count; k++)
                {
                    string mailId = signatorylist[k];
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    selectstr = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";

                    mySqlCommand = new MySqlCommand(selectstr, connection);

                    mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = mailId;

                    reader = mySqlCommand.ExecuteReader();

                    if (reader.Read())
                    {
                        string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                        }
                        string strdecryptedattachment = string.Empty;
                        SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strdecryptedattachment);

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(strdecryptedattachment);
                        XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                        if (nodelist.Count > 0)
                        {
                            for (int i = 0; i < nodelist.Count; i++)
                            {
                                XmlNode node = nodelist.Item(i);
                                if (node["docreference"] != null)
                                {
                                    string conditionofnode = node["docreference"].InnerText;
                                    XmlNode signatoryNodeList = node.SelectSingleNode("signatories");
                                    XmlNodeList signatoryList = signatoryNodeList.SelectNodes("signatoryinfo");
                                    if (conditionofnode.Equals(referenceno, StringComparison.OrdinalIgnoreCase))
                                    {
                                        XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                        XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                        securedocumentparent1.RemoveChild(node);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                        XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                        XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                        if (docstatusNode != null)
                                        {
                                            docstatusNode.InnerText = "Recalled";
                                            node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                            securedocumentparent1.AppendChild(node);
                                            doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                        }
                                        string strEncryptedData = SymmIOS.Encrypt(doc.InnerXml, Constants.IOSEXCHANGE);
                                        byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                        mySqlCommand = new MySqlCommand();
                                        mySqlCommand.Connection = connection;
                                        mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                        MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                        MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                        MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob, gZipBufferCompressed.Length);

                                        parameter.Value = mailId;
                                        modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                        dataparameter.Value = gZipBufferCompressed;

                                        mySqlCommand.Parameters.Add(parameter);
                                        mySqlCommand.Parameters.Add(modifiedparameter);
                                        mySqlCommand.Parameters.Add(dataparameter);

                                        int ret = mySqlCommand.ExecuteNonQuery();
                                        if (ret >= 1)
                                        {
                                            isdeleted = true;
                                            break;
                                        }
                                        else
                                        {
                                            isdeleted = false;
                                            break;
                                                                                   }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        strError = "Unable to delete document from signatory";
                    }
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to delete document";
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                                  MethodBase.GetCurrentMethod().ToString(), ex, "");
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return isdeleted;
        }

        public static bool fnRecallDocumentMetaData(string strIndividualFolderPath, string strLoginID,
            string referenceno, out string strError)
        {
            bool isdeleted = false;
            strError = "";
            try
            {
                string strDocPath = Path.Combine(strIndividualFolderPath, strLoginID, "Created");
                string secureSignMetadataFileDocOwner = Path.Combine(strDocPath, "metadata.xml");
                if (File.Exists(secureSignMetadataFileDocOwner))
                {
                    string encryptedData = System.IO.File.ReadAllText(secureSignMetadataFileDocOwner);
                    string strDecryptedData = string.Empty;
                    SymmIOS.Decrypt(encryptedData, Constants.IOSEXCHANGE, ref strDecryptedData);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedData);
                    XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                    if (nodelist.Count > 0)
                    {
                        for (int i = 0; i < nodelist.Count; i++)
                        {
                            XmlNode node = nodelist.Item(i);
                            if (node["docreference"] != null && node["lid"] != null)
                            {
                                string conditionofnode = node["docreference"].InnerText;
                                string conditionofownernode = node["lid"].InnerText;
                                if (conditionofnode.Equals(referenceno, StringComparison.OrdinalIgnoreCase) && conditionofownernode.Equals(strLoginID, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode signatoryNodeList = node.SelectSingleNode("signatories");
                                    XmlNodeList signatoryList = signatoryNodeList.SelectNodes("signatoryinfo");
                                    XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                    XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                    securedocumentparent1.RemoveChild(node);
                                    doc.ReplaceChild(securedocumentparent1, securedocumentparent);

                                    XmlNode docstatusNode = node.SelectSingleNode("docstatus");
                                    XmlNode parentdocstatusNode = node.SelectSingleNode("docstatus");
                                    if (docstatusNode != null)
                                    {
                                        docstatusNode.InnerText = "Recalled";
                                        node.ReplaceChild(docstatusNode, parentdocstatusNode);
                                        securedocumentparent1.AppendChild(node);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                    }
                                    doc.Save(secureSignMetadataFileDocOwner);
                                    KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                                    isdeleted = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    strError = string.Concat("Can not recall document , file: ",
                                secureSignMetadataFileDocOwner,
                                " does not exists");
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to Recall Document";
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                                  MethodBase.GetCurrentMethod().ToString(), ex,"");
                return false;
            }
            return isdeleted;
        }

        public static bool fnSaveDocumentMetaData(string strIndividualFolderPath, string strLoginID,
            string xmlparameter,
            string docRefNo, List<string> signatories, out string strError)
        {
            bool isSaved = false;
            strError = "";
            try
            {
                strLoginID = strLoginID.ToLower();
                string strDocPath = Path.Combine(strIndividualFolderPath, strLoginID, "Created");
                string secureSignMetadataFileDocOwner = Path.Combine(strDocPath, "metadata.xml");

                if (!Directory.Exists(strIndividualFolderPath))
                {
                    Directory.CreateDirectory(strIndividualFolderPath);
                } //Create the folder if does not exists

                if (!Directory.Exists(Path.Combine(strIndividualFolderPath, strLoginID)))
                {
                    Directory.CreateDirectory(Path.Combine(strIndividualFolderPath, strLoginID));
                } //Create the folder if does not exists

                //Create the folder if does not exists
                if (!Directory.Exists(Path.Combine(strIndividualFolderPath, strLoginID, "Created")))
                {
                    Directory.CreateDirectory(Path.Combine(strIndividualFolderPath, strLoginID, "Created"));
                } //Create the folder if does not exists

                if (File.Exists(secureSignMetadataFileDocOwner))
                {
                    string encryptedData = System.IO.File.ReadAllText(secureSignMetadataFileDocOwner);
                    string strDecryptedData = string.Empty;
                    if (!SymmIOS.Decrypt(encryptedData, Constants.IOSEXCHANGE, ref strDecryptedData))
                    {
                        strError = "Unable to save document";
                        KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                        MethodBase.GetCurrentMethod().ToString(), null, "Unable to decrypt the secure sign metadata file");
                    }
                    else
                    {
                        XmlDocument doc = new XmlDocument();
                        if (!string.IsNullOrEmpty(encryptedData))
                        {
                            doc.LoadXml(strDecryptedData);
                        }
                        XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                        if (nodelist.Count > 0)
                        {
                            XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                            metadatachildnode.InnerXml = xmlparameter;
                            XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                            XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                            metadatabaseparent1.AppendChild(metadatachildnode);
                            doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                            doc.Save(secureSignMetadataFileDocOwner);
                            KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                            isSaved = true;
                        }
                        else if (string.IsNullOrEmpty(encryptedData))
                        {
                            string secXmlData = "<securedocument>" + "<metadata>" + xmlparameter + "</metadata>" + "</securedocument>";
                            System.IO.File.WriteAllText(secureSignMetadataFileDocOwner, secXmlData);
                            KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                            isSaved = true;
                        }
                        else
                        {
                            XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                            metadatachildnode.InnerXml = xmlparameter;
                            XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                            XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                            metadatabaseparent1.AppendChild(metadatachildnode);
                            doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                            doc.Save(secureSignMetadataFileDocOwner);
                            KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                            isSaved = true;
                        }
                    }
                }
                else
                {
                    string secXmlData = "<securedocument>" + "<metadata>" + xmlparameter + "</metadata>" + "</securedocument>";
                    System.IO.File.WriteAllText(secureSignMetadataFileDocOwner, secXmlData);
                    KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                    isSaved = true;
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            return isSaved;
        }



        public static bool fnSaveSignatoriesMetaData(string strIndividualFolderPath, string strLoginID,
            string xmlparameter, string docRefNo, List<string> signatories, out string strError, MySqlConnection connection,
            string action,string machine_ip,string machine_name)
        {
            bool isSaved = false;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            strError = "";
            try
            {
                strLoginID = strLoginID.ToLower();
                foreach (var item in signatories)
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    string mailId = item.ToLower();
                    strquery = "SELECT metadata FROM securesign WHERE Lower(email_id)=Lower(@email_id)";

                    mySqlCommand = new MySqlCommand(strquery, connection);

                    mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = mailId;

                    reader = mySqlCommand.ExecuteReader();

                    if (reader.Read())
                    {
                        string data = System.Text.Encoding.UTF8.GetString((byte[])reader["metadata"]).ToString();
                        string strDecryptedData = string.Empty;
                        if (!SymmIOS.Decrypt(data, Constants.IOSEXCHANGE, ref strDecryptedData))
                        {
                            strError = "Unable to save document metadata for signatories";
                            KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                                System.Reflection.MethodBase.GetCurrentMethod().ToString(), null,
                                "Unable to decrypt the secure sign metadata file");
                        }
                        else
                        {
                            {
                                bool saveflag = false;
                                XmlDocument doc = new XmlDocument();
                                string newspecificXmlData = "";
                                if (!string.IsNullOrEmpty(data))
                                {
                                    doc.LoadXml(strDecryptedData);

                                }
                                XmlNodeList nodelist = doc.SelectNodes("/securedocument/metadata");
                                if (nodelist.Count > 0)
                                {
                                    XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                                    metadatachildnode.InnerXml = xmlparameter;
                                    XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                                    XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                                    metadatabaseparent1.AppendChild(metadatachildnode);
                                    doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                    newspecificXmlData = doc.InnerXml;
                                    saveflag = true;
                                }
                                else if (string.IsNullOrEmpty(strDecryptedData))
                                {
                                    string secXmlData = "<securedocument>" + "<metadata>" + xmlparameter + "</metadata>" +
                                                        "</securedocument>";
                                    newspecificXmlData = secXmlData;
                                    saveflag = true;
                                }
                                else
                                {
                                    XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                                    metadatachildnode.InnerXml = xmlparameter;
                                    XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                                    XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                                    metadatabaseparent1.AppendChild(metadatachildnode);
                                    doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                    newspecificXmlData = doc.InnerXml;
                                    saveflag = true;
                                }
                                if (saveflag)
                                {
                                    if (reader != null)
                                    {
                                        reader.Close();
                                        reader = null;
                                    }
                                    string strEncryptedData = SymmIOS.Encrypt(newspecificXmlData, Constants.IOSEXCHANGE);
                                    byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                                    mySqlCommand = new MySqlCommand();
                                    mySqlCommand.Connection = connection;
                                    mySqlCommand.CommandText = "UPDATE securesign SET metadata=@metadata,modified=@modified where Lower(email_id)=Lower(@email_id)";

                                    MySqlParameter parameter = new MySqlParameter("@email_id", MySqlDbType.VarChar);

                                    MySqlParameter modifiedparameter = new MySqlParameter("@modified", MySqlDbType.Text);

                                    MySqlParameter dataparameter = new MySqlParameter("@metadata", MySqlDbType.Blob,
                                        gZipBufferCompressed.Length);

                                    parameter.Value = mailId;
                                    modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                    dataparameter.Value = gZipBufferCompressed;

                                    mySqlCommand.Parameters.Add(parameter);
                                    mySqlCommand.Parameters.Add(modifiedparameter);
                                    mySqlCommand.Parameters.Add(dataparameter);

                                    int ret = mySqlCommand.ExecuteNonQuery();
                                    if (ret >= 1)
                                        isSaved = true;
                                    else
                                        isSaved = false;

                                }
                            }
                        }
                    }
                    else
                    {
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                        }
                        string secXmlData = "<securedocument>" + "<metadata>" + xmlparameter + "</metadata>" + "</securedocument>";
                        string strEncryptedData = SymmIOS.Encrypt(secXmlData, Constants.IOSEXCHANGE);
                        byte[] gZipBufferCompressed = System.Text.Encoding.UTF8.GetBytes(strEncryptedData);
                        mySqlCommand = new MySqlCommand();
                        mySqlCommand.Connection = connection;
                        mySqlCommand.CommandText =
                            "INSERT INTO securesign (email_id, metadata, modified) VALUES (?email_id, ?metadata, ?modified);";

                        MySqlParameter parameter = new MySqlParameter("?email_id", MySqlDbType.VarChar,256);
                        
                        MySqlParameter modifiedparameter = new MySqlParameter("?modified", MySqlDbType.Text);

                        MySqlParameter dataparameter = new MySqlParameter("?metadata", MySqlDbType.Blob,
                            gZipBufferCompressed.Length);

                        parameter.Value = mailId;
                        modifiedparameter.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                        dataparameter.Value = gZipBufferCompressed;

                        mySqlCommand.Parameters.Add(parameter);
                        mySqlCommand.Parameters.Add(modifiedparameter);
                        mySqlCommand.Parameters.Add(dataparameter);

                        int ret = mySqlCommand.ExecuteNonQuery();
                        if (ret > 0)
                            isSaved = true;
                        else
                            isSaved = false;
                    }
                }
                if (isSaved)
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader = null;
                    }
                    if (!string.IsNullOrWhiteSpace(action) && !string.IsNullOrWhiteSpace(machine_name) && !string.IsNullOrWhiteSpace(machine_ip))
                    {
                        make_entry_in_transactions_for_optimization(strLoginID, xmlparameter, action, machine_name, machine_ip, connection);
                    }
                }
            }
            catch (Exception ex)
            {
                isSaved = false;
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return isSaved;
        }
        public static bool fnSaveDocumentStampInfo(string strIndividualFolderPath, string strLoginID, 
            string xmlparameter,
            string docRefNo,out string strError)
        {
            bool isSaved = false;
            strError = "";
            try
            {
                strLoginID = strLoginID.ToLower();
                string strDocPath = Path.Combine(strIndividualFolderPath, strLoginID, "Created");
                string secureSignMetadataFileDocOwner = Path.Combine(strDocPath,docRefNo+"_stampinfo.xml");

                if (!Directory.Exists(strIndividualFolderPath))
                {
                    Directory.CreateDirectory(strIndividualFolderPath);
                } //Create the folder if does not exists

                if (!Directory.Exists(Path.Combine(strIndividualFolderPath, strLoginID)))
                {
                    Directory.CreateDirectory(Path.Combine(strIndividualFolderPath, strLoginID));
                } //Create the folder if does not exists

                //Create the folder if does not exists
                if (!Directory.Exists(Path.Combine(strIndividualFolderPath, strLoginID, "Created")))
                {
                    Directory.CreateDirectory(Path.Combine(strIndividualFolderPath, strLoginID, "Created"));
                } //Create the folder if does not exists
                
                System.IO.File.WriteAllText(secureSignMetadataFileDocOwner, xmlparameter);
                KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                isSaved = true;
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            return isSaved;
        }
        public static string fnGetDocumentStampInfo(string strIndividualFolderPath,string owner,
            string docRefNo, out string strError)
        {
            strError = "";
            try
            {
                string strDecryptedData = string.Empty;
                owner = owner.ToLower();
                string strDocPath = Path.Combine(strIndividualFolderPath, owner, "Created");
                string secureSignMetadataFileDocOwner = Path.Combine(strDocPath, docRefNo + "_stampinfo.xml");
                string encryptedData = System.IO.File.ReadAllText(secureSignMetadataFileDocOwner);
                SymmIOS.Decrypt(encryptedData, Constants.IOSEXCHANGE, ref strDecryptedData);
                return strDecryptedData;
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
        }
        public static bool fnEditDocumentMetaData(string strIndividualFolderPath, string strxml, 
            string strLoginID,string referenceno,List<string> signatories, List<string> deletedsignatories,
            out string strError)
        {
            bool isUpdated = false;
            strError = "";
            try
            {
                strLoginID = strLoginID.ToLower();
                string strDocPath = Path.Combine(strIndividualFolderPath, strLoginID, "Created");
                string secureSignMetadataFileDocOwner = Path.Combine(strDocPath, "metadata.xml");
                bool hasanySigned = false;
                string docstatus = string.Empty;
                if (File.Exists(secureSignMetadataFileDocOwner))
                {
                    string encryptedData = System.IO.File.ReadAllText(secureSignMetadataFileDocOwner);
                    string strDecryptedData = string.Empty;
                    SymmIOS.Decrypt(encryptedData, Constants.IOSEXCHANGE, ref strDecryptedData);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strDecryptedData);
                    XmlNodeList nodeList = doc.SelectNodes("/securedocument/metadata");
                    if (nodeList.Count > 0)
                    {
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            XmlNode node = nodeList.Item(i);
                            if (node["docreference"] != null && node["lid"] != null)
                            {
                                string conditionofnode = node["docreference"].InnerText;
                                string conditionofownernode = node["lid"].InnerText;
                                docstatus = node["docstatus"].InnerText;
                                if (conditionofnode.ToLower().Equals(referenceno.ToLower())&& conditionofownernode.ToLower().Equals(strLoginID.ToLower()))
                                {
                                    XmlNode signatories1 = node.SelectSingleNode("signatories");
                                    XmlNodeList signatoryInfo1 = signatories1.SelectNodes("signatoryinfo");
                                    if (signatoryInfo1.Count > 0)
                                    {
                                        for (int j = 0; j < signatoryInfo1.Count; j++)
                                        {
                                            XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                            string name = signatoryinfoNode["signatoryname"].InnerText;
                                            string hasSigned = signatoryinfoNode["hassigned"].InnerText;
                                            if (hasSigned.ToLower().Equals("yes"))
                                            {
                                                hasanySigned = true;
                                                break;
                                            }
                                        }

                                    }
                                    if (!hasanySigned || (hasanySigned && docstatus.Equals("Recalled", StringComparison.OrdinalIgnoreCase)))
                                    {
                                        XmlNode securedocumentparent = doc.SelectSingleNode("/securedocument");
                                        XmlNode securedocumentparent1 = doc.SelectSingleNode("/securedocument");
                                        XmlNode child = node;
                                        XmlNode parent = node;
                                        child.InnerXml = strxml;
                                        securedocumentparent1.ReplaceChild(child, parent);
                                        doc.ReplaceChild(securedocumentparent1, securedocumentparent);
                                        doc.Save(secureSignMetadataFileDocOwner);
                                        KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                                        isUpdated = true;
                                        break;
                                    }
                                    else
                                    {
                                        strError = "Can not edit document as its already signed.";
                                        return isUpdated;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        XmlNode metadatachildnode = doc.CreateNode(XmlNodeType.Element, "metadata", null);
                        metadatachildnode.InnerXml = strxml;
                        XmlNode metadatabaseparent = doc.SelectSingleNode("/securedocument");
                        XmlNode metadatabaseparent1 = doc.SelectSingleNode("/securedocument");
                        metadatabaseparent1.AppendChild(metadatachildnode);
                        doc.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                        doc.Save(secureSignMetadataFileDocOwner);
                        KHelper.EncryptFileData(secureSignMetadataFileDocOwner);
                        isUpdated = true;
                    }

                    if (!hasanySigned|| (hasanySigned && docstatus.Equals("Recalled",StringComparison.OrdinalIgnoreCase) ))
                    {
                        //Update the signatories metadata
                        nodeList = doc.SelectNodes("/securedocument/metadata");
                        if (nodeList.Count > 0)
                        {
                            for (int i = 0; i < nodeList.Count; i++)
                            {
                                XmlNode node = nodeList.Item(i);
                                if (node["docreference"] != null && node["lid"] != null)
                                {
                                    string conditionofnode = node["docreference"].InnerText;
                                    string conditionofownernode = node["lid"].InnerText;
                                    if (conditionofnode.ToLower().Equals(referenceno.ToLower())&&conditionofownernode.ToLower().Equals(strLoginID.ToLower()))
                                    {
                                        XmlNode signType = node.SelectSingleNode("signtype");
                                        XmlNode signatories1 = node.SelectSingleNode("signatories");
                                        XmlNodeList signatoryInfo1 = signatories1.SelectNodes("signatoryinfo");
                                        if (signatoryInfo1.Count > 0)
                                        {
                                            for (int j = 0; j < signatoryInfo1.Count; j++)
                                            {
                                                XmlNode signatoryinfoNode = signatoryInfo1.Item(j);
                                                string name = signatoryinfoNode["signatoryname"].InnerText;
                                                name = name.ToLower();
                                                string secureSignMetadataFileSignatory = Path.Combine(strIndividualFolderPath,
                                                    name, "ToBeSigned", "metadata.xml");
                                                if (!Directory.Exists(Path.Combine(strIndividualFolderPath, name)))
                                                {
                                                    Directory.CreateDirectory(Path.Combine(strIndividualFolderPath, name));
                                                } //Create the folder if does not exists
                                                //Create the folder if does not exists
                                                if (!Directory.Exists(Path.Combine(strIndividualFolderPath, name, "ToBeSigned")))
                                                {
                                                    Directory.CreateDirectory(Path.Combine(strIndividualFolderPath, name, "ToBeSigned"));
                                                } //Create the folder if does not exists
                                                if (File.Exists(secureSignMetadataFileSignatory))
                                                {
                                                    //Update metadata file for signatories
                                                    string encryptedDataSignatory = System.IO.File.ReadAllText(secureSignMetadataFileSignatory);
                                                    string strDecryptedDataSignatory = string.Empty;
                                                    SymmIOS.Decrypt(encryptedDataSignatory, Constants.IOSEXCHANGE, ref strDecryptedDataSignatory);

                                                    XmlDocument doc1 = new XmlDocument();

                                                    doc1.LoadXml(strDecryptedDataSignatory);

                                                    
                                                    XmlNodeList nodelist1 = doc1.SelectNodes("/securedocument/metadata");

                                                    if (nodelist1.Count > 0)
                                                    {
                                                        bool found = false;
                                                        for (int anotheri = 0; anotheri < nodelist1.Count; anotheri++)
                                                        {
                                                            XmlNode node1 = nodelist1.Item(anotheri);
                                                            if (node1["docreference"] != null)
                                                            {
                                                                string referenceNo = node1["docreference"].InnerText;
                                                                if (referenceNo.Equals(referenceno, StringComparison.OrdinalIgnoreCase))
                                                                {
                                                                    XmlNode securedocumentparent = doc1.SelectSingleNode("/securedocument");
                                                                    XmlNode securedocumentparent1 = doc1.SelectSingleNode("/securedocument");
                                                                    XmlNode child = node1;
                                                                    XmlNode parent = node1;
                                                                    if (child != null)
                                                                    {
                                                                        child.InnerXml = strxml;
                                                                        securedocumentparent1.ReplaceChild(child, parent);
                                                                        doc1.ReplaceChild(securedocumentparent1, securedocumentparent);
                                                                    }
                                                                    doc1.Save(secureSignMetadataFileSignatory);
                                                                    KHelper.EncryptFileData(secureSignMetadataFileSignatory);
                                                                    isUpdated = true;
                                                                    found = true;
                                                                }
                                                            }
                                                        }
                                                        if (!found)
                                                        {
                                                            XmlNode metadatachildnode = doc1.CreateNode(XmlNodeType.Element, "metadata", null);
                                                            metadatachildnode.InnerXml = strxml;
                                                            XmlNode metadatabaseparent = doc1.SelectSingleNode("/securedocument");
                                                            XmlNode metadatabaseparent1 = doc1.SelectSingleNode("/securedocument");
                                                            metadatabaseparent1.AppendChild(metadatachildnode);
                                                            doc1.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                                            doc1.Save(secureSignMetadataFileSignatory);
                                                            KHelper.EncryptFileData(secureSignMetadataFileSignatory);
                                                            isUpdated = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        XmlNode metadatachildnode = doc1.CreateNode(XmlNodeType.Element, "metadata", null);
                                                        metadatachildnode.InnerXml = strxml;
                                                        XmlNode metadatabaseparent = doc1.SelectSingleNode("/securedocument");
                                                        XmlNode metadatabaseparent1 = doc1.SelectSingleNode("/securedocument");
                                                        metadatabaseparent1.AppendChild(metadatachildnode);
                                                        doc1.ReplaceChild(metadatabaseparent1, metadatabaseparent);
                                                        doc1.Save(secureSignMetadataFileSignatory);
                                                        KHelper.EncryptFileData(secureSignMetadataFileSignatory);
                                                        isUpdated = true;
                                                    }
                                                }
                                                else
                                                {
                                                    string secXmlData = "<securedocument>" + "<metadata>" + strxml + "</metadata>" + "</securedocument>";
                                                    System.IO.File.WriteAllText(secureSignMetadataFileSignatory, secXmlData);
                                                    KHelper.EncryptFileData(secureSignMetadataFileSignatory);
                                                    isUpdated = true;
                                                }
                                                if (signType.InnerText.Equals("Sequential", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        if (!hasanySigned)
                        {
                            //Delete the metadata if need to be deleted
                            foreach (string mailid in deletedsignatories)
                            {

                                string secureSignMetadataFileSignatory = Path.Combine(strIndividualFolderPath,
                                                   mailid, "ToBeSigned", "metadata.xml");
                                if (File.Exists(secureSignMetadataFileSignatory))
                                {
                                    //Update metadata file for signatories
                                    string encryptedDataSignatory = System.IO.File.ReadAllText(secureSignMetadataFileSignatory);
                                    string strDecryptedDataSignatory = string.Empty;
                                    SymmIOS.Decrypt(encryptedDataSignatory, Constants.IOSEXCHANGE, ref strDecryptedDataSignatory);

                                    XmlDocument doc1 = new XmlDocument();

                                    doc1.LoadXml(strDecryptedDataSignatory);


                                    XmlNodeList nodelist1 = doc1.SelectNodes("/securedocument/metadata");
                                    if (nodelist1.Count > 0)
                                    {
                                        for (int anotheri = 0; anotheri < nodelist1.Count; anotheri++)
                                        {
                                            XmlNode node2 = nodelist1.Item(anotheri);
                                            if (node2["docreference"] != null)
                                            {
                                                string referenceNo = node2["docreference"].InnerText;
                                                if (referenceNo.Equals(referenceno, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    XmlNode securedocumentparent = doc1.SelectSingleNode("/securedocument");
                                                    XmlNode securedocumentparent1 = doc1.SelectSingleNode("/securedocument");
                                                    securedocumentparent1.RemoveChild(node2);
                                                    doc1.ReplaceChild(securedocumentparent1, securedocumentparent);
                                                    doc1.Save(secureSignMetadataFileSignatory);
                                                    KHelper.EncryptFileData(secureSignMetadataFileSignatory);
                                                    isUpdated = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    strError = string.Concat("Unable to edit document file:", secureSignMetadataFileDocOwner," not fount");
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to edit document";
                KHelper.fnCaptureExceptionToLogs("SecureSignFunction", "Application",
                                  MethodBase.GetCurrentMethod().ToString(), ex,"");
                return false;
            }
            return isUpdated;
        }


        public static bool fnNotifySignatoriesParallely(SecureSignDocument secSignDoc, List<SignatoryInfo> signatoriesToNotify)
        {
            bool isNotified = false;
            try
            {
                foreach (SignatoryInfo signatoriestoNotify in signatoriesToNotify)
                {
                    isNotified = KMailManager.sendMail_FileSharedforSigningNotification(secSignDoc.document_owner, secSignDoc.document_Reference, signatoriestoNotify.SignatoryName, signatoriestoNotify.SignatoryEmail, secSignDoc.document_file_extension,secSignDoc.document_file_name,secSignDoc.document_message);
                }
            }
            catch(Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                                  MethodBase.GetCurrentMethod().ToString(), ex, ex.Message);
            }
            return isNotified;
        }

        public string NotifySignatory()
        {
            string strRetValue = string.Empty;
            return strRetValue;
        }

        public static string fnNormalizeStringToXML(string strXMLString)
        {
            string strNewString = strXMLString;
            strNewString = strNewString.Replace("&quot;", "\"");
            strNewString = strNewString.Replace("&lt;", "<");
            strNewString = strNewString.Replace("&gt;", ">");
            strNewString = strNewString.Replace("&amp;", "&");
            return strNewString;
        }
        public static string fnNormalizeStringToXMLForampersand(string strXMLString)
        {
            string strNewString = strXMLString;
            strNewString = strNewString.Replace("&quot;", "\"");
            strNewString = strNewString.Replace("&lt;", "<");
            strNewString = strNewString.Replace("&gt;", ">");
            return strNewString;
        }


        public static int update_device_id_for_pushnotification(string strIndividualFolder, string strUserID, string ephemeralid,MySqlConnection connection)
        {
            MySqlDataReader reader = null;
            MySqlCommand mySqlCommand = null;
            string strquery = "";
            int retval = 0;
            try
            {
                
                strquery = "SELECT * FROM user_notification WHERE ephemeral_id=@ephemeral_id";

                mySqlCommand = new MySqlCommand(strquery, connection);

                mySqlCommand.Parameters.Add("@ephemeral_id", MySqlDbType.VarChar).Value = ephemeralid;

                reader = mySqlCommand.ExecuteReader();
                string email = "";
                if (reader.Read())
                {
                    email = reader["email_id"].ToString();
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (!string.IsNullOrEmpty(email))
                {
                    strquery = "UPDATE user_notification SET email_id=@email_id, modified_date=@modified_date WHERE ephemeral_id=@ephemeral_id";
                    mySqlCommand = new MySqlCommand(strquery, connection);
                    mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = strUserID;
                    mySqlCommand.Parameters.Add("@modified_date", MySqlDbType.VarChar).Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    mySqlCommand.Parameters.Add("@ephemeral_id", MySqlDbType.VarChar).Value = ephemeralid;
                    retval = mySqlCommand.ExecuteNonQuery();
                }
                else
                {
                    strquery = string.Concat(
                        "INSERT INTO user_notification (ephemeral_id,email_id,created_date,modified_date) VALUES ('",
                    MySqlHelper.EscapeString(ephemeralid), "','", MySqlHelper.EscapeString(strUserID), "','",DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),"','"
                                                              , DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "')");

                    mySqlCommand = new MySqlCommand(strquery, connection);
                    retval = mySqlCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                }
                
            }
            return retval;
        }

        public static string get_device_id_for_pushnotification(string strUserID, MySqlConnection connection)
        {
            MySqlDataReader reader = null;
            MySqlCommand mySqlCommand = null;
            string strquery = "";
            string retval = string.Empty;
            try
            {
                strquery = "SELECT * FROM user_notification WHERE Lower(email_id)=Lower(@email_id)";

                mySqlCommand = new MySqlCommand(strquery, connection);

                mySqlCommand.Parameters.Add("@email_id", MySqlDbType.VarChar).Value = strUserID;


                reader = mySqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    retval = retval+"<ephemeral_id>"+reader["ephemeral_id"].ToString()+"</ephemeral_id>";
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                }

            }
            return retval;
        }
        public static bool make_entry_in_transactions_for_optimization(string strLoginID, string metadata,
           string action, string machine_name, string machine_ip, MySqlConnection connection)
        {
            bool isSaved = false;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            try
            {

                strquery = "INSERT INTO securesign_transactions (email, action, action_date, machine_ip, machine_name, details) VALUES (?email, ?action, ?action_date,?machine_ip,?machine_name,?details);";
                mySqlCommand = new MySqlCommand();
                mySqlCommand.CommandText = strquery;
                mySqlCommand.Connection = connection;

                MySqlParameter emailparam = new MySqlParameter("?email", MySqlDbType.VarChar);
                MySqlParameter actionparam = new MySqlParameter("?action", MySqlDbType.VarChar);
                MySqlParameter machineipparam = new MySqlParameter("?machine_ip", MySqlDbType.VarChar);
                MySqlParameter machinenameparam = new MySqlParameter("?machine_name", MySqlDbType.VarChar);
                MySqlParameter detailsparam = new MySqlParameter("?details", MySqlDbType.VarChar);
                MySqlParameter modifiedparam = new MySqlParameter("?action_date", MySqlDbType.Text);

                emailparam.Value = strLoginID;
                actionparam.Value = action;
                machineipparam.Value = machine_ip;
                machinenameparam.Value = machine_name;
                detailsparam.Value = metadata;
                modifiedparam.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                mySqlCommand.Parameters.Add(emailparam);
                mySqlCommand.Parameters.Add(actionparam);
                mySqlCommand.Parameters.Add(machineipparam);
                mySqlCommand.Parameters.Add(machinenameparam);
                mySqlCommand.Parameters.Add(detailsparam);
                mySqlCommand.Parameters.Add(modifiedparam);

                int ret = mySqlCommand.ExecuteNonQuery();
                if (ret > 0)
                    isSaved = true;
                else
                    isSaved = false;
            }
            catch (Exception ex)
            {
                isSaved = false;
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

            }
            return isSaved;
        }
        public static bool make_entry_in_transactions(string strLoginID, string metadata,
            string action, string machine_name, string machine_ip,  MySqlConnection connection)
        {
            bool isSaved = false;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader reader = null;
            string strquery = "";
            try
            {

                strquery = "INSERT INTO securesign_transactions (email, action, action_date, machine_ip, machine_name, details) VALUES (?email, ?action, ?action_date,?machine_ip,?machine_name,?details);";
                mySqlCommand = new MySqlCommand();
                mySqlCommand.CommandText = strquery;
                mySqlCommand.Connection = connection;

                MySqlParameter emailparam = new MySqlParameter("?email", MySqlDbType.VarChar);
                MySqlParameter actionparam = new MySqlParameter("?action", MySqlDbType.VarChar);
                MySqlParameter machineipparam = new MySqlParameter("?machine_ip", MySqlDbType.VarChar);
                MySqlParameter machinenameparam = new MySqlParameter("?machine_name", MySqlDbType.VarChar);
                MySqlParameter detailsparam = new MySqlParameter("?details", MySqlDbType.VarChar);
                MySqlParameter modifiedparam = new MySqlParameter("?action_date", MySqlDbType.Text);

                emailparam.Value = strLoginID;
                actionparam.Value = action;
                machineipparam.Value = machine_ip;
                machinenameparam.Value = machine_name;
                detailsparam.Value = metadata;
                modifiedparam.Value = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

                mySqlCommand.Parameters.Add(emailparam);
                mySqlCommand.Parameters.Add(actionparam);
                mySqlCommand.Parameters.Add(machineipparam);
                mySqlCommand.Parameters.Add(machinenameparam);
                mySqlCommand.Parameters.Add(detailsparam);
                mySqlCommand.Parameters.Add(modifiedparam);

                int ret = mySqlCommand.ExecuteNonQuery();
                if (ret > 0)
                    isSaved = true;
                else
                    isSaved = false;
            }
            catch (Exception ex)
            {
                isSaved = false;
                KHelper.fnCaptureExceptionToLogs("SecureSignFunctions", "Application",
                    System.Reflection.MethodBase.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (connection != null)
                {
                    connection.Close();
                    connection = null;
                }
            }
            return isSaved;
        }
    }
}
