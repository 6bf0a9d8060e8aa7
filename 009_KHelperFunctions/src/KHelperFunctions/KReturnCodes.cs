/*
 * Holds return codes as public static fields. Some are XML fragments of the form
 * <return_code>n</return_code> for building string responses, and the rest are matching Int32
 * values for the connector codes. Nothing computes them: callers read the fields directly. The
 * fields are not readonly, so an assignment anywhere changes the value for the whole process.
 */
using System;

namespace KHelperFunctions
{
    public class KReturnCodes
    {
        public KReturnCodes()
        {
        }

        /// <summary>
        /// This is the same string as GWP_ERROR_EXCEPTION (-1), not GWP_ERROR_TOKEN_NOT_VALID (-2),
        /// so a string comparison cannot tell the two -1 codes apart.
        /// </summary>
        public static string ERROR_TOKEN_NOT_VALID = "<return_code>-1</return_code>";

        /// <summary>
        /// GWP_ERROR_MESSAGE and GWP_SUCCESS hold the same fragment, so a response compared against
        /// either one matches both.
        /// </summary>
        public static string GWP_ERROR_MESSAGE = "<return_code>0</return_code>";
        public static string GWP_SUCCESS = "<return_code>0</return_code>";
        public static string GWP_ERROR_EXCEPTION = "<return_code>-1</return_code>";
        public static string GWP_ERROR_TOKEN_NOT_VALID = "<return_code>-2</return_code>";
        public static string GWP_ERROR_DOMAIN_DOES_NOT_EXISTS_OR_INVALID = "<return_code>-3</return_code>";
        public static string GWP_ERROR_DOMAIN_ALREADY_EXISTS = "<return_code>-4</return_code>";
        public static string GWP_ERROR_NO_EMAIL_DATE_PAIRS_PASSED = "<return_code>-6</return_code>";
        public static string GWP_ERROR_COMPANY_NAME_ALREADY_EXISTS = "<return_code>-7</return_code>";
        public static string GWP_ERROR_LOGIN_ID_ALREADY_EXISTS = "<return_code>-8</return_code>";
        public static string GWP_ERROR_NO_EMAILS_PROVIDED = "<return_code>-9</return_code>";
        public static string GWP_ERROR_EMAIL_ALREADY_EXISTS = "<return_code>-10</return_code>";

        /// <summary>
        /// Each strGWP_CONNECTOR_ fragment carries the same number as the Int32 field of the same
        /// name below, running from 0 down to -12. A change to one side needs the matching change
        /// on the other to keep the pairs equal.
        /// </summary>
        public static string strGWP_CONNECTOR_SUCCESS = "<return_code>0</return_code>";
        public static string strGWP_CONNECTOR_GENERAL_ERROR = "<return_code>-1</return_code>";
        public static string strGWP_CONNECTOR_EMAIL_STATUS_NOT_READY = "<return_code>-2</return_code>";
        public static string strGWP_CONNECTOR_NO_VALID_LICENSE_AVAILABLE = "<return_code>-3</return_code>";
        public static string strGWP_CONNECTOR_DOMAIN_NOT_REGISTERED = "<return_code>-4</return_code>";
        public static string strGWP_CONNECTOR_EMAIL_ADDRESS_NOT_VALID = "<return_code>-5</return_code>";
        public static string strGWP_CONNECTOR_UNABLE_TO_ADD_EMAIL_ACCOUNT_TO_DOMAIN = "<return_code>-6</return_code>";
        public static string strGWP_CONNECTOR_AUTHENTICATION_FAILURE = "<return_code>-7</return_code>";
        public static string strGWP_CONNECTOR_USER_NEEDS_ADMINISTRATOR_RIGHTS = "<return_code>-8</return_code>";
        public static string strGWP_CONNECTOR_INVALID_ACTION = "<return_code>-9</return_code>";
        public static string strGWP_CONNECTOR_NO_EMAILS_CONFIGURED_FOR_THIS_ACCOUNT = "<return_code>-10</return_code>";
        public static string strGWP_CONNECTOR_ADMIN_NEEDS_TO_CANCEL_INVITE_FROM_PORTAL = "<return_code>-11</return_code>";
        public static string strGWP_CONNECTOR_EMAIL_ADDRESS_NOT_PRESENT = "<return_code>-12</return_code>";

        /// <summary>
        /// These are the integer forms of the connector codes. 0 is success and every other code is
        /// negative, so a caller can test for failure with a value below zero.
        /// </summary>
        public static Int32 GWP_CONNECTOR_SUCCESS = 0;
        public static Int32 GWP_CONNECTOR_GENERAL_ERROR = -1;
        public static Int32 GWP_CONNECTOR_EMAIL_STATUS_NOT_READY = -2;
        public static Int32 GWP_CONNECTOR_NO_VALID_LICENSE_AVAILABLE = -3;
        public static Int32 GWP_CONNECTOR_DOMAIN_NOT_REGISTERED = -4;
        public static Int32 GWP_CONNECTOR_EMAIL_ADDRESS_NOT_VALID = -5;
        public static Int32 GWP_CONNECTOR_UNABLE_TO_ADD_EMAIL_ACCOUNT_TO_DOMAIN = -6;
        public static Int32 GWP_CONNECTOR_AUTHENTICATION_FAILURE = -7;
        public static Int32 GWP_CONNECTOR_USER_NEEDS_ADMINISTRATOR_RIGHTS = -8;
        public static Int32 GWP_CONNECTOR_INVALID_ACTION = -9;
        public static Int32 GWP_CONNECTOR_NO_EMAILS_CONFIGURED_FOR_THIS_ACCOUNT = -10;
        public static Int32 GWP_CONNECTOR_ADMIN_NEEDS_TO_CANCEL_INVITE_FROM_PORTAL = -11;
        public static Int32 GWP_CONNECTOR_EMAIL_ADDRESS_NOT_PRESENT = -12;        
    }
}
