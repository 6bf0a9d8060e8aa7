/*
 * Builds the feature configuration a licence key or corporate account may use, reading MySQL
 * tables through a connection the caller has already opened, and serialises it with fnGetJSON and
 * KHelper.fnConvertToBase64ForUTF8. fnGetLicensingConfiguration reads the key's type and groups
 * from keysdata, then picks the fixed trial product, the key's own user_configuration row, or its
 * corporate groups. The builders share a pattern: list products, load each product's features
 * minus excluded codes through generated NOT IN placeholders, then let "productId|code" entries
 * clear enabled flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Reflection;
using System.Net.Mail;
using System.Security.Cryptography;
using KHelperFunctions;
using Newtonsoft.Json;


namespace GWPSecureService
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state beyond the database; no
    /// method here opens or closes the connection passed in, and readers are closed before the next
    /// command because the connection serves one open reader at a time.
    /// </summary>
    public class LicensingFunctions
    {

        /// <summary>
        /// Maps a product description to its product_id by exact match, returning -1 when no row
        /// matches; with duplicate descriptions only the first row the server returns is used.
        /// fnProcessCodes relies on it to turn a product name into the numeric prefix of a
        /// "productId|code" entry, so an unknown name yields "-1|code".
        /// </summary>
        public static Int64 fnGetProductID( string strProduct, MySqlConnection connection)
        {
            Int64 nProductID = -1;

            MySqlDataReader correcturReader = null;
            try
            {
                string query = @"SELECT product_id FROM product WHERE description=@description";

                MySqlCommand selectCommand = new MySqlCommand(query, connection);

                selectCommand.Parameters.AddWithValue("@description", strProduct);

                correcturReader = selectCommand.ExecuteReader();
                if (correcturReader.Read())
                {
                    // The value goes through ToString before Convert.ToInt64, so a NULL product_id
                    // becomes an empty string and throws FormatException, which the catch below
                    // passes on unchanged.
                    nProductID = Convert.ToInt64(correcturReader["product_id"].ToString());
                }
                // Closing here frees the connection for the next command at once; nulling the
                // variable makes the finally block skip a second Close, so that block only acts
                // when an exception jumped past this step.
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }

            }
            catch (Exception)
            {
                // The bare throw keeps the original exception and stack trace; the caller must
                // handle database and conversion failures itself.
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return nProductID;
        }


        /// <summary>
        /// Reads the allow_personal_configuration flag of the first r_domain_keys row for the key;
        /// a key with no row is treated as not allowed. fnGetLicensingConfiguration uses the answer
        /// to choose between the key's own configuration and its groups' configuration.
        /// </summary>
        public static bool fnIsUserAllowedOwnConfiguration(Int64 nKeysID, MySqlConnection connection)
        {
            bool bAllowedOwnConfiguration = false;

            MySqlDataReader reader = null;
            try
            {
                string query = @"SELECT * FROM r_domain_keys WHERE keys_id=@keys_id";

                MySqlCommand selectCommand = new MySqlCommand(query, connection);

                selectCommand.Parameters.AddWithValue("@keys_id", nKeysID);

                reader = selectCommand.ExecuteReader();
                if (reader.Read())
                {
                    // Convert.ToBoolean accepts only the text "True" or "False" in any case, so
                    // this depends on the driver returning the column as a Boolean whose ToString
                    // has that form; a NULL gives an empty string and throws.
                    bAllowedOwnConfiguration = Convert.ToBoolean(reader["allow_personal_configuration"].ToString());
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return bAllowedOwnConfiguration;
        }

        /// <summary>
        /// Finds the product of the corporate licence linked to the key through license_keys,
        /// reading only the first joined row. It returns 1 when the key has no licence row and also
        /// when the stored product_id is 0, so callers get 1 rather than 0 in both cases.
        /// </summary>
        public static Int64 fnGetProductIDAllocatedInLicenseForTheUser(Int64 nKeysID, MySqlConnection connection)
        {
            Int64 nProductID = 1;

            MySqlDataReader reader = null;
            try
            {
                string query = @"SELECT corp_license.* FROM license_keys, corp_license WHERE license_keys.license_id=corp_license.license_id AND license_keys.keys_id=@keys_id";

                MySqlCommand selectCommand = new MySqlCommand(query, connection);

                selectCommand.Parameters.AddWithValue("@keys_id", nKeysID);

                reader = selectCommand.ExecuteReader();
                if (reader.Read())
                {
                    if (reader["product_id"] != null)
                    {
                        nProductID = Convert.ToInt64(reader["product_id"].ToString());

                        // Example: a corp_license row with product_id 0 reads as 0 here and is
                        // reported as product 1, the same result as a key with no licence at all.
                        if (nProductID == 0)
                        {
                            nProductID = 1;
                        }
                    }
                }
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
            return nProductID;
        }


        /// <summary>
        /// Checks the Base64-wrapped JSON object of extended feature settings, returning false if
        /// any rule fails. Sections that are absent are not checked, so an empty object {} passes.
        /// strError holds only the message of the last failing rule, because each failure
        /// overwrites it, and it stays empty when the failure comes from decoding or parsing.
        /// </summary>
        public static bool fnValidateFeaturesData(string strFeatureExtendedConfData, out string strError)
        {
            bool bRet = true;
            strError = "";
            try
            {

                // A bad Base64 string or bad JSON is caught and logged below, and bRet is false.
                string strContents = KHelper.fnConvertFromBase64(strFeatureExtendedConfData);

                Newtonsoft.Json.Linq.JObject root = Newtonsoft.Json.Linq.JObject.Parse(strContents);


                if (root != null)
                {

                    // G.GF1 is optional; when present it must be an integer from 0 to 525600
                    // inclusive, so "30" and "0" pass while "-1", "600000" and "abc" fail.
                    if (root["G"] != null)
                    {
                        if (root["G"]["GF1"] != null)
                        {
                            try
                            {
                                string strTimeOut = root["G"]["GF1"].ToString();
                                // A non-numeric value, or one outside the Int32 range, throws here
                                // and lands in the inner catch, which reports the same timeout
                                // message as an out-of-range number.
                                int nTimeOut = Convert.ToInt32(strTimeOut);
                                if (nTimeOut < 0 || nTimeOut > 525600)
                                {
                                    strError = @"Please provide a valid timeout<br/>";
                                    bRet = false;
                                }
                            }
                            catch (Exception)
                            {
                                strError = @"Please provide a valid timeout<br/>";
                                bRet = false;
                            }

                        }
                    }

                    // Once an L5 section exists, L5F1 must be present and non-empty; a missing
                    // section passes but a section without the field fails.
                    if (root["L5"] != null)
                    {
                        if (root["L5"]["L5F1"] == null || String.IsNullOrEmpty(root["L5"]["L5F1"].ToString()))
                        {
                            strError = @"Please provide a valid value for subject prefix for digitally signed emails.";
                            bRet = false;
                        }
                    }


                    if (root["L5"] != null)
                    {
                        if (root["L5"]["L5F1"] == null || String.IsNullOrEmpty(root["L5"]["L5F1"].ToString()))
                        {
                            strError = @"Please provide a valid value for subject prefix for digitally signed emails.";
                            bRet = false;
                        }
                    }

                    if (root["L1"] != null)
                    {
                        // Unlike the other sections, an L1 section must carry a non-empty L1F7,
                        // otherwise the else branch fails validation; the value is itself Base64
                        // text that has to decode to an integer.
                        if (root["L1"]["L1F7"] != null && !String.IsNullOrEmpty(root["L1"]["L1F7"].ToString()))
                        {

                            // -1 marks a failed conversion, since the empty catch below leaves it
                            // unchanged; a value that decodes to "-1" is therefore rejected too,
                            // while another negative number such as "-5" passes.
                            int nThreshold = -1;
                            try
                            {
                                string strThreshold = root["L1"]["L1F7"].ToString();
                                strThreshold = KHelper.fnConvertFromBase64(strThreshold);
                                nThreshold = Convert.ToInt32(strThreshold);
                            }
                            catch (Exception)
                            {

                            }
                            if (nThreshold == -1)
                            {
                                strError = @"Please provide a valid value for message for the threshold recepient count.";
                                bRet = false;
                            }

                        }
                        else
                        {
                            strError = @"Please provide a valid value for message for the threshold recepient count.";
                            bRet = false;
                        }


                    }

                    // An L14 section needs a non-empty L14F1, the same presence rule as L5.
                    if (root["L14"] != null)
                    {
                        if (root["L14"]["L14F1"] == null || String.IsNullOrEmpty(root["L14"]["L14F1"].ToString()))
                        {
                            strError = @"Please provide a valid value for GSG unique reference.";
                            bRet = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                bRet = false;
                KHelper.fnCaptureInfoToLogs(ex.Message, false);
            }

            return bRet;
        }



        /// <summary>
        /// Reads the migrated_to_new_version_of_licensing flag for the account, returning false
        /// when the account has no row; fnGetLicensingConfiguration serves key_type 0 keys only
        /// when this returns true.
        /// </summary>
        public static bool fnHasCorporateMigratedToNewLicensingModel(Int64 nUserMasterID, MySqlConnection connection)
        {
            bool migrated = false;
            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {

                sqlQuery = @"SELECT migrated_to_new_version_of_licensing FROM user_master WHERE user_master_id=@user_master_id";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@user_master_id", nUserMasterID);
                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    migrated = Convert.ToBoolean(correcturReader["migrated_to_new_version_of_licensing"].ToString());
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return migrated;
        }


        /// <summary>
        /// Splits the account's feature_disabled_list into entries. The builders pass them to
        /// fnGetNotInPlaceholders and fnAddNotInParameters to drop features by code, while
        /// fnIsClassificationAllowedForThisCorporateAccount reads them as "productId|code" pairs.
        /// </summary>
        public static List< string >  fnGetListOfNonAllowedLicenseCodes(Int64 nUserMasterID, MySqlConnection connection)
        {
            List<string> lst = new List<string>();
            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {


                sqlQuery = @"SELECT feature_disabled_list FROM user_master WHERE user_master_id=@user_master_id";              
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@user_master_id", nUserMasterID);
                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    string strFeatureDisabledList = correcturReader["feature_disabled_list"].ToString();
                    if (!string.IsNullOrEmpty(strFeatureDisabledList))
                    {
                        // Commas, semicolons and spaces all separate entries and empty pieces are
                        // dropped, so "4|L8, 4|L5;;" yields "4|L8" and "4|L5". A missing row or
                        // empty column returns the empty list created above, not null.
                        string[] arrHeadStrings = strFeatureDisabledList.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);
                        lst = new List<string>(arrHeadStrings);
                        
                    }
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return lst ;
        }

        /// <summary>
        /// Builds the user-level feature list of the account's licensed products as seen by one
        /// named group. Each feature starts at default_enabled_value; the group's
        /// disabled_feature_codes then clear bEnabledForTheGroup, and the account's
        /// feature_disabled_list clears that and bEnabledForCorporate, so these steps can only turn
        /// features off. The first call for an unknown group also inserts an empty
        /// corporate_group_configurations row.
        /// </summary>
        public static ProductLicensingConfiguration fnGetProductAndFeatureListAllocatedToThisCorporateID(Int64 nCorporateMasterID,string strGroupName, MySqlConnection connection )
        {
            ProductLicensingConfiguration productLicensingConfiguration = new ProductLicensingConfiguration();

            productLicensingConfiguration.feature_extended_conf_data = "";

            productLicensingConfiguration.lstProductDetails = new List<ProductAndFeatureDetails>();


            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {


                // DISTINCT collapses several corp_license rows for one product into a single
                // entry, and status=0 keeps only licence rows in that state; no matching product
                // means an empty list and no feature queries.
                sqlQuery = @"SELECT DISTINCT product.product_id,description from corp_license,product WHERE corp_license.product_id=product.product_id and user_master_id=@user_master_id AND status=0";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@user_master_id", nCorporateMasterID);

                correcturReader = command.ExecuteReader();
                while (correcturReader.Read())
                {

                    ProductAndFeatureDetails product = new ProductAndFeatureDetails();
                    product.product_id = Convert.ToInt64(correcturReader["product_id"].ToString());
                    product.description = correcturReader["description"].ToString();
                    product.lstFeatures = new List<Features>();
                    productLicensingConfiguration.lstProductDetails.Add(product);

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }


                List<string> lstNotAllowedLicenseCodes = new List<string>();
                // Fetched once and reused for every product, so the same codes are excluded from
                // each product's features.
                lstNotAllowedLicenseCodes = fnGetListOfNonAllowedLicenseCodes(nCorporateMasterID, connection);

                for (int i = 0; i < productLicensingConfiguration.lstProductDetails.Count; i++)
                {
                    Int64 nProductID = productLicensingConfiguration.lstProductDetails[i].product_id;
                    productLicensingConfiguration.lstProductDetails[i].lstFeatures = new List<Features>();

                    // Only placeholder names enter the SQL text; two codes give
                    // "@notallowedcode0,@notallowedcode1", and fnAddNotInParameters binds the
                    // values to those names, so both calls must receive the same list. With no
                    // codes the single placeholder is bound to an empty string, which excludes
                    // only features whose code is empty.
                    string notallowedfeatures = fnGetNotInPlaceholders(lstNotAllowedLicenseCodes);

                    if (!string.IsNullOrEmpty(notallowedfeatures))
                    {
                        // corporate_level=false limits this list to user-level features;
                        // fnGetCorporateLevelProductAndFeatureListAllocated asks for the true half
                        // instead.
                        sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id AND features.code NOT IN (" + notallowedfeatures +
                             @")  and corporate_level=false " ;
                        command = new MySqlCommand(sqlQuery, connection);

                        command.Parameters.AddWithValue("@product_id", nProductID);
                        command.Parameters.AddWithValue("@notallowedfeatures", notallowedfeatures);
                        fnAddNotInParameters(command, lstNotAllowedLicenseCodes);
                    }
                    else
                    {
                        sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id and corporate_level=false";
                        command = new MySqlCommand(sqlQuery, connection);

                        command.Parameters.AddWithValue("@product_id", nProductID);
                    }
                        // Runs whichever command the branch built; the reader is closed at the end
                        // of each pass because the next product's query needs the connection free.
                        correcturReader = command.ExecuteReader();

                        while (correcturReader.Read())
                        {
                            Features feature = new Features();
                            feature.feature_id = Convert.ToInt64(correcturReader["features_id"].ToString());
                            feature.name = correcturReader["name"].ToString();
                            feature.code = correcturReader["code"].ToString();
                            feature.category = correcturReader["category"].ToString();
                            // bEnabledForTheGroup starts from the feature's default, and the later
                            // passes in this method only ever set it to false.
                            feature.default_enabled_value = Convert.ToBoolean(correcturReader["default_enabled_value"].ToString());
                            feature.bEnabledForTheGroup = feature.default_enabled_value;
                            productLicensingConfiguration.lstProductDetails[i].lstFeatures.Add(feature);

                        }
                        if (correcturReader != null)
                        {
                            correcturReader.Close();
                            correcturReader = null; ;
                        }
                    
                }




                string strDisabledFeatures = "";

                bool bFound = false;
                // Looks up the group's row by account and exact group name; only the first match
                // is read.
                sqlQuery = @"SELECT * FROM corporate_group_configurations WHERE corporate_user_master_id=@corporate_user_master_id AND group_name=@group_name";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@corporate_user_master_id", nCorporateMasterID);
                command.Parameters.AddWithValue("@group_name", strGroupName);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    bFound = true;
                    // The DBNull checks keep the empty-string defaults when a column is NULL, so a
                    // NULL extended-data column is returned as "".
                    if (!DBNull.Value.Equals(correcturReader["disabled_feature_codes"]))
                    {
                        strDisabledFeatures = correcturReader["disabled_feature_codes"].ToString();
                    }
                    if (!DBNull.Value.Equals(correcturReader["feature_extended_conf_data"]))
                    {
                        productLicensingConfiguration.feature_extended_conf_data = correcturReader["feature_extended_conf_data"].ToString();
                    }
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }

                // Creates the group's row with empty values so it exists from now on; this call
                // still returns the defaults, because strDisabledFeatures stays empty when no row
                // was found.
                if (!bFound)
                {
                    sqlQuery = @"INSERT INTO `corporate_group_configurations` (`corporate_user_master_id`, `group_name`, `disabled_feature_codes`, `feature_extended_conf_data`) VALUES (@corporate_user_master_id, @group_name, @disabled_feature_codes, @feature_extended_conf_data);";
                    command = new MySqlCommand(sqlQuery, connection);
                    command.Parameters.AddWithValue("@corporate_user_master_id", nCorporateMasterID);
                    command.Parameters.AddWithValue("@group_name", strGroupName);
                    command.Parameters.AddWithValue("@disabled_feature_codes", "");
                    command.Parameters.AddWithValue("@feature_extended_conf_data", "");
                    command.ExecuteNonQuery();
                }

                if (!string.IsNullOrEmpty(strDisabledFeatures))
                {
                    // Each entry must split on '|' into exactly two non-empty parts, a numeric
                    // product id and a feature code, so "4|L8" disables code L8 of product 4 while
                    // "L8" or "4|L8|x" is skipped. A non-numeric id makes Convert.ToInt64 throw,
                    // and the whole call fails.
                    string[] allDisabledCodes = strDisabledFeatures.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strCode in allDisabledCodes)
                    {
                        string[] codeData = strCode.Split(new char[] { '|' },
                                            StringSplitOptions.RemoveEmptyEntries);

                        if (codeData.Length == 2)
                        {
                            Int64 product_id = Convert.ToInt64(codeData[0]);
                            string strFeatureCode = codeData[1];

                            // Every product with the matching id is visited; within it, scanning
                            // from the end, the break stops at the first feature whose code
                            // matches.
                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                if (product_id == productLicensingConfiguration.lstProductDetails[i].product_id)
                                {
                                    for (int j = productLicensingConfiguration.lstProductDetails[i].lstFeatures.Count - 1; j >= 0; j--)
                                    {
                                        // Both comparisons must hold, so the first one, an ordinal
                                        // case-sensitive Equals, decides: "l8" does not match a
                                        // feature coded "L8".
                                        if (strFeatureCode.Equals(productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code) && productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code.Equals(strFeatureCode, StringComparison.OrdinalIgnoreCase))
                                        {

                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForTheGroup = false;
                                            break;
                                        }

                                    }

                                }
                            }
                        }
                    }
                }

                //-------------------------------------------------------//

                strDisabledFeatures = "";
                // Re-reads feature_disabled_list from the account row; here its entries are read
                // as "productId|code" pairs, while the feature queries above compared the same raw
                // entries against features.code.
                sqlQuery = @"SELECT * FROM user_master WHERE user_master_id=@corporate_user_master_id ";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@corporate_user_master_id", nCorporateMasterID);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    if (correcturReader["feature_disabled_list"] != null)
                    {
                        strDisabledFeatures = correcturReader["feature_disabled_list"].ToString();
                    }
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }



                if (!string.IsNullOrEmpty(strDisabledFeatures))
                {
                    string[] allDisabledCodes = strDisabledFeatures.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strCode in allDisabledCodes)
                    {
                        string[] codeData = strCode.Split(new char[] { '|' },
                                            StringSplitOptions.RemoveEmptyEntries);

                        if (codeData.Length == 2)
                        {
                            Int64 product_id = Convert.ToInt64(codeData[0]);
                            string strFeatureCode = codeData[1];

                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                if (product_id == productLicensingConfiguration.lstProductDetails[i].product_id)
                                {
                                    for (int j = productLicensingConfiguration.lstProductDetails[i].lstFeatures.Count - 1; j >= 0; j--)
                                    {
                                        if (strFeatureCode.Equals(productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code) && productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code.Equals(strFeatureCode, StringComparison.OrdinalIgnoreCase))
                                        {

                                            // Account-level entries also clear
                                            // bEnabledForCorporate, which the group pass above
                                            // leaves untouched.
                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForTheGroup = false;
                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForCorporate = false;
                                            break;
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
                //-------------------------------------------------------//
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return productLicensingConfiguration;
        }



        /// <summary>
        /// Builds the corporate-level counterpart: the same licensed products, but only features
        /// with corporate_level=true. There is no group table; extended data comes from
        /// user_master.feature_extended_conf_data, and the account's feature_disabled_list pairs
        /// clear only bEnabledForTheGroup. Nothing is written to the database.
        /// </summary>
        public static ProductLicensingConfiguration fnGetCorporateLevelProductAndFeatureListAllocated(Int64 nCorporateMasterID, MySqlConnection connection)
        {
            ProductLicensingConfiguration productLicensingConfiguration = new ProductLicensingConfiguration();

            productLicensingConfiguration.feature_extended_conf_data = "";

            productLicensingConfiguration.lstProductDetails = new List<ProductAndFeatureDetails>();


            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {


                sqlQuery = @"SELECT DISTINCT product.product_id,description from corp_license,product WHERE corp_license.product_id=product.product_id and user_master_id=@user_master_id AND status=0";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@user_master_id", nCorporateMasterID);

                correcturReader = command.ExecuteReader();
                while (correcturReader.Read())
                {

                    ProductAndFeatureDetails product = new ProductAndFeatureDetails();
                    product.product_id = Convert.ToInt64(correcturReader["product_id"].ToString());
                    product.description = correcturReader["description"].ToString();
                    product.lstFeatures = new List<Features>();
                    productLicensingConfiguration.lstProductDetails.Add(product);

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }


                List<string> lstNotAllowedLicenseCodes = new List<string>();
                lstNotAllowedLicenseCodes = fnGetListOfNonAllowedLicenseCodes(nCorporateMasterID, connection);

                for (int i = 0; i < productLicensingConfiguration.lstProductDetails.Count; i++)
                {
                    Int64 nProductID = productLicensingConfiguration.lstProductDetails[i].product_id;
                    productLicensingConfiguration.lstProductDetails[i].lstFeatures = new List<Features>();

                    string notallowedfeatures = fnGetNotInPlaceholders(lstNotAllowedLicenseCodes);

                    if (!string.IsNullOrEmpty(notallowedfeatures))
                    {
                        // Same placeholder scheme as the user-level builder, with
                        // corporate_level=true selecting the other half of the feature set.
                        sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id AND features.code NOT IN (" + notallowedfeatures +
                            @") and corporate_level=true";
                        command = new MySqlCommand(sqlQuery, connection);

                        command.Parameters.AddWithValue("@product_id", nProductID);
                        command.Parameters.AddWithValue("@notallowedfeatures", notallowedfeatures);
                        fnAddNotInParameters(command, lstNotAllowedLicenseCodes);
                    }
                    else
                    {
                        sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id and corporate_level=true";
                        command = new MySqlCommand(sqlQuery, connection);

                        command.Parameters.AddWithValue("@product_id", nProductID);
                    }

                    correcturReader = command.ExecuteReader();

                    while (correcturReader.Read())
                    {
                        Features feature = new Features();
                        feature.feature_id = Convert.ToInt64(correcturReader["features_id"].ToString());
                        feature.name = correcturReader["name"].ToString();
                        feature.code = correcturReader["code"].ToString();
                        feature.category = correcturReader["category"].ToString();
                        feature.default_enabled_value = Convert.ToBoolean(correcturReader["default_enabled_value"].ToString());
                        feature.bEnabledForTheGroup = feature.default_enabled_value;
                        productLicensingConfiguration.lstProductDetails[i].lstFeatures.Add(feature);

                    }
                    if (correcturReader != null)
                    {
                        correcturReader.Close();
                        correcturReader = null; ;
                    }

                }
                //-------------------------------------------------------//

                string strDisabledFeatures = "";
                sqlQuery = @"SELECT * FROM user_master WHERE user_master_id=@corporate_user_master_id ";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@corporate_user_master_id", nCorporateMasterID);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    // Both values come from one user_master row; a NULL feature_extended_conf_data
                    // keeps the empty default.
                    if (!DBNull.Value.Equals(correcturReader["feature_extended_conf_data"]))
                    {
                        productLicensingConfiguration.feature_extended_conf_data = correcturReader["feature_extended_conf_data"].ToString();
                    }
                    if (correcturReader["feature_disabled_list"] != null)
                    {
                        strDisabledFeatures = correcturReader["feature_disabled_list"].ToString();
                    }
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }



                if (!string.IsNullOrEmpty(strDisabledFeatures))
                {
                    string[] allDisabledCodes = strDisabledFeatures.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strCode in allDisabledCodes)
                    {
                        string[] codeData = strCode.Split(new char[] { '|' },
                                            StringSplitOptions.RemoveEmptyEntries);

                        if (codeData.Length == 2)
                        {
                            Int64 product_id = Convert.ToInt64(codeData[0]);
                            string strFeatureCode = codeData[1];

                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                if (product_id == productLicensingConfiguration.lstProductDetails[i].product_id)
                                {
                                    for (int j = productLicensingConfiguration.lstProductDetails[i].lstFeatures.Count - 1; j >= 0; j--)
                                    {
                                        if (strFeatureCode.Equals(productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code) && productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code.Equals(strFeatureCode, StringComparison.OrdinalIgnoreCase))
                                        {

                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForTheGroup = false;
                                            break;
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
                //-------------------------------------------------------//
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return productLicensingConfiguration;
        }



        /// <summary>
        /// Builds the configuration for a key allowed its own settings: product nProductID only,
        /// its user-level features minus the corporate account's excluded codes, then the key's
        /// user_configuration row for extended data and "productId|code" exclusions. An unknown
        /// product id leaves the product list empty and runs no feature query. A key without a
        /// user_configuration row gets one inserted.
        /// </summary>
        public static ProductLicensingConfiguration fnGetProductAndFeatureListAllocatedToThisUser(Int64 nCorporateUserID,Int64 nKeysID,Int64 nProductID, MySqlConnection connection)
        {
            ProductLicensingConfiguration productLicensingConfiguration = new ProductLicensingConfiguration();

            productLicensingConfiguration.feature_extended_conf_data = "";

            productLicensingConfiguration.lstProductDetails = new List<ProductAndFeatureDetails>();

            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {

                sqlQuery = @"SELECT  product_id,description from product WHERE product_id=@product_id";

                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@product_id", nProductID);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {

                    ProductAndFeatureDetails product = new ProductAndFeatureDetails();
                    product.product_id = Convert.ToInt64(correcturReader["product_id"].ToString());
                    product.description = correcturReader["description"].ToString();
                    product.lstFeatures = new List<Features>();
                    productLicensingConfiguration.lstProductDetails.Add(product);

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }
                List<string> lstNotAllowedLicenseCodes = new List<string>();
                // Exclusions come from the corporate account in nCorporateUserID, not from the
                // key.
                lstNotAllowedLicenseCodes = fnGetListOfNonAllowedLicenseCodes(nCorporateUserID, connection);
                for (int i = 0; i < productLicensingConfiguration.lstProductDetails.Count; i++)
                {
                    Int64 nProductIDInner = productLicensingConfiguration.lstProductDetails[i].product_id;
                    productLicensingConfiguration.lstProductDetails[i].lstFeatures = new List<Features>();

                    string notallowedfeatures = fnGetNotInPlaceholders(lstNotAllowedLicenseCodes);

                    if (!string.IsNullOrEmpty(notallowedfeatures))
                    {
                        sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id AND features.code NOT IN (" + notallowedfeatures +
                            @") and corporate_level=false";
                        command = new MySqlCommand(sqlQuery, connection);

                        command.Parameters.AddWithValue("@product_id", nProductIDInner);
                        command.Parameters.AddWithValue("@notallowedfeatures", notallowedfeatures);
                        fnAddNotInParameters(command, lstNotAllowedLicenseCodes);
                    }
                    else
                    {
                        sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id  and corporate_level=false";
                        command = new MySqlCommand(sqlQuery, connection);

                        command.Parameters.AddWithValue("@product_id", nProductIDInner);
                    }


                    correcturReader = command.ExecuteReader();

                    while (correcturReader.Read())
                    {
                        Features feature = new Features();
                        feature.feature_id = Convert.ToInt64(correcturReader["features_id"].ToString());
                        feature.name = correcturReader["name"].ToString();
                        feature.code = correcturReader["code"].ToString();
                        feature.category = correcturReader["category"].ToString();
                        feature.default_enabled_value = Convert.ToBoolean(correcturReader["default_enabled_value"].ToString());
                        feature.bEnabledForTheGroup = feature.default_enabled_value;
                        productLicensingConfiguration.lstProductDetails[i].lstFeatures.Add(feature);

                    }
                    if (correcturReader != null)
                    {
                        correcturReader.Close();
                        correcturReader = null; ;
                    }
                }

                //-------------------------------------------------------//
                bool bFound = false;
                string strDisabledFeatures = "";
                // Reads the key's own settings by keys_id; only the first row is used.
                sqlQuery = @"SELECT * FROM user_configuration WHERE keys_id=@keys_id";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@keys_id", nKeysID);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    bFound = true;
                    // A NULL column arrives as DBNull rather than null, so this test passes for
                    // it; DBNull's ToString is the empty string, which matches the default.
                    if (correcturReader["feature_extended_conf_data"] != null)
                    {
                        productLicensingConfiguration.feature_extended_conf_data = correcturReader["feature_extended_conf_data"].ToString();
                    }
                    if (correcturReader["disabled_feature_codes"] != null)
                    {
                        strDisabledFeatures = correcturReader["disabled_feature_codes"].ToString();
                    }

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }


                // Inserts the key's row; strDisabledFeatures is still empty here because no row
                // was read, so both text columns start empty.
                if (!bFound)
                {
                    sqlQuery = @"INSERT INTO `user_configuration` (`feature_extended_conf_data`, `disabled_feature_codes`, `keys_id`) VALUES (@feature_extended_conf_data, @disabled_feature_codes, @keys_id);";
                    command = new MySqlCommand(sqlQuery, connection);
                    command.Parameters.AddWithValue("@keys_id", nKeysID);
                    command.Parameters.AddWithValue("@disabled_feature_codes", strDisabledFeatures);
                    command.Parameters.AddWithValue("@feature_extended_conf_data", "");
                    command.ExecuteNonQuery();
                }


                // Entries from the key's row use the same "productId|code" format as group rows
                // and clear only bEnabledForTheGroup.
                if (!string.IsNullOrEmpty(strDisabledFeatures))
                {
                    string[] allDisabledCodes = strDisabledFeatures.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strCode in allDisabledCodes)
                    {
                        string[] codeData = strCode.Split(new char[] { '|' },
                                            StringSplitOptions.RemoveEmptyEntries);

                        if (codeData.Length == 2)
                        {
                            Int64 product_id = Convert.ToInt64(codeData[0]);
                            string strFeatureCode = codeData[1];

                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                if (product_id == productLicensingConfiguration.lstProductDetails[i].product_id)
                                {
                                    for (int j = productLicensingConfiguration.lstProductDetails[i].lstFeatures.Count - 1; j >= 0; j--)
                                    {
                                        if (strFeatureCode.Equals(productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code) && productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code.Equals(strFeatureCode, StringComparison.OrdinalIgnoreCase))
                                        {

                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForTheGroup = false;
                                            break;
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
                //-------------------------------------------------------//


            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return productLicensingConfiguration;
        }




        /// <summary>
        /// Builds the trial configuration for one product: all of its user-level features, with no
        /// licence or exclusion filtering. Extended data and disabled codes come from the first row
        /// of quatefen_configurations.
        /// </summary>
        public static ProductLicensingConfiguration fnGetFreeUserProductInformation(int nProductID, MySqlConnection connection)
        {
            ProductLicensingConfiguration productLicensingConfiguration = new ProductLicensingConfiguration();

            productLicensingConfiguration.feature_extended_conf_data = "";

            productLicensingConfiguration.lstProductDetails = new List<ProductAndFeatureDetails>();

            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {

                sqlQuery = @"SELECT  product_id,description from product WHERE product_id=@product_id";

                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@product_id", nProductID);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {

                    ProductAndFeatureDetails product = new ProductAndFeatureDetails();
                    product.product_id = Convert.ToInt64(correcturReader["product_id"].ToString());
                    product.description = correcturReader["description"].ToString();
                    product.lstFeatures = new List<Features>();
                    productLicensingConfiguration.lstProductDetails.Add(product);

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }



                // The list holds at most one product, since the lookup above reads a single row;
                // an unknown id leaves it empty and no features are loaded.
                for (int i = 0; i < productLicensingConfiguration.lstProductDetails.Count; i++)
                {
                    Int64 nProductIDInner = productLicensingConfiguration.lstProductDetails[i].product_id;
                    productLicensingConfiguration.lstProductDetails[i].lstFeatures = new List<Features>();

                    sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id and corporate_level=false";
                    command = new MySqlCommand(sqlQuery, connection);

                    command.Parameters.AddWithValue("@product_id", nProductIDInner);

                    correcturReader = command.ExecuteReader();

                    while (correcturReader.Read())
                    {
                        Features feature = new Features();
                        feature.feature_id = Convert.ToInt64(correcturReader["features_id"].ToString());
                        feature.name = correcturReader["name"].ToString();
                        feature.code = correcturReader["code"].ToString();
                        feature.category = correcturReader["category"].ToString();
                        feature.default_enabled_value = Convert.ToBoolean(correcturReader["default_enabled_value"].ToString());
                        feature.bEnabledForTheGroup = feature.default_enabled_value;
                        productLicensingConfiguration.lstProductDetails[i].lstFeatures.Add(feature);

                    }
                    if (correcturReader != null)
                    {
                        correcturReader.Close();
                        correcturReader = null; ;
                    }
                }

                //-------------------------------------------------------//
                bool bFound = false;
                string strDisabledFeatures = "";
                // Reads the table without a filter and uses only the first row the server returns.
                sqlQuery = @"SELECT * FROM quatefen_configurations";
                command = new MySqlCommand(sqlQuery, connection);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    // ADO.NET readers return DBNull.Value, not null, for NULL columns, so this
                    // test passes whenever a row was read and bFound tracks whether the table had
                    // a row.
                    if (correcturReader["individual_user_license_configuration"] != null)
                    {
                        productLicensingConfiguration.feature_extended_conf_data = correcturReader["individual_user_license_configuration"].ToString();
                        bFound = true;
                    }
                    if (correcturReader["disabled_feature_codes"] != null)
                    {
                        strDisabledFeatures = correcturReader["disabled_feature_codes"].ToString();
                    }

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }


                if (!bFound)
                {
                    // The UPDATE has no WHERE clause, so it targets every row of
                    // quatefen_configurations; the value is a literal stored exactly as given.
                    sqlQuery = @"UPDATE `quatefen_configurations` SET `individual_user_license_configuration`=@individual_user_license_configuration;";
                    command = new MySqlCommand(sqlQuery, connection);
                    command.Parameters.AddWithValue("@individual_user_license_configuration", "eyJMMSI9niZXXUTpUjizFuQcz7EjKSRIEQRiWqxzOfFxu7QcRUYABJPgZsmaYfHfb2AfjWcmCOmnDjunDRyBHDX0PdDmqVTyiDadYmG6ysIADlIzCqTcSJZzIhdGYoW4XkvmTZ3cVCUSHgShYbN2ggVwGp48");
                    command.ExecuteNonQuery();
                }


                if (!string.IsNullOrEmpty(strDisabledFeatures))
                {
                    string[] allDisabledCodes = strDisabledFeatures.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strCode in allDisabledCodes)
                    {
                        string[] codeData = strCode.Split(new char[] { '|' },
                                            StringSplitOptions.RemoveEmptyEntries);

                        if (codeData.Length == 2)
                        {
                            Int64 product_id = Convert.ToInt64(codeData[0]);
                            string strFeatureCode = codeData[1];

                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                if (product_id == productLicensingConfiguration.lstProductDetails[i].product_id)
                                {
                                    for (int j = productLicensingConfiguration.lstProductDetails[i].lstFeatures.Count - 1; j >= 0; j--)
                                    {
                                        if (strFeatureCode.Equals(productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code) && productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code.Equals(strFeatureCode, StringComparison.OrdinalIgnoreCase))
                                        {

                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForTheGroup = false;
                                            break;
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
                //-------------------------------------------------------//


            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return productLicensingConfiguration;
        }



        /// <summary>
        /// Returns the Base64 text of one key's configuration, or an empty string when no branch
        /// applies or anything fails. A key missing from keysdata keeps key_type 1 and "DEFAULT
        /// GROUP", so it gets the trial configuration. key_type 1 uses the trial product; key_type
        /// 0 on a migrated account uses the key's own or its groups' configuration; any other
        /// combination returns "".
        /// </summary>
        public static string fnGetLicensingConfiguration(Int64 nKeysID,Int64 nCorporateID, MySqlConnection connection)
        {
            string strProductLicensingConfigurationBase64 = "";

            MySqlDataReader correcturReader = null;
            try
            {
                string userg = "DEFAULT GROUP";

                int nKeyType = 1;

                string sqlQuery = @"SELECT * FROM keysdata WHERE keys_id=@keys_id";

                MySqlCommand selectCommand = new MySqlCommand(sqlQuery, connection);

                selectCommand.Parameters.AddWithValue("@keys_id", nKeysID);

                correcturReader = selectCommand.ExecuteReader();
                if (correcturReader.Read())
                {
                    // A non-numeric key_type throws here and ends in the catch below, giving an
                    // empty result.
                    nKeyType = Convert.ToInt32(correcturReader["key_type"].ToString());
                    // user_group may list several group names separated by commas or semicolons;
                    // they are split further down.
                    userg = correcturReader["user_group"].ToString();
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }

                // Trim is applied only for the test: a blank or NULL user_group falls back to
                // "DEFAULT GROUP", while a non-blank value keeps its spaces until each name is
                // trimmed below.
                if (String.IsNullOrEmpty(userg.Trim()))
                {
                    userg = "DEFAULT GROUP";
                }

                if (nKeyType == 1) //Trial user
                {
                    // The trial path asks for product 4 regardless of the key's licence records.
                    ProductLicensingConfiguration productLicensingConfiguration = fnGetFreeUserProductInformation(4, connection);

                    string strContent = productLicensingConfiguration.fnGetJSON();


                    strProductLicensingConfigurationBase64 = KHelper.fnConvertToBase64ForUTF8(strContent);
                }
                else if (nKeyType == 0 && fnHasCorporateMigratedToNewLicensingModel(nCorporateID, connection))
                {
                    // Reached only for key_type 0 on a migrated account; && short-circuits, so the
                    // migration query runs only when key_type is 0.
                    bool bUserAllowedtoOwnConfiguration = fnIsUserAllowedOwnConfiguration(nKeysID, connection);

                    if (bUserAllowedtoOwnConfiguration)
                    {
                        // The key's licensed product, or 1 when none is found, is the single
                        // product of its own configuration.
                        Int64 nProdID = fnGetProductIDAllocatedInLicenseForTheUser(nKeysID, connection);

                        ProductLicensingConfiguration productLicensingConfiguration = fnGetProductAndFeatureListAllocatedToThisUser(nCorporateID, nKeysID, nProdID, connection);
                        string strContent = productLicensingConfiguration.fnGetJSON();
                        strProductLicensingConfigurationBase64 = KHelper.fnConvertToBase64ForUTF8(strContent);

                    }
                    else
                    {
                        Int64 nProdID = fnGetProductIDAllocatedInLicenseForTheUser(nKeysID, connection);
                        ProductLicensingConfiguration totalProductLicensingConfiguration = new ProductLicensingConfiguration();


                        // Only commas and semicolons separate group names, so names may contain
                        // spaces; "Sales, Support" gives "Sales" and " Support", trimmed below.
                        string[] allGroups = userg.Split(new char[] { ',', ';' },
                            StringSplitOptions.RemoveEmptyEntries);


                        // Groups are processed from last to first, and each builder call may
                        // insert that group's corporate_group_configurations row if it does not
                        // yet exist.
                        for (int j = allGroups.Length - 1; j >= 0; j--)
                        {
                            string strGroupName = allGroups[j];
                            strGroupName = strGroupName.Trim();

                            ProductLicensingConfiguration productLicensingConfiguration = fnGetProductAndFeatureListAllocatedToThisCorporateID(nCorporateID, strGroupName, connection);

                            // Iterating backward lets RemoveAt drop every product other than the
                            // key's licensed one without skipping the entry that slides into the
                            // freed slot.
                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                ProductAndFeatureDetails p = productLicensingConfiguration.lstProductDetails[i];
                                if (p.product_id != nProdID)
                                {
                                    productLicensingConfiguration.lstProductDetails.RemoveAt(i);
                                }
                            }

                            totalProductLicensingConfiguration.fnMerge(productLicensingConfiguration);

                            // This replaces lstProductDetails with the current group's filtered
                            // list, so after the loop it holds the list of allGroups[0], the last
                            // group processed.
                            totalProductLicensingConfiguration.lstProductDetails = productLicensingConfiguration.lstProductDetails;
                        }

                        // If userg held only separators, allGroups is empty and the freshly
                        // constructed configuration is serialised unchanged.
                        string strContent = totalProductLicensingConfiguration.fnGetJSON();
                        strProductLicensingConfigurationBase64 = KHelper.fnConvertToBase64ForUTF8(strContent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the key and account ids and swallowed; the result stays
                // empty because the Base64 assignment is the final step of each branch.
                KHelper.fnCaptureExceptionToLogs("fnGetLicensingConfiguration", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "ID:" + nKeysID + ", CID:" + nCorporateID);
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return strProductLicensingConfigurationBase64;
        }


        /// <summary>
        /// Returns the Base64 text of every feature, of both levels, for the account's licensed
        /// products; on any failure it logs the account id and returns an empty string.
        /// </summary>
        public static string fnGetLicensingCorporateConfiguration(Int64 nCorporateID, MySqlConnection connection,bool bLoadAllFeatures=false)
        {
            string strProductLicensingConfigurationBase64 = "";

            MySqlDataReader correcturReader = null;
            try
            {

                {
                    ProductLicensingConfiguration productLicensingConfiguration = fnGetAllCorporateLevelProductAndFeatureS(nCorporateID, connection);

                    productLicensingConfiguration.lstProductDetails = productLicensingConfiguration.lstProductDetails;
                    string strContent = productLicensingConfiguration.fnGetJSON();
                    strProductLicensingConfigurationBase64 = KHelper.fnConvertToBase64ForUTF8(strContent);
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnGetLicensingCorporateConfiguration", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "CID:" + nCorporateID);
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return strProductLicensingConfigurationBase64;
        }

        /// <summary>
        /// Like the corporate-level builder but with no corporate_level filter and no NOT IN
        /// exclusion, so features of both levels are listed; the account's feature_disabled_list
        /// pairs then clear bEnabledForTheGroup, and user_master.feature_extended_conf_data
        /// supplies the extended data.
        /// </summary>
        public static ProductLicensingConfiguration fnGetAllCorporateLevelProductAndFeatureS(Int64 nCorporateMasterID, MySqlConnection connection)
        {
            ProductLicensingConfiguration productLicensingConfiguration = new ProductLicensingConfiguration();

            productLicensingConfiguration.feature_extended_conf_data = "";

            productLicensingConfiguration.lstProductDetails = new List<ProductAndFeatureDetails>();


            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            string sqlQuery = "";
            try
            {


                sqlQuery = @"SELECT DISTINCT product.product_id,description from corp_license,product WHERE corp_license.product_id=product.product_id and user_master_id=@user_master_id AND status=0";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@user_master_id", nCorporateMasterID);

                correcturReader = command.ExecuteReader();
                while (correcturReader.Read())
                {

                    ProductAndFeatureDetails product = new ProductAndFeatureDetails();
                    product.product_id = Convert.ToInt64(correcturReader["product_id"].ToString());
                    product.description = correcturReader["description"].ToString();
                    product.lstFeatures = new List<Features>();
                    productLicensingConfiguration.lstProductDetails.Add(product);

                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null; ;
                }

                for (int i = 0; i < productLicensingConfiguration.lstProductDetails.Count; i++)
                {
                    Int64 nProductID = productLicensingConfiguration.lstProductDetails[i].product_id;
                    productLicensingConfiguration.lstProductDetails[i].lstFeatures = new List<Features>();


                   // Without a corporate_level condition this query returns every feature linked
                   // to the product.
                   sqlQuery = @"SELECT * FROM product_features,features WHERE product_features.features_id=features.features_id AND product_features.product_id=@product_id";
                        command = new MySqlCommand(sqlQuery, connection);
                        command.Parameters.AddWithValue("@product_id", nProductID);
                    

                    correcturReader = command.ExecuteReader();

                    while (correcturReader.Read())
                    {
                        Features feature = new Features();
                        feature.feature_id = Convert.ToInt64(correcturReader["features_id"].ToString());
                        feature.name = correcturReader["name"].ToString();
                        feature.code = correcturReader["code"].ToString();
                        feature.category = correcturReader["category"].ToString();
                        feature.default_enabled_value = Convert.ToBoolean(correcturReader["default_enabled_value"].ToString());
                        feature.bEnabledForTheGroup = feature.default_enabled_value;
                        productLicensingConfiguration.lstProductDetails[i].lstFeatures.Add(feature);

                    }
                    if (correcturReader != null)
                    {
                        correcturReader.Close();
                        correcturReader = null; ;
                    }

                }
                //-------------------------------------------------------//

                string strDisabledFeatures = "";
                sqlQuery = @"SELECT * FROM user_master WHERE user_master_id=@corporate_user_master_id ";
                command = new MySqlCommand(sqlQuery, connection);
                command.Parameters.AddWithValue("@corporate_user_master_id", nCorporateMasterID);

                correcturReader = command.ExecuteReader();
                if (correcturReader.Read())
                {
                    if (!DBNull.Value.Equals(correcturReader["feature_extended_conf_data"]))
                    {
                        productLicensingConfiguration.feature_extended_conf_data = correcturReader["feature_extended_conf_data"].ToString();
                    }
                    if (correcturReader["feature_disabled_list"] != null)
                    {
                        strDisabledFeatures = correcturReader["feature_disabled_list"].ToString();
                    }
                }
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }


                if (!string.IsNullOrEmpty(strDisabledFeatures))
                {
                    string[] allDisabledCodes = strDisabledFeatures.Split(new char[] { ',', ';', ' ' },
                         StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strCode in allDisabledCodes)
                    {
                        string[] codeData = strCode.Split(new char[] { '|' },
                                            StringSplitOptions.RemoveEmptyEntries);

                        if (codeData.Length == 2)
                        {
                            Int64 product_id = Convert.ToInt64(codeData[0]);
                            string strFeatureCode = codeData[1];

                            for (int i = productLicensingConfiguration.lstProductDetails.Count - 1; i >= 0; i--)
                            {
                                if (product_id == productLicensingConfiguration.lstProductDetails[i].product_id)
                                {
                                    for (int j = productLicensingConfiguration.lstProductDetails[i].lstFeatures.Count - 1; j >= 0; j--)
                                    {
                                        if (strFeatureCode.Equals(productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code) && productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].code.Equals(strFeatureCode, StringComparison.OrdinalIgnoreCase))
                                        {

                                            productLicensingConfiguration.lstProductDetails[i].lstFeatures[j].bEnabledForTheGroup = false;
                                            break;
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
                //-------------------------------------------------------//
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return productLicensingConfiguration;
        }



        /// <summary>
        /// Applies a batch of enable and disable changes to a list of "productId|code" entries and
        /// returns them joined with commas. strChange is Base64 text of a JSON array of objects
        /// with "id" and "value"; each id is itself Base64 text whose underscore-separated parts 1
        /// and 2 are a product description and a feature code. The caller's list is changed in
        /// place as well.
        /// </summary>
        public static string fnProcessCodes(List< string > lstCurrentCodes, string strChange, MySqlConnection connection)
        {
            string strResult = "";

            try
            {
                string strContents = KHelper.fnConvertFromBase64(strChange);

                Newtonsoft.Json.Linq.JArray root = Newtonsoft.Json.Linq.JArray.Parse(strContents);


                if (root != null)
                {


                    for (int m = 0; m < root.Count; m++)
                    {
                        if (root[m] != null)
                        {
                            string strFeature = root[m]["id"].ToString();
                            string strValue = root[m]["value"].ToString();
                            if (!String.IsNullOrEmpty(strFeature))
                            {
                                strFeature = KHelper.fnConvertFromBase64(strFeature);
                                // Example: an id decoding to "A_B_L5" splits into "A", "B" and
                                // "L5"; product "B" is looked up by description and, if its id is
                                // 4, the entry is "4|L5". Fewer than three non-empty parts make
                                // data[2] throw.
                                string[] data = strFeature.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);


                                string strProductName = data[1];
                                string strFeatureCode = data[2];

                                long nProductID = fnGetProductID(strProductName, connection);
                                string strTmp = nProductID + "|" + strFeatureCode;

                                bool bAlreadyPresent = false;
                                // Presence is tested with ==, which is case-sensitive, so "4|l5"
                                // does not count as present when the change is for "4|L5".
                                foreach (string code in lstCurrentCodes)
                                {
                                    if (code == strTmp)
                                    {
                                        bAlreadyPresent = true;
                                        break;
                                    }
                                }

                                // A false value disables the feature by adding its entry once;
                                // true enables it by removing the entry. Convert.ToBoolean accepts
                                // "True" and "False", the text a JSON boolean gives.
                                if (Convert.ToBoolean(strValue) == false)
                                {
                                    if (bAlreadyPresent == false)
                                    {
                                        lstCurrentCodes.Add(strTmp);
                                    }
                                }
                                else
                                {
                                    if (bAlreadyPresent)
                                    {
                                        // Removal scans from the end and drops one
                                        // case-insensitive match; it runs only after the exact
                                        // test above found the entry.
                                        for (int i = lstCurrentCodes.Count - 1; i >= 0; i--)
                                        {
                                            if (lstCurrentCodes[i].Equals(strTmp, StringComparison.OrdinalIgnoreCase))
                                            {
                                                lstCurrentCodes.RemoveAt(i);
                                                break;
                                            }
                                        }
                                    }
                                }



                            }
                        }
                    }

                    // Example: a list holding "4|L8" and one change disabling "4|L5" returns
                    // "4|L8,4|L5".
                    strResult = String.Join(",", lstCurrentCodes);
                }


            }
            catch (Exception)
            {
                // Failures propagate unchanged; by then the caller's list may already hold changes
                // from earlier array items.
                throw;
            }

            return strResult;
        }



        /// <summary>
        /// Returns the stored classification column of corporate_configurations unchanged when the
        /// account passes fnIsClassificationAllowedForThisCorporateAccount; otherwise, and on a
        /// NULL value, missing row or error, it returns an empty string.
        /// </summary>
        public static string fnGetCorporateClassificationConfiguration(Int64 nCorporateID, MySqlConnection connection)
        {
            string strClassificationConfBase64 = "";
            string strQuery = "";

            MySqlCommand command = null;
            MySqlDataReader correcturReader = null;
            try
            {
                    bool bCorporateClassificationAllowed = fnIsClassificationAllowedForThisCorporateAccount(nCorporateID, connection);

                    if (bCorporateClassificationAllowed)
                    {
                        strQuery = "SELECT classification from corporate_configurations WHERE user_master_id=@user_master_id";
                        command = new MySqlCommand(strQuery, connection);
                        command.Parameters.AddWithValue("@user_master_id", nCorporateID);

                        correcturReader = command.ExecuteReader();
                        if (correcturReader.Read())
                        {
                            // The DBNull check keeps the empty result for a NULL column instead of
                            // storing "".
                            if (!DBNull.Value.Equals(correcturReader["classification"]))
                            {
                                strClassificationConfBase64 = correcturReader["classification"].ToString();
                            }
                        }
                        if (correcturReader != null)
                        {
                            correcturReader.Close();
                            correcturReader = null;
                        }

                    }

            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnGetCorporateClassificationConfiguration", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "CID:" + nCorporateID);
            }
            finally
            {
                if (correcturReader != null)
                {
                    correcturReader.Close();
                    correcturReader = null;
                }
            }
            return strClassificationConfBase64;
        }



        /// <summary>
        /// Decides whether any licensed product of the account still allows feature L8. Each
        /// product scores true unless it has an L8 feature and the account's feature_disabled_list
        /// holds "productId|L8" for it; one true is enough, and no products means false. Example:
        /// products 4 and 5 both have L8 and the list holds "4|L8", so 4 scores false, 5 true, and
        /// the result is true.
        /// </summary>
        public static bool fnIsClassificationAllowedForThisCorporateAccount(Int64 nUserID ,MySqlConnection connection)
        {
            bool bAllowed = false;
            try
            {

            List<string> lstNotAllowedLicenseCodes = new List<string>();
            lstNotAllowedLicenseCodes = fnGetListOfNonAllowedLicenseCodes(nUserID , connection);

            List<bool> lstReturnResult = new List<bool>();

                    // This builder loads features of both levels and reads user_master again; only
                    // product ids and feature codes are used here.
                    ProductLicensingConfiguration productLicensingConfiguration = fnGetAllCorporateLevelProductAndFeatureS(nUserID, connection);

                    foreach (ProductAndFeatureDetails p in productLicensingConfiguration.lstProductDetails)
                    {
                bool bUserHasLicenseForClassification = true;
                foreach (Features f in p.lstFeatures)
                        {
                            if (f.code == "L8")
                            {
                                for (int i = 0; i < lstNotAllowedLicenseCodes.Count; i++)
                                {
                                    if (!string.IsNullOrEmpty(lstNotAllowedLicenseCodes[i]))
                                    {

                                        // Entries that do not split into exactly two parts are
                                        // ignored; Convert.ToInt64 runs only when the code part is
                                        // "L8", and a non-numeric id there throws, so the method
                                        // logs and returns false.
                                        string[] data = lstNotAllowedLicenseCodes[i].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                        if (data.Length == 2 && data[1] == "L8" && Convert.ToInt64(data[0]) == p.product_id)
                                        {
                                    bUserHasLicenseForClassification = false;
                                            // break leaves only the loop over codes; the outer
                                            // loops continue, and nothing later sets the product's
                                            // flag back to true.
                                            break;
                                        }
                                    }
                                }

                            }
                            }
                    // A product without any L8 feature keeps its initial true and therefore allows
                    // classification.
                    lstReturnResult.Add(bUserHasLicenseForClassification);
                           }


                    foreach (bool k in lstReturnResult)
                    {
                        if(k)
                    { 
                        bAllowed = true;
                        break;
                    }
                }
              


            

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; no step after bAllowed becomes true can throw,
                // so a failure always returns false.
                KHelper.fnCaptureExceptionToLogs("fnIsClassificationAllowedForThisCorporateAccount", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "CID:" + nUserID);
            }
            return bAllowed;
        }


        private static string fnGetNotInPlaceholders(List<string> lstCodes)
        {
            if (lstCodes == null || lstCodes.Count == 0)
            {
                return "@notallowedcode0";
            }

            List<string> lstPlaceholders = new List<string>();
            for (int k = 0; k < lstCodes.Count; k++)
            {
                lstPlaceholders.Add("@notallowedcode" + k);
            }
            return string.Join(",", lstPlaceholders);
        }


        /// <summary>
        /// Binds values to the names fnGetNotInPlaceholders generated; given the same list, names
        /// match one to one. For a null or empty list it binds an empty string to the single
        /// placeholder, so the clause excludes only features whose code is empty.
        /// </summary>
        private static void fnAddNotInParameters(MySqlCommand command, List<string> lstCodes)
        {
            if (lstCodes == null || lstCodes.Count == 0)
            {
                command.Parameters.AddWithValue("@notallowedcode0", "");
                return;
            }

            for (int k = 0; k < lstCodes.Count; k++)
            {
                // Each code is bound as a parameter value rather than placed in the SQL text,
                // keyed by its position in the list.
                command.Parameters.AddWithValue("@notallowedcode" + k, lstCodes[k]);
            }
        }


    }
}
