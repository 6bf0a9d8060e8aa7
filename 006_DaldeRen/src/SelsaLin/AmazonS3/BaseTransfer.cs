/*
 * Defines event argument types for a finished transfer and for transfer progress, and SharedInfo,
 * a record about a shared file that converts to and from CRLF-separated text. getString writes ten
 * fields in a fixed order and setString reads them back by position, so the two must stay in step
 * when fields are added or moved. setString also accepts texts of seven to nine fields, leaving
 * the later fields unchanged or false.
 */
using System;




using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;


namespace SelsaLin.AmazonS3
{
	public class transferComplete : EventArgs
	{
		public string strKey;
	}

    public class transferProgress : EventArgs
    {
      public string strFilename;
      public string strKey;
      /// <summary>
      /// Each new progress object starts with nProgress 0 and bAbort false.
      /// </summary>
      public int    nProgress = 0;
      public bool   bAbort = false;

      public IAsyncResult asyncResult;
    }


    public class SharedInfo
    {
        private string filePathOnServer;
        private string lastModified;
        private string owner;
        private string sharedFor;
        private string fileName;
        private bool isStoredSecured;
        private string originalFileName;
        private long lSize;
        private string downloadStatus;
        private string keyPath;
        private bool isSharedGroupKey;

        public string FilePathOnServer
        {
            get { return filePathOnServer; }
            set { filePathOnServer = value; }
        }

        public string LastModified
        {
            get { return lastModified; }
            set { lastModified = value; }
        }

        public string Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public string SharedFor
        {
            get { return sharedFor; }
            set { sharedFor = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public bool IsStoredSecured
        {
            get { return isStoredSecured; }
            set { isStoredSecured = value; }
        }

        public string OriginalFileName
        {
            get { return originalFileName; }
            set { originalFileName = value; }
        }

        public long Size
        {
            get { return lSize; }
            set { lSize = value; }
        }

        public string DownloadStatus
        {
            get { return downloadStatus; }
            set { downloadStatus = value; }
        }

        public string KeyPath
        {
            get { return keyPath; }
            set { keyPath = value; }
        }

        public bool IsSharedGroupKey
        {
            get { return isSharedGroupKey; }
            set { isSharedGroupKey = value; }
        }

        /// <summary>
        /// Field order: owner, server path, last modified, shared-for, file name, secured flag,
        /// original name, size, download status, group-key flag. KeyPath is not part of the text.
        /// Null strings become empty fields; a default object with owner a gives a, four empty
        /// fields, False, an empty field, 0, an empty field and False.
        /// </summary>
        public String getString()
        {
            string objectDetails = "";

            objectDetails = objectDetails + this.owner + "\r\n";
            objectDetails = objectDetails + this.filePathOnServer + "\r\n";
            objectDetails = objectDetails + this.lastModified + "\r\n";
            objectDetails = objectDetails + this.sharedFor + "\r\n";
            objectDetails = objectDetails + this.fileName + "\r\n";
            objectDetails = objectDetails + this.isStoredSecured.ToString() + "\r\n";
            objectDetails = objectDetails + this.originalFileName + "\r\n";
            objectDetails = objectDetails + this.lSize.ToString() + "\r\n";
            objectDetails = objectDetails + this.downloadStatus + "\r\n";
            // No trailing CRLF after the last field; setString keeps empty fields in place.
            objectDetails = objectDetails + this.isSharedGroupKey.ToString();

            return objectDetails;
        }

        /// <summary>
        /// Returns false only when an exception occurs, such as on null input or a non-numeric
        /// size; fields assigned before the failure keep their new values.
        /// </summary>
        public bool setString(string strSharedInfo)
        {
            bool bRet = true;

            try
            {
                string[] saData = { "\r\n" };
                // Empty fields are kept, so a blank field in the middle keeps every later value
                // in its place.
                string[] listSharedInfo = strSharedInfo.Split(saData, StringSplitOptions.None);

                // Fewer than seven fields changes nothing and still returns true.
                if (listSharedInfo.Length >= 7)
                {
                    this.owner = listSharedInfo[0];
                    this.filePathOnServer = listSharedInfo[1];
                    this.lastModified = listSharedInfo[2];
                    this.sharedFor = listSharedInfo[3];
                    this.fileName = listSharedInfo[4];

                    string strIsSecured = listSharedInfo[5];
                    this.isStoredSecured = false;
                    // Only True, in any case, sets the flag; any other text, including empty,
                    // leaves it false.
                    if (Boolean.TrueString.Equals(strIsSecured, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.isStoredSecured = true;
                    }

                    this.originalFileName = listSharedInfo[6];

                    if (listSharedInfo.Length >= 8)
                    {
                        // Convert.ToInt64 throws on empty or non-numeric text, which makes the
                        // method return false after the first seven fields were already
                        // overwritten.
                        this.lSize = Convert.ToInt64(listSharedInfo[7]);
                    }

                    if (listSharedInfo.Length >= 9)
                    {
                        this.downloadStatus = listSharedInfo[8];
                    }

                    // Reset before the optional tenth field, so a text of seven to nine fields
                    // clears the group-key flag, while size and download status keep their
                    // previous values when absent.
                    this.isSharedGroupKey = false;
                    if (listSharedInfo.Length >= 10)
                    {
                        string sharedGroupKey = listSharedInfo[9];
                        if (Boolean.TrueString.Equals(sharedGroupKey, StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.isSharedGroupKey = true;
                        }
                    }
                }

                saData = null;
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }
    }

}
