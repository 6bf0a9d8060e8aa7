/*
 * Holds the fixed values shared by the back-end libraries as public static strings, plus one enum:
 * keys passed to the ciphers, folder and file names, and XML element names. None of the fields is
 * readonly, so any code can reassign one for the whole process.
 */
namespace KSecure
{
    /// <summary>
    /// Fixed keys, file names and XML element names shared by the back-end libraries.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// These are the integer results of GXKFile's methods. 0 means success, and for the other
        /// codes GXKFile puts the text in its Error property.
        /// </summary>
        public enum IOSErrorCodeEnum
        {
            IOS_OK = 0,
            IOS_ERROR = 1,
            IOS_INVALID_USER = 2,
            IOS_INVALID_DATA = 3
        }

        /// <summary>
        /// KHelper.EncryptFileData and KHelper.Decrypt use this as the default SymmIOS key. Text
        /// encrypted under one value cannot be read back by those calls under another.
        /// </summary>
        public static string IOSEXCHANGE = "Quatefen-IOS-Exchange-2f8c41d7b3a95e60";
        public static string PMAPPLIANCEKEY = "Quatefen-PM-Appliance-7b1e93c4d05a2f68";
        public static string PMKEYKEY = "Quatefen-PM-Key-5d2a8e17c9b04f36";
        public static string ADPASSKEY = "Quatefen-AD-Pass-0c6f3b9a1e7d4258";
        public static string PASS = "Quatefen-Local-Store-9e4b2c7a6d1f0835";
        public static string SALT = "Quatefen-Salt-3a7c";
        public static string ALGO = "SHA1";
        public static string OTHER = "Qf7#kL2@pX9$mN4&";

        public static string WS_URL = "https://gwp.securemail.example/GWPService.asmx";

        public static string MY_KEYS_FOLDER = "MyKeys";
        public static string KEYS_FILE = "keys.gsk";
        public static string KEYS_FILE_SIGN = "QUATEFEN-KEYS-FILE-V1";
        /// <summary>
        /// This is the folder under the application base folder where Asymm keeps one .gpk key file
        /// per contact.
        /// </summary>
        public static string CONTACTS = "Contacts";

        public static string PRIVATEKEYSIGNATURE_START = "<RSAKeyValue>";

        public static string QUATEFEN_CONFIG = "quatefen_config";
        public static string SAVE_CREDENTIALS = "save_credentials";
        public static string SHOW_SECURE_DIALOG = "show_secure_dialog";
        public static string SEND_QUATEFEN_TEXT = "send_quatefen_text";
        public static string ENABLED = "enabled";
        public static string INVITE_CHECKED = "invite_checked";
    }
}
