/*
 * Tests SOT upload handling. Chunk builds the parameter XML: sp holds the user, file name and
 * last-part flag encrypted with the server's public key, next to a key version and the data. Store
 * hands it to store_data with the server's private key. In file mode the expected version comes
 * from keyversions/<email>.ver, and in database mode from sot_data joined to an Active keysdata
 * row. Failures come back as a code in the data element.
 */
using System;
using System.IO;
using System.Linq;
using KHelperFunctions;
using KSecure;
using MySql.Data.MySqlClient;
using Xunit;

public class SOTTests
{
    /// <summary>
    /// One key pair for all tests: [1] encrypts the chunk info and [0] is handed to store_data.
    /// </summary>
    static readonly string[] Server = TestEnvironment.NewKeyPair();

    static string Chunk(string file, bool last, int version, string data, string email = "up@corp.com")
    {
        // bool.ToString gives "True" or "False", so the flag is lower-cased.
        string info = "<info><lid>" + email + "</lid><fn>" + file + "</fn><lp>" + last.ToString().ToLower() + "</lp></info>";
        return "<parameters><sp>" + new Asymm().fnSecureString(info, Server[1]) + "</sp><iv>" + version + "</iv><d>" + data + "</d></parameters>";
    }

    static string Store(string parameters, MySqlConnection connection, string sot, string work)
    {
        string email;
        return SOTProcessingClass.store_data(parameters, Server[0], connection, out email, sot, work);
    }

    [Fact]
    public void FileModeAppendsChunksAndMovesTheLastUnderTheUsersData()
    {
        string sot = TestEnvironment.NewFolder("sot"), work = TestEnvironment.NewFolder("sot-work");
        Directory.CreateDirectory(Path.Combine(sot, "keyversions"));
        // The user's key version file holds 3, so the version-2 chunk below is rejected.
        File.WriteAllText(Path.Combine(sot, "keyversions", "up@corp.com.ver"), "3");

        // A non-final chunk returns success with an empty message and empty data.
        Assert.Equal("<gwp><result>true</result><message></message><data></data></gwp>", Store(Chunk("Report.csv", false, 3, "part1,"), null, sot, work));
        // The final chunk completes the upload. The file lands under data/<email> with a name
        // starting "Report.csv_" and holds both parts in order, and no work file remains at the
        // lower-cased name.
        Assert.Contains("Upload completed", Store(Chunk("Report.csv", true, 3, "part2"), null, sot, work));
        string stored = Assert.Single(Directory.GetFiles(Path.Combine(sot, "data", "up@corp.com")));
        Assert.StartsWith("Report.csv_", Path.GetFileName(stored));
        Assert.Equal("part1,part2", File.ReadAllText(stored));
        Assert.False(File.Exists(Path.Combine(work, "report.csv")));
        // Statistics are kept per domain folder and count one uploaded file.
        Assert.Contains("<total_files_uploaded>1</total_files_uploaded>", new KStatisticsUpdater(Path.Combine(sot, "statistics", "corp.com")).fnReadStatistics(0));

        // Codes seen: 5 for a wrong key version, 2 for a name leaving the folder, 6 for an unknown
        // user, and 4 when the SOT and work folders are empty strings.
        Assert.Contains("<data>5</data>", Store(Chunk("Report.csv", false, 2, "x"), null, sot, work));
        Assert.Contains("<data>2</data>", Store(Chunk("../escape.csv", false, 3, "x"), null, sot, work));
        Assert.Contains("<data>6</data>", Store(Chunk("Report.csv", false, 3, "x", "nobody@corp.com"), null, sot, work));
        Assert.Contains("<data>4</data>", Store(Chunk("Report.csv", false, 3, "x"), null, "", ""));
    }

    [Fact]
    public void StatisticsAddTheIncrementsPassedToTheDaysTotals()
    {
        KStatisticsUpdater statistics = new KStatisticsUpdater(TestEnvironment.NewFolder("statistics"));
        // Each update adds to the day's totals read with 0: 100+50 bytes and 1+3 files.
        statistics.fnUpdateStatistics(100, 1);
        statistics.fnUpdateStatistics(50, 3);
        Assert.Contains("<total_files_uploaded>4</total_files_uploaded><total_bytes_uploaded>150</total_bytes_uploaded>", statistics.fnReadStatistics(0));
    }

    [Fact]
    public void DatabaseModeTakesTheActiveKeysVersion()
    {
        string sot = TestEnvironment.NewFolder("sot-db"), work = TestEnvironment.NewFolder("sot-db-work");
        // Clears this domain's rows, then seeds one Active and one Revoked key row, each linked
        // through LAST_INSERT_ID to version 7.
        TestEnvironment.Sql("DELETE sot_data FROM sot_data JOIN keysdata ON sot_data.keys_id=keysdata.keys_id WHERE email LIKE '%@sot.com'; DELETE FROM keysdata WHERE email LIKE '%@sot.com'");
        TestEnvironment.Sql("INSERT INTO keysdata (email, status) VALUES ('db@sot.com', 'Active'); INSERT INTO sot_data VALUES (LAST_INSERT_ID(), 7);"
            + "INSERT INTO keysdata (email, status) VALUES ('old@sot.com', 'Revoked'); INSERT INTO sot_data VALUES (LAST_INSERT_ID(), 7)");
        using (MySqlConnection connection = new MySqlConnection(TestEnvironment.ConnectionString))
        {
            connection.Open();
            // The Active user's upload completes and stores one file, while the Revoked user's
            // upload gets code 6.
            Assert.Contains("Upload completed", Store(Chunk("a.txt", true, 7, "all", "db@sot.com"), connection, sot, work));
            Assert.Single(Directory.GetFiles(Path.Combine(sot, "data", "db@sot.com")));
            Assert.Contains("<data>6</data>", Store(Chunk("a.txt", true, 7, "all", "old@sot.com"), connection, sot, work));
        }
    }
}
