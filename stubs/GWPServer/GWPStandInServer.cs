// Stand-in for the product's own GWP, GWP Secure and GMS SOAP services (sign-in and key servers),
// which can't be had here. An HttpListener on 127.0.0.1 answers the one SOAP operation
// fnExecuteCommand(strObjectName, strCommand, strXMLParameters) at /GWPService.asmx,
// /GWPSecureService.asmx and /GMService.asmx (each checks its own SOAPAction, as ASMX does), for
// the commands that 006 sends. Replies are computed from the request and from the store below,
// in the forms that 003 parses: plain <gwp>, the iOS form (data/gwp/response encrypted with
// Constants.IOSEXCHANGE) and the two-stage form (name, token, response), using the project's KSecure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using KSecure;

namespace GWPServer
{
    public class Identity
    {
        public string Email = "";
        public string PrivateKey = "";
        public string PublicKey = "";
        public string Modified = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
        public string Mode = "Full";
        public List<string> OldPrivateKeys = new List<string>();
        public int LoginTimeoutInMins = 30;
        public string Region = "EUWest1", Bucket = "quatefeneu", AWSId = "", AWSSecret = "";
    }

    public class Account
    {
        public string Login = "";
        public string Password = "";
        public bool IsAdmin;
        public bool SkipAuthentication;
        public List<Identity> Identities = new List<Identity>();
    }

    /// <summary>A login that the server checks for OKTA/AUTH or AD/AUTH.</summary>
    public class ExternalLogin
    {
        public string Kind = "OKTA";
        public string Login = "", Password = "", Email = "", FirstName = "", LastName = "", QuatefenId = "";
    }

    public class GWPStandInServer : IDisposable
    {
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<ExternalLogin> ExternalLogins = new List<ExternalLogin>();
        public readonly Dictionary<string, string> Revocations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> SignedUp = new List<string>();
        public readonly List<Dictionary<string, string>> Notifications = new List<Dictionary<string, string>>();
        public readonly string BaseUrl;

        private readonly HttpListener m_listener = new HttpListener();

        public GWPStandInServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            new Thread(fnServe) { IsBackground = true }.Start();
        }

        public string GWPUrl { get { return BaseUrl + "GWPService.asmx"; } }
        public string SecureUrl { get { return BaseUrl + "GWPSecureService.asmx"; } }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void fnServe()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => fnAnswer(context));
            }
        }

        private void fnAnswer(HttpListenerContext context)
        {
            string ns = context.Request.Url.AbsolutePath.EndsWith("GWPSecureService.asmx") ? "http://wideperimetersecure.example/"
                : context.Request.Url.AbsolutePath.EndsWith("GMService.asmx") ? "https://gms.securemail.example" : "https://new.securemail.example";
            string root = ns.Contains("gms") ? "gms" : "gwp";
            string reply;
            int status = 200;
            try
            {
                string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                if (action != ns.TrimEnd('/') + "/fnExecuteCommand")
                    throw new InvalidOperationException("Server did not recognize the value of HTTP Header SOAPAction: " + action + ".");
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNamespaceManager names = new XmlNamespaceManager(request.NameTable);
                names.AddNamespace("s", ns);
                XmlNode call = request.SelectSingleNode("//s:fnExecuteCommand", names);
                string result = fnExecute(root, call.SelectSingleNode("s:strObjectName", names).InnerText, call.SelectSingleNode("s:strCommand", names).InnerText,
                    call.SelectSingleNode("s:strXMLParameters", names).InnerText);
                reply = "<soap:Body><fnExecuteCommandResponse xmlns=\"" + ns + "\"><fnExecuteCommandResult>" + SecurityElement.Escape(result)
                    + "</fnExecuteCommandResult></fnExecuteCommandResponse></soap:Body>";
            }
            catch (Exception ex)
            {
                status = 500;
                reply = "<soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault></soap:Body>";
            }
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" + reply + "</soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static string Reply(string root, bool result, string message, string data)
        {
            return "<" + root + "><result>" + (result ? "true" : "false") + "</result><message>" + SecurityElement.Escape(message) + "</message><data>" + data + "</data></" + root + ">";
        }

        private static string Decrypt(string data, string key)
        {
            string plain = "";
            SymmIOS.Decrypt(data, key, ref plain);
            return plain;
        }

        private static string Value(XmlDocument doc, string path)
        {
            XmlNode node = doc.SelectSingleNode(path);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>The two-stage form: a one-off key (name), the response token under it, the data under the token.</summary>
        private static string Secured(string data)
        {
            string name = Guid.NewGuid().ToString("N"), token = Guid.NewGuid().ToString("N");
            return "<gwp><name>" + name + "</name><token>" + SymmIOS.Encrypt(token, name) + "</token><response>" + SymmIOS.Encrypt(data, token) + "</response></gwp>";
        }

        private Account fnFindAccount(string login)
        {
            return Accounts.FirstOrDefault(a => a.Login.Equals(login, StringComparison.OrdinalIgnoreCase)
                || a.Identities.Any(i => i.Email.Equals(login, StringComparison.OrdinalIgnoreCase)));
        }

        private Identity fnFindIdentity(string email)
        {
            return Accounts.SelectMany(a => a.Identities).FirstOrDefault(i => i.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
        }

        private Account fnAuthenticate(XmlDocument parameters)
        {
            Account account = fnFindAccount(Value(parameters, "/parameters/userid"));
            return account != null && account.Password == Decrypt(Value(parameters, "/parameters/password"), Constants.IOSEXCHANGE) ? account : null;
        }

        private string fnDetails(Account account)
        {
            StringBuilder sb = new StringBuilder("<logins><login><id>" + SecurityElement.Escape(account.Login) + "</id><emaillist>");
            foreach (Identity identity in account.Identities)
            {
                sb.Append("<email><id>" + SecurityElement.Escape(identity.Email) + "</id><key><decryptionkey>" + Symm.Encrypt(identity.PrivateKey, account.Password)
                    + "</decryptionkey><status>active</status><mode>" + identity.Mode + "</mode><key_type>1</key_type><modified>" + identity.Modified + "</modified></key>"
                    + "<quatefen_config><login_timeout_on_clients_in_mins>" + identity.LoginTimeoutInMins + "</login_timeout_on_clients_in_mins></quatefen_config>"
                    + "<clouddetails><region>" + identity.Region + "</region><bucket>" + identity.Bucket + "</bucket></clouddetails></email>");
                for (int i = 0; i < identity.OldPrivateKeys.Count; i++)
                    sb.Append("<email><id>" + SecurityElement.Escape(identity.Email) + ".revoked." + (i + 1) + "</id><key><decryptionkey>"
                        + Symm.Encrypt(identity.OldPrivateKeys[i], account.Password) + "</decryptionkey></key></email>");
            }
            return sb.Append("</emaillist></login></logins>").ToString();
        }

        private string fnExecute(string root, string strObject, string strCommand, string strParameters)
        {
            XmlDocument parameters = new XmlDocument();
            parameters.LoadXml(strParameters);
            switch (strObject.ToUpperInvariant() + "/" + strCommand.ToUpperInvariant())
            {
                case "CLIENT/GET_SERVICE_POINT":
                    {
                        string login = Value(parameters, "/parameters/loginid");
                        return Reply(root, true, "", "<service_points><service_point><loginid>" + SecurityElement.Escape(login) + "</loginid><sp>"
                            + (fnFindAccount(login) == null ? "NOT_REGISTERED" : GWPUrl) + "</sp></service_point></service_points>");
                    }
                case "CLIENT/DO_NOT_AUTHENTICATE_AND_GET_DETAILS":
                    {
                        Account account = fnFindAccount(Value(parameters, "/parameters/userid"));
                        if (account == null || !account.SkipAuthentication)
                            return Reply(root, false, "Authentication is required for this account", "");
                        return Reply(root, true, "", "<gwp><response>" + SymmIOS.Encrypt(fnDetails(account), Constants.IOSEXCHANGE) + "</response></gwp>");
                    }
                case "CLIENT/AUTHENTICATE_AND_GET_DETAILS_WITH_CLOUD_SETTINGS":
                    {
                        Account account = fnAuthenticate(parameters);
                        return account == null ? Reply(root, false, "Authentication Failure: wrong login or password", "") : Reply(root, true, "", Secured(fnDetails(account)));
                    }
                case "CLIENT/AUTHENTICATE_USER_ACCOUNT_AND_GET_AWS_DETAILS":
                    {
                        Account account = fnAuthenticate(parameters);
                        Identity identity = account == null ? null : account.Identities.FirstOrDefault(i => i.Email.Equals(Decrypt(Value(parameters, "/parameters/email"), Constants.IOSEXCHANGE), StringComparison.OrdinalIgnoreCase));
                        if (identity == null)
                            return Reply(root, false, "Authentication Failure", "");
                        return Reply(root, true, "", Secured("<clouddetails><region>" + identity.Region + "</region><bucket>" + identity.Bucket + "</bucket><awslid>"
                            + SymmIOS.Encrypt(identity.AWSId, Constants.IOSEXCHANGE) + "</awslid><awsp>" + SymmIOS.Encrypt(identity.AWSSecret, Constants.IOSEXCHANGE) + "</awsp></clouddetails>"));
                    }
                case "KEYS/GET_ENCRYPTION_KEYS":
                    {
                        StringBuilder sb = new StringBuilder("<keys>");
                        foreach (string pair in Value(parameters, "/gwp/strEmailAddressDatePair").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string email = pair.Split(',')[0], timestamp = pair.Contains(",") ? pair.Split(',')[1] : "null";
                            Identity identity = fnFindIdentity(email);
                            if (identity == null)
                            {
                                sb.Append("<key><status>nokey</status><email>" + SecurityElement.Escape(email) + "</email></key>");
                                continue;
                            }
                            string status = timestamp == "null" ? "new" : timestamp == identity.Modified ? "unchanged" : "changed";
                            sb.Append("<key><status>" + status + "</status><email>" + SecurityElement.Escape(email) + "</email><mode>" + identity.Mode + "</mode><keydata>"
                                + identity.PublicKey + "</keydata><modifieddate>" + identity.Modified + "</modifieddate><type>email</type></key>");
                        }
                        return Reply(root, true, "", sb.Append("</keys>").ToString());
                    }
                case "KEYS/GET_ADMIN_USER_DECRYPTION_KEYS":
                    {
                        Account admin = fnFindAccount(Value(parameters, "/parameters/admin_login_id"));
                        string password = Decrypt(Value(parameters, "/parameters/admin_login_password"), Constants.IOSEXCHANGE);
                        string email = Value(parameters, "/parameters/strEmailAddress");
                        Identity identity = fnFindIdentity(email);
                        if (admin == null || !admin.IsAdmin || admin.Password != password)
                            return Reply(root, false, "Authentication Failure", "");
                        if (identity == null || !admin.Login.EndsWith("@" + email.Split('@').Last(), StringComparison.OrdinalIgnoreCase))
                            return Reply(root, false, "The identity is not in the administrator's domain", "");
                        return Reply(root, true, "", "<keys>" + string.Concat(new[] { identity.PrivateKey }.Concat(identity.OldPrivateKeys)
                            .Select(k => "<keydata>" + Symm.Encrypt(k, password) + "</keydata>")) + "</keys>");
                    }
                case "CLIENT/QUATEFEN_SHARE_NOTIFICATION_BACKEND":
                    {
                        Dictionary<string, string> notification = new Dictionary<string, string>();
                        foreach (string field in new[] { "to", "from", "message", "filenames", "action" })
                            notification[field] = Decrypt(Value(parameters, "/parameters/" + field), Constants.IOSEXCHANGE);
                        if (fnFindIdentity(notification["from"]) == null)
                            return Reply(root, false, "Unknown sender", "");
                        Notifications.Add(notification);
                        return Reply(root, true, "", Secured("<notified>" + notification["to"].Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Length + "</notified>"));
                    }
                case "CLIENT/REGISTER_ME":
                    {
                        XmlDocument inner = new XmlDocument();
                        inner.LoadXml(Decrypt(Value(parameters, "/parameters"), Constants.IOSEXCHANGE));
                        string email = Value(inner, "/gwp/parameters/identity_email");
                        if (fnFindIdentity(email) != null || SignedUp.Contains(email, StringComparer.OrdinalIgnoreCase))
                            return Reply(root, false, "The email " + email + " is already registered", "");
                        SignedUp.Add(email);
                        return Reply(root, true, "", "");
                    }
                case "GSS/REVOKE_GET_STATUS":
                    {
                        string id = Decrypt(Value(parameters, "/parameters/g"), Constants.IOSEXCHANGE), owner = Decrypt(Value(parameters, "/parameters/e"), Constants.IOSEXCHANGE);
                        string status;
                        if (fnFindIdentity(owner) == null || !Revocations.TryGetValue(id, out status))
                            return Reply(root, false, "No such GXK for " + owner, "");
                        return Reply(root, true, "", "<revocation><g>" + SecurityElement.Escape(id) + "</g><status>" + status + "</status></revocation>");
                    }
                case "OKTA/AUTH":
                case "AD/AUTH":
                    {
                        XmlDocument inner = new XmlDocument();
                        inner.LoadXml(Decrypt(Value(parameters, "/parameters"), Constants.IOSEXCHANGE));
                        string login = Decrypt(Value(inner, "/parameters/l"), Constants.ADPASSKEY), password = Decrypt(Value(inner, "/parameters/p"), Constants.ADPASSKEY);
                        ExternalLogin user = ExternalLogins.FirstOrDefault(u => u.Kind == strObject.ToUpperInvariant() && u.Login == login && u.Password == password);
                        if (user == null)
                            return Reply(root, false, "Authentication Failure", "");
                        string emailEncrypted = SymmIOS.Encrypt(user.Email, Constants.IOSEXCHANGE);
                        return Reply(root, true, "", "<auth><email>" + emailEncrypted + "</email><firstname>" + SymmIOS.Encrypt(user.FirstName, Constants.IOSEXCHANGE)
                            + "</firstname><lastname>" + SymmIOS.Encrypt(user.LastName, Constants.IOSEXCHANGE) + "</lastname><gp>"
                            + SymmIOS.Encrypt(user.QuatefenId, emailEncrypted + SimpleHash.ComputeHash(emailEncrypted, "SHA512", false)) + "</gp></auth>");
                    }
                default:
                    return Reply(root, false, "Command not recognised.", "<return_code>-1</return_code>");
            }
        }
    }
}
