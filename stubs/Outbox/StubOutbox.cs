// Stand-in support: where the mail and SMS stand-ins in stubs/ deliver. No Exchange, SES or SMS
// service can run here, so each message is written as one XML file into
// <appSettings stub_outbox_folder>/<service>/, where a run or a test can read what was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace StubSupport
{
    internal static class StubOutbox
    {
        public static string fnDeliver(string strService, string strFrom, IEnumerable<string> to, IEnumerable<string> cc, IEnumerable<string> bcc,
            string strSubject, string strBody, bool bIsHtml, IEnumerable<string> attachmentPaths)
        {
            string strFolder = ConfigReader.ConfigReader.fnReadWebConfigData("stub_outbox_folder");
            if (string.IsNullOrEmpty(strFolder))
                throw new InvalidOperationException("stub_outbox_folder is not set");
            strFolder = Path.Combine(strFolder, strService);
            Directory.CreateDirectory(strFolder);

            XElement message = new XElement("message",
                new XElement("from", strFrom),
                new XElement("subject", strSubject),
                new XElement("body", new XAttribute("html", bIsHtml), strBody));
            foreach (string s in to) message.Add(new XElement("to", s));
            foreach (string s in cc ?? new string[0]) message.Add(new XElement("cc", s));
            foreach (string s in bcc ?? new string[0]) message.Add(new XElement("bcc", s));
            foreach (string strPath in attachmentPaths ?? new string[0])
                message.Add(new XElement("attachment", new XAttribute("name", Path.GetFileName(strPath)), Convert.ToBase64String(File.ReadAllBytes(strPath))));

            string strFile = Path.Combine(strFolder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".xml");
            message.Save(strFile);
            return strFile;
        }
    }
}
