/*
 * Runs LicensingFunctions against MySQL rows that Seed replaces for a fixed range of test ids
 * before it opens a connection. Configuration comes back as Base64 of UTF-8 JSON, which Json
 * decodes. Enabled looks one feature code up across all products of that JSON. Seeded code lists
 * use the form "product|code", and listing a code in a group's list disables it for that group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GWPSecureService;
using KHelperFunctions;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Licence rows here are test data only: products 4 (Free) and 41 (Enterprise), corporate accounts
/// 4001 (migrated) and 4002 (not migrated), keys 4101 (trial), 4102 (corporate, groups) and 4103
/// (corporate, own configuration).
/// </summary>
public class LicensingTests
{
    /// <summary>
    /// Encodes seeded blobs the same way the code under test decodes them.
    /// </summary>
    static string B64(string text)
    {
        return KHelper.fnConvertToBase64ForUTF8(text);
    }

    static JObject Json(string base64)
    {
        return JObject.Parse(Encoding.UTF8.GetString(System.Convert.FromBase64String(base64)));
    }

    static string Enabled(JObject configuration, string code)
    {
        // Flags are compared as the strings "True" and "False". There is null when no feature has
        // the code, and an exception if several products list it.
        return configuration["products"].SelectMany(p => p["features"]).Where(f => (string)f["code"] == code).Select(f => (string)f["bEnabledForTheGroup"]).SingleOrDefault();
    }

    static MySqlConnection Seed()
    {
        // Deletes run before inserts, so the seed can be rerun. Key 4102 belongs to groups Sales
        // and Ops, but only Sales gets a group row: "41|F1" with timeout 30. Only 4103 allows
        // personal configuration. The trial row lists "4|F2", and @p1 is its extended data.
        TestEnvironment.Sql("DELETE FROM product WHERE product_id IN (4, 41); DELETE FROM features WHERE features_id BETWEEN 401 AND 403; DELETE FROM product_features WHERE product_id IN (4, 41);"
            + "DELETE FROM user_master WHERE user_master_id IN (4001, 4002); DELETE FROM keysdata WHERE keys_id BETWEEN 4101 AND 4103; DELETE FROM r_domain_keys WHERE keys_id BETWEEN 4101 AND 4103;"
            + "DELETE FROM corp_license WHERE license_id=4201; DELETE FROM license_keys WHERE license_id=4201; DELETE FROM corporate_group_configurations WHERE corporate_user_master_id=4001;"
            + "DELETE FROM user_configuration WHERE keys_id BETWEEN 4101 AND 4103; DELETE FROM quatefen_configurations; DELETE FROM corporate_configurations WHERE user_master_id=4001;"
            + "INSERT INTO product VALUES (4, 'Free'), (41, 'Enterprise');"
            + "INSERT INTO features VALUES (401, 'Timeout', 'F1', 'General', 1, 0), (402, 'Offline', 'F2', 'General', 1, 0), (403, 'Classification', 'L8', 'Corporate', 1, 1);"
            + "INSERT INTO product_features VALUES (4, 401), (4, 402), (41, 401), (41, 402), (41, 403);"
            + "INSERT INTO user_master (user_master_id, loginid, migrated_to_new_version_of_licensing, feature_disabled_list) VALUES (4001, 'corp@lic.example', 1, ''), (4002, 'old@lic.example', 0, '');"
            + "INSERT INTO keysdata (keys_id, email, key_type, user_group) VALUES (4101, 'trial@free.example', 1, ''), (4102, 'sales@lic.example', 0, 'Sales;Ops'), (4103, 'own@lic.example', 0, '');"
            + "INSERT INTO r_domain_keys (keys_id, allow_personal_configuration) VALUES (4102, 0), (4103, 1);"
            + "INSERT INTO corp_license VALUES (4201, 41, 4001, 0); INSERT INTO license_keys VALUES (4201, 4102), (4201, 4103);"
            + "INSERT INTO corporate_group_configurations VALUES (4001, 'Sales', '41|F1', @p0);"
            + "INSERT INTO quatefen_configurations VALUES (@p1, '4|F2'); INSERT INTO corporate_configurations VALUES (4001, 'class-conf')",
            B64("{\"G\":{\"GF1\":\"30\"}}"), B64("{\"T\":1}"));
        MySqlConnection connection = new MySqlConnection(TestEnvironment.ConnectionString);
        connection.Open();
        return connection;
    }

    [Fact]
    public void ConfigurationForTrialGroupAndOwnConfigurationKeys()
    {
        using (MySqlConnection connection = Seed())
        {
            // The trial key gets the Free product. F1 is on and F2 is off because the trial row
            // lists "4|F2".
            JObject trial = Json(LicensingFunctions.fnGetLicensingConfiguration(4101, 0, connection));
            Assert.Equal("Free", (string)trial["products"][0]["description"]);
            Assert.Equal(new[] { "True", "False" }, new[] { Enabled(trial, "F1"), Enabled(trial, "F2") });
            // The trial row's extended data is passed through unchanged.
            Assert.Equal(B64("{\"T\":1}"), (string)trial["feature_extended_conf_data"]);

            JObject group = Json(LicensingFunctions.fnGetLicensingConfiguration(4102, 4001, connection));
            Assert.Equal("Enterprise", (string)Assert.Single(group["products"])["description"]);
            // The Sales row lists "41|F1", which gives F1 false and F2 true. L8 is absent from the
            // key's configuration and so yields null.
            Assert.Equal(new[] { "False", "True", null }, new[] { Enabled(group, "F1"), Enabled(group, "F2"), Enabled(group, "L8") });
            Assert.Equal("30", (string)JObject.Parse(KHelper.fnConvertFromBase64((string)group["feature_extended_conf_data"]))["G"]["GF1"]);
            // Ops had no row before the call, so fetching the key's configuration creates the
            // missing group's row.
            Assert.Equal(1L, TestEnvironment.Sql("SELECT COUNT(*) FROM corporate_group_configurations WHERE corporate_user_master_id=4001 AND group_name='Ops'"));

            JObject own = Json(LicensingFunctions.fnGetLicensingConfiguration(4103, 4001, connection));
            Assert.Equal("True", Enabled(own, "F1"));
            // The key with personal configuration gets its own user_configuration row created.
            Assert.Equal(1L, TestEnvironment.Sql("SELECT COUNT(*) FROM user_configuration WHERE keys_id=4103"));

            // Account 4002 is not migrated to the new licensing, so the result is an empty string.
            Assert.Equal("", LicensingFunctions.fnGetLicensingConfiguration(4102, 4002, connection));
        }
    }

    [Fact]
    public void CorporateAndClassificationConfigurationFollowTheL8Feature()
    {
        using (MySqlConnection connection = Seed())
        {
            JObject corporate = Json(LicensingFunctions.fnGetLicensingCorporateConfiguration(4001, connection));
            Assert.Equal("True", Enabled(corporate, "L8"));
            // All three Enterprise features are listed, while only L8, the one feature seeded in
            // the Corporate category, counts as allocated at corporate level.
            Assert.Equal(3, LicensingFunctions.fnGetAllCorporateLevelProductAndFeatureS(4001, connection).lstProductDetails.Single().lstFeatures.Count);
            Assert.Equal("L8", LicensingFunctions.fnGetCorporateLevelProductAndFeatureListAllocated(4001, connection).lstProductDetails.Single().lstFeatures.Single().code);
            Assert.Equal(41, LicensingFunctions.fnGetProductID("Enterprise", connection));

            Assert.Equal("class-conf", LicensingFunctions.fnGetCorporateClassificationConfiguration(4001, connection));
            // Disabling "41|L8" on the account turns classification off, and the classification
            // configuration then comes back empty.
            TestEnvironment.Sql("UPDATE user_master SET feature_disabled_list='41|L8' WHERE user_master_id=4001");
            Assert.False(LicensingFunctions.fnIsClassificationAllowedForThisCorporateAccount(4001, connection));
            Assert.Equal("", LicensingFunctions.fnGetCorporateClassificationConfiguration(4001, connection));
        }
    }

    [Fact]
    public void FeatureDataIsValidatedAndCodeChangesAreApplied()
    {
        string error;
        // The data passes when the timeout is in range, L1F7 holds a non-empty Base64 value and
        // L5F1 holds any string.
        Assert.True(LicensingFunctions.fnValidateFeaturesData(B64("{\"G\":{\"GF1\":\"30\"},\"L1\":{\"L1F7\":\"" + B64("5") + "\"},\"L5\":{\"L5F1\":\"[signed]\"}}"), out error));
        // An out-of-range timeout fails, and the error carries the exact message with a trailing
        // line break.
        Assert.False(LicensingFunctions.fnValidateFeaturesData(B64("{\"G\":{\"GF1\":\"999999\"}}"), out error));
        Assert.Equal("Please provide a valid timeout<br/>", error);
        Assert.False(LicensingFunctions.fnValidateFeaturesData(B64("{\"L1\":{\"L1F7\":\"\"}}"), out error));
        Assert.False(LicensingFunctions.fnValidateFeaturesData(B64("{\"L14\":{}}"), out error));
        Assert.False(LicensingFunctions.fnValidateFeaturesData("not base64 json", out error));

        using (MySqlConnection connection = Seed())
        {
            // Each change id is Base64 of "p_<product description>_<code>".
            string change = B64("[{\"id\":\"" + B64("p_Enterprise_F1") + "\",\"value\":\"true\"},{\"id\":\"" + B64("p_Enterprise_F2") + "\",\"value\":\"false\"}]");
            // Starting from "4|F2" and "41|F1", enabling F1 removes "41|F1" and disabling F2 adds
            // "41|F2". Free's entry is kept, so the comma-joined result is "4|F2,41|F2".
            Assert.Equal("4|F2,41|F2", LicensingFunctions.fnProcessCodes(new List<string> { "4|F2", "41|F1" }, change, connection));
        }
    }
}
