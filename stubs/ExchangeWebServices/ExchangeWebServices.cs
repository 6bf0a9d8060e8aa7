// Stand-in for the Exchange Web Services client (only the members 009 calls). No Exchange server
// can run here, so Send and SendAndSaveCopy deliver the message (sender = the credentials' user,
// recipients, subject, body, attachments) through StubOutbox into <stub_outbox_folder>/ews/.
using System;
using System.Collections.Generic;
using System.Net;
using StubSupport;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType { HTML = 0, Text = 1 }

    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010_SP1 }

    public class WebCredentials
    {
        public string User { get; }
        public string Password { get; }

        public WebCredentials(string strUser, string strPassword)
        {
            User = strUser;
            Password = strPassword;
        }
    }

    public class ExchangeService
    {
        public ExchangeVersion Version { get; }
        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public IWebProxy WebProxy { get; set; }

        public ExchangeService(ExchangeVersion version)
        {
            Version = version;
        }
    }

    public class MessageBody
    {
        public BodyType BodyType { get; }
        public string Text { get; }

        public MessageBody(BodyType bodyType, string strText)
        {
            BodyType = bodyType;
            Text = strText;
        }
    }

    public class EmailAddressCollection : List<string>
    {
    }

    public class AttachmentCollection : List<string>
    {
        public void AddFileAttachment(string strPath)
        {
            Add(strPath);
        }
    }

    public class EmailMessage
    {
        private readonly ExchangeService m_service;

        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();
        public EmailAddressCollection CcRecipients { get; } = new EmailAddressCollection();
        public EmailAddressCollection BccRecipients { get; } = new EmailAddressCollection();
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
        public string Subject { get; set; }
        public MessageBody Body { get; set; }

        public EmailMessage(ExchangeService service)
        {
            m_service = service;
        }

        public void Send()
        {
            // Throws InvalidOperationException if the URL or the credentials are missing, unlike
            // the library, which raises ServiceLocalException for a missing Url.
            if (m_service.Url == null || m_service.Credentials == null)
                throw new InvalidOperationException("The Exchange service URL and credentials must be set.");
            StubOutbox.fnDeliver("ews", m_service.Credentials.User, ToRecipients, CcRecipients, BccRecipients, Subject,
                Body == null ? "" : Body.Text, Body != null && Body.BodyType == BodyType.HTML, Attachments);
        }

        public void SendAndSaveCopy()
        {
            // This only sends the message. The library's SendAndSaveCopy also saves a copy to the
            // Sent Items folder, and no copy is kept here.
            Send();
        }
    }
}
