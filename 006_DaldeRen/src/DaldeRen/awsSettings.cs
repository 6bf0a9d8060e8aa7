/*
 * Holds five independent string properties, bucket, awslid, awspassword, emailId and region, with
 * no logic.
 */
namespace DaldeRen
{
    public class awsSettings
    {
        public string bucket { get; set; }
        public string awslid { get; set; }
        public string awspassword { get; set; }
        public string emailId { get; set; }
        public string region { get; set; }

    }
}
