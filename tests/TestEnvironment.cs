using System.IO;
using System.Security.Cryptography;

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

    public static void WriteApplianceConfig(string sections)
    {
        File.WriteAllText(Path.Combine(Folder("appliance"), "QuatefenConfig.xml"),
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><quatefen_config>" + sections + "</quatefen_config>");
    }
}
