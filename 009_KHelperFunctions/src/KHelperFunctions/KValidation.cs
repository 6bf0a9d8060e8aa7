/*
 * Checks an e-mail address's format against one regular expression; null counts as invalid.
 */
using System.Text.RegularExpressions;

namespace KHelperFunctions
{
    public static class KValidation
    {
        /// <summary>
        /// The local part uses letters, digits and '._- characters. After the @ come one or more
        /// labels, each ending in a dot, then a final part of 2 to 10 characters.
        /// </summary>
        public const string EmailStandard =  @"^['a-zA-Z0-9._-]+@([a-zA-Z0-9.-]+\.)+[a-zA-Z0-9.-]{2,10}$";

        public static bool ValidateEmail(string strEmail)
        {
            bool bMatch = true;

            if (strEmail != null)
            {
                bMatch = Regex.IsMatch(strEmail, EmailStandard);
            }
            else
            {
                bMatch = false;
            }

            return bMatch;
        }

    }
}
