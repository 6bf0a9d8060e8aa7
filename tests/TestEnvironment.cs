using System.IO;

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

    public static void WriteApplianceConfig(string sections)
    {
        File.WriteAllText(Path.Combine(Folder("appliance"), "QuatefenConfig.xml"),
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><quatefen_config>" + sections + "</quatefen_config>");
    }
}
