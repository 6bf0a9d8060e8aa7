// Stand-in for the MessageBird SMS client (only the members 009 calls). No SMS service can be had
// here, so SendMessage records each message (originator, recipients, body) through StubOutbox
// into <stub_outbox_folder>/sms/ and answers as for a delivered message.
using System.Collections.Generic;
using System.Linq;
using MessageBird.Objects;
using StubSupport;

namespace MessageBird
{
    public class Client
    {
        private readonly string m_strAccessKey;

        private Client(string strAccessKey)
        {
            m_strAccessKey = strAccessKey;
        }

        public static Client CreateDefault(string strAccessKey)
        {
            return new Client(strAccessKey);
        }

        public Message SendMessage(string strOriginator, string strBody, long[] msisdns)
        {
            StubOutbox.fnDeliver("sms", strOriginator, msisdns.Select(m => m.ToString()), null, null, "", strBody, false, null);
            Message message = new Message { Recipients = new Recipients() };
            foreach (long msisdn in msisdns)
                message.Recipients.Items.Add(new Recipient { Msisdn = msisdn, Status = RecipientStatus.Delivered });
            return message;
        }
    }
}

namespace MessageBird.Objects
{
    public enum RecipientStatus { Scheduled, Sent, Delivered, Expired, Delivery_failed }

    public class Recipient
    {
        public long Msisdn { get; set; }
        public RecipientStatus? Status { get; set; }
    }

    public class Recipients
    {
        public List<Recipient> Items { get; } = new List<Recipient>();
    }

    public class Message
    {
        public Recipients Recipients { get; set; }
    }
}
