using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Security.Cryptography;
using MySql.Data.MySqlClient;
using Xunit;

// The tests share the folders and the database that tests/App.config names.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The folders that tests/App.config names, and the appliance's QuatefenConfig.xml.
/// </summary>
public static class TestEnvironment
{
    public const string Root = "/tmp/backend-tests";

    public static string Folder(string name)
    {
        string path = Path.Combine(Root, name);
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// A fresh, empty folder under the test root.
    /// </summary>
    public static string NewFolder(string name)
    {
        string path = Path.Combine(Root, name);
        if (Directory.Exists(path))
            Directory.Delete(path, true);
        return Folder(name);
    }

    /// <summary>
    /// An RSA key pair as XML (RSAKeyValue): private first, then public.
    /// </summary>
    public static string[] NewKeyPair()
    {
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            return new[] { rsa.ToXmlString(true), rsa.ToXmlString(false) };
    }

    public const string ConnectionString = "Server=127.0.0.1;Database=quatefendb;Uid=quatefen;Pwd=quatefen;SslMode=None";

    /// <summary>
    /// Runs SQL on quatefendb with @p0, @p1... bound to the values; gives the first column of the
    /// first row.
    /// </summary>
    public static object Sql(string sql, params object[] values)
    {
        using (MySqlConnection connection = new MySqlConnection(ConnectionString))
        {
            connection.Open();
            MySqlCommand command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command.ExecuteScalar();
        }
    }

    /// <summary>An open connection to quatefendb.</summary>
    public static MySqlConnection Open()
    {
        MySqlConnection connection = new MySqlConnection(ConnectionString);
        connection.Open();
        return connection;
    }

    public static void RemoveApplianceConfig()
    {
        File.Delete(Path.Combine(Folder("appliance"), "QuatefenConfig.xml"));
    }

    /// <summary>
    /// The raw text of the message that the SMTP server on 127.0.0.1:2525 (.ci/run) stored in its
    /// maildir with this marker in it; null when none arrives within five seconds.
    /// </summary>
    public static string ReceivedMail(string marker)
    {
        for (int i = 0; i < 50; i++, Thread.Sleep(100))
        {
            string found = Directory.GetFiles("/tmp/backend-smtp/maildir/new").Select(File.ReadAllText).FirstOrDefault(m => m.Contains(marker));
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>
    /// The message a stand-in (ews, ses, sms) delivered last with this marker in it.
    /// </summary>
    public static XElement Delivered(string service, string marker)
    {
        return Directory.GetFiles(Folder(Path.Combine("outbox", service))).OrderBy(f => f).Select(XElement.Load).LastOrDefault(m => m.ToString().Contains(marker));
    }

    public static void WriteApplianceConfig(string sections)
    {
        File.WriteAllText(Path.Combine(Folder("appliance"), "QuatefenConfig.xml"),
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><quatefen_config>" + sections + "</quatefen_config>");
    }
}
