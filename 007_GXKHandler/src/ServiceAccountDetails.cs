/*
 * Holds one GXK identity: its email address, its public key, and whether it is an owner.
 */
namespace GXKHandler
{
    public class ServiceAccountDetails
    {
        public string strEmail
        {
            get;
            set;
        }
        public string strPublicKey
        {
            get;
            set;
        }
        public bool Owner
        {
            get;
            set;
        }
    }
}
