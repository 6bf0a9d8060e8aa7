// Stand-in for the AmazonMailer SES client (only the members 009 calls). No SES service can be had
// here, so SendMail delivers the message (sender, recipients, subject, body) through StubOutbox
// into <stub_outbox_folder>/ses/ and answers 0; a missing AWS id, secret or region gives -1 and
// the reason in Error.
using System;
using System.Collections.Generic;
using StubSupport;

namespace AmazonMailer
{
    public class AmazonMailClient
    {
        public string AWSId { get; set; }
        public string AWSSecretKey { get; set; }
        public string Region { get; set; }
        public string FromName { get; set; }
        public string FromEmailID { get; set; }
        public string ReplyTo { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> Recipients { get; } = new List<string>();
        public string Error { get; private set; } = "";

        public int SendMail(bool bIsHtml)
        {
            if (string.IsNullOrEmpty(AWSId) || string.IsNullOrEmpty(AWSSecretKey) || string.IsNullOrEmpty(Region))
            {
                Error = "The AWS id, secret key and region are required.";
                return -1;
            }
            try
            {
                StubOutbox.fnDeliver("ses", FromName + " <" + FromEmailID + ">", Recipients, null, null, Subject, Body, bIsHtml, null);
                return 0;
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                return -1;
            }
        }
    }
}
