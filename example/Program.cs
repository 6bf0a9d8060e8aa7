using System;
using PMManager;

/// <summary>
/// Stores a secret in the password manager (PMManager) and reads it back.
/// Usage: Example.exe [user] [secret] [key]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string user = args.Length > 0 ? args[0] : "alice@example.com";
        string secret = args.Length > 1 ? args[1] : "correct horse battery staple";
        string key = args.Length > 2 ? args[2] : "alice-key";
        string error, data;

        if (!PM.fnStore(user, secret, key, "gp.txt", out error))
        {
            Console.WriteLine("store failed: " + error);
            return 1;
        }
        if (!PM.fnGetData(user, key, "gp.txt", out data, out error))
        {
            Console.WriteLine("read failed: " + error);
            return 1;
        }
        Console.WriteLine("stored and read back for " + user + ": " + data);
        return 0;
    }
}
