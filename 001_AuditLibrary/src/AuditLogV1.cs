/*
 * Holds one audit entry as eleven settable strings, the form in which entries are written to audit
 * stores and returned when rows are read back. The constructor takes every value in a fixed order
 * and replaces null with an empty string.
 */
using System;

namespace AuditLibrary
{
    /// <summary>
    /// The Serializable attribute lets formatters that require it serialize instances. The setters
    /// are public, so values assigned after construction skip the null handling below.
    /// </summary>
    [Serializable()]
    public class AuditLogV1
    {
        public string strLoggedInUser { get; set; }
        public string strOwnerIdentity { get; set; }
        public string strAction { get; set; }
        public string strAgent { get; set; }
        public string strRecipients { get; set; }
        public string strSecuredObject { get; set; }
        public string strDetails { get; set; }
        public string strOldValue { get; set; }
        public string strNewValue { get; set; }
        public string strAffectedIdentity { get; set; }
        public string strDateTime { get; set; }

        /// <summary>
        /// AuditLog passes all eleven values by position, so swapping two arguments in a call
        /// stores each value in the other's property without any error.
        /// </summary>
        public AuditLogV1(string _strLoggedInUser, string _strOwnerIdentity, string _strAction, string _strAgent, string _strRecipients, string _strSecuredObject, string _strDetails, string _strOldValue, string _strNewValue, string _strAffectedIdentity, string _strDateTime)
        {
            this.strLoggedInUser = _strLoggedInUser;
            this.strOwnerIdentity = _strOwnerIdentity;
            this.strAction = _strAction;
            this.strAgent = _strAgent;
            this.strRecipients = _strRecipients;
            this.strSecuredObject = _strSecuredObject;
            this.strDetails = _strDetails;
            this.strOldValue = _strOldValue;
            this.strNewValue = _strNewValue;
            this.strAffectedIdentity = _strAffectedIdentity;
            this.strDateTime = _strDateTime;

            // IsNullOrEmpty also matches an empty string, which is simply reassigned, so in effect
            // only null values change; strDateTime stays text and is never parsed here.
            if (string.IsNullOrEmpty(strLoggedInUser))
            {
                strLoggedInUser = "";
            }
            if (string.IsNullOrEmpty(strOwnerIdentity))
            {
                strOwnerIdentity = "";
            }
            if (string.IsNullOrEmpty(strAction))
            {
                strAction = "";
            }
            if (string.IsNullOrEmpty(strAgent))
            {
                strAgent = "";
            }
            if (string.IsNullOrEmpty(strRecipients))
            {
                strRecipients = "";
            }
            if (string.IsNullOrEmpty(strSecuredObject))
            {
                strSecuredObject = "";
            }
            if (string.IsNullOrEmpty(strDetails))
            {
                strDetails = "";
            }
            if (string.IsNullOrEmpty(strOldValue))
            {
                strOldValue = "";
            }
            if (string.IsNullOrEmpty(strNewValue))
            {
                strNewValue = "";
            }
            if (string.IsNullOrEmpty(strAffectedIdentity))
            {
                strAffectedIdentity = "";
            }
            if (string.IsNullOrEmpty(strDateTime))
            {
                strDateTime = "";
            }
        }
    }
}
