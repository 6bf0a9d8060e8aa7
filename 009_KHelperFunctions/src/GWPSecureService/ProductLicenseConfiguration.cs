/*
 * Holds a product licensing configuration as plain objects: a list of products, each with its
 * feature flags, plus a Base64 blob of extended configuration data. fnGetJSON writes the whole
 * tree out as JSON text by hand. fnMerge folds a group configuration's extended data into this
 * one's, so merge first if the group values should show up in that output.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using KHelperFunctions;

namespace GWPSecureService
{
    public class Features
    {
        public long feature_id { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string category { get; set; }
        public bool default_enabled_value { get; set; }
        public bool bEnabledForTheGroup { get; set; }
        public bool bEnabledForCorporate { get; set; }

        /// <summary>
        /// feature_id starts at -1 rather than 0, and all three flags start true, so a feature
        /// built without explicit values reads as enabled at every level.
        /// </summary>
        public Features()
        {
            this.feature_id = -1;
            this.name = "";
            this.code = "";
            this.category = "";
            this.default_enabled_value = true;
            this.bEnabledForTheGroup = true;
            this.bEnabledForCorporate = true;
        }
    }

    public class ProductAndFeatureDetails
    {
        public long product_id { get; set; }
        public string description { get; set; }
        public bool active { get; set; }
        public List<Features> lstFeatures { get; set; }

        public ProductAndFeatureDetails()
        {
            this.product_id = -1;
            this.description = "";
            this.active = true;
            this.lstFeatures = new List<Features>();
        }
    }

    public class ProductLicensingConfiguration
    {
        public string feature_extended_conf_data {get;set;}
        public List<ProductAndFeatureDetails> lstProductDetails { get; set; }

        /// <summary>
        /// Both members start non-null, so fnGetJSON works on a fresh instance and gives
        /// {"feature_extended_conf_data":"","products":[]}.
        /// </summary>
        public ProductLicensingConfiguration()
        {
            this.feature_extended_conf_data = "";
            this.lstProductDetails = new List<ProductAndFeatureDetails>();
        }


        /// <summary>
        ///  This function gets the result in a JSON string format.
        ///  This is mainly used to send the flags in JSON format 
        ///  to the calling function
        /// </summary>
        public string fnGetJSON()
        {
            // product_id and feature_id are not written. Booleans come out as the quoted strings
            // True or False from bool.ToString().
            string strReturn = "{";
            strReturn += "\"feature_extended_conf_data\":\"" + this.feature_extended_conf_data + "\",";

            strReturn += "\"products\":[";
            foreach (ProductAndFeatureDetails objProductDetails in this.lstProductDetails)
            {
                strReturn += "{";
                strReturn += "\"description\":\"" + objProductDetails.description + "\",";
                strReturn += "\"active\":\"" + objProductDetails.active + "\",";

                strReturn += "\"features\":[";
                foreach (Features objFeature in objProductDetails.lstFeatures)
                {
                    strReturn += "{";
                    strReturn += "\"name\":\"" + objFeature.name + "\",";
                    strReturn += "\"code\":\"" + objFeature.code + "\",";
                    strReturn += "\"category\":\"" + objFeature.category + "\",";
                    strReturn += "\"default_enabled_value\":\"" + objFeature.default_enabled_value + "\",";
                    strReturn += "\"bEnabledForTheGroup\":\"" + objFeature.bEnabledForTheGroup + "\",";
                    strReturn += "\"bEnabledForCorporate\":\"" + objFeature.bEnabledForCorporate + "\"";

                    // Every object is written with a trailing comma, and the TrimEnd calls strip
                    // the last one before each closing bracket. An empty list leaves the text
                    // ending in '[', so nothing is trimmed and it gives [].
                    strReturn += "},";
                }
                strReturn = strReturn.TrimEnd(new char[] { ',' });

                strReturn += "]";

                strReturn += "},";
            }
            strReturn = strReturn.TrimEnd(new char[] { ',' });
            strReturn += "]}";
            return strReturn;
        }

        internal void fnMerge(ProductLicensingConfiguration groupConfiguration)
        {
            try
            {
                // Both blobs are decoded from Base64 to JSON text first. An empty decoded string
                // leaves the matching object as an empty JObject.
                string pMain = KHelper.fnConvertFromBase64(this.feature_extended_conf_data);
                string pParent = KHelper.fnConvertFromBase64(groupConfiguration.feature_extended_conf_data);
                JObject json1 = new JObject();
                JObject json2 = new JObject();
                if (!string.IsNullOrEmpty(pParent))
                {
                    json1 = JObject.Parse(pParent);
                }
                if (!string.IsNullOrEmpty(pMain))
                {
                    json2 = JObject.Parse(pMain);
                }

                if (json1 != null)
                {
                    // Json.NET's Merge copies the group's content into this object. Keys only the
                    // group has are added, a scalar both have takes the group's value, and arrays
                    // are concatenated by default. Example: {"a":1,"b":2} merged with group
                    // {"b":5,"c":3} gives {"a":1,"b":5,"c":3}.
                    json2.Merge(json1);
                }
                
                // The result is written as indented JSON, the JObject.ToString default, and
                // re-encoded so the field stays Base64. If decoding or parsing throws, the catch
                // keeps the old value and the caller gets no signal.
                this.feature_extended_conf_data = json2.ToString();
                this.feature_extended_conf_data = KHelper.fnConvertToBase64(this.feature_extended_conf_data);
            }
            catch (Exception objExcep)
            {

            }
        }

        
    }
    
}
