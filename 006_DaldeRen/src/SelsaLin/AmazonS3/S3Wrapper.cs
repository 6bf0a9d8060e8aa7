/*
 * Wraps Amazon S3 calls for a sync client that keeps each identity's files under keys such as
 * identity/MyFolder/..., share records under identity/~GShare/, and uploaded mail files under
 * identity/Emails/. Instance methods use the credentials, region and bucket held by the object,
 * and all except the two async ones build a fresh client on every call. Static methods take
 * credentials on every call instead. Uploads turn local paths into keys by cutting off a base
 * folder and turning backslashes into slashes. They store the local write time as gmodified_on
 * metadata in UTC file-time ticks, which getEntries, getObject and checkKey read back. Most
 * methods catch their own exceptions, log them and return false, null, an empty string or a
 * negative code instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using CommunicationLayer_GWPAuth;
using SelsaLin;
using DaldeRen;
using DaldeRen.AmazonS3;
using System.Net;

namespace SelsaLin.AmazonS3
{
    /// <summary>
    /// Between calls, an instance keeps only its settings, the cached s3Client, bOffline and the
    /// event handlers.
    /// </summary>
    public class S3Wrapper
    {
        /// <summary>
        /// Only the constructor sets the credentials; createS3Object builds a client from them and
        /// regEndPoint each time an instance method needs one.
        /// </summary>
        string awsAccessKey = null;
        string awsSecretKey = null;
        /// <summary>
        /// No constructor argument sets the bucket, so BucketName must be assigned before any
        /// instance call; every instance request reads it at call time.
        /// </summary>
        string bucketName;
        public string BucketName
        {
            get { return bucketName; }
            set { bucketName = value; }
        }

        /// <summary>
        /// getEntries uses this both as the listing prefix and as the starting marker; S3 returns
        /// only keys after the marker, so an object whose key equals baseKey itself is left out.
        /// </summary>
        string baseKey = "";
        /// <summary>
        /// getEntries builds its exclusions (identity/~lm and identity/Emails/...) and its size
        /// total (identity/MyFolder/...) from this value.
        /// </summary>
        string strIdentityEmail = "";
        public string BaseKey
        {
            get { return baseKey; }
            set { baseKey = value; }
        }
        public string IdentityEmail
        {
            get { return strIdentityEmail; }
            set { strIdentityEmail = value; }
        }
        /// <summary>
        /// Only getObjectAsync and addEntryAsync use this client. It is created on first use and
        /// then kept for later async calls, while the synchronous methods build their own.
        /// </summary>
        IAmazonS3 s3Client = null;
        /// <summary>
        /// This stays null when the constructor's region string matches neither "EUWest1" nor any
        /// endpoint display name, and createS3Object then passes that null on.
        /// </summary>
        Amazon.RegionEndpoint regEndPoint;
        string basePath = null;
        /// <summary>
        /// getObjectAsString sets this to false after a successful read and to true after a service
        /// error other than a missing key. Other outcomes leave it as it was, so callers read it
        /// right after that call.
        /// </summary>
        public bool bOffline = false;

        public string BasePath
        {
            get { return basePath; }
            set { basePath = value; }
        }
        /// <summary>
        /// downloadCompletion raises this when a getObjectAsync download succeeds, passing a
        /// transferComplete that carries the key. It is invoked without a null check, so it must be
        /// assigned before a download starts, or completion goes unseen.
        /// </summary>
        EventHandler downloadComplete = null;
        public EventHandler DownloadComplete
        {
            get { return downloadComplete; }
            set { downloadComplete = value; }
        }
        /// <summary>
        /// During getObjectAsync downloads this receives transferProgress values with the percent
        /// done, local path and key; nothing is raised while it is null.
        /// </summary>
        EventHandler downloadProgress = null;
        public EventHandler DownloadProgress
        {
            get { return downloadProgress; }
            set { downloadProgress = value; }
        }
        /// <summary>
        /// uploadCompletion raises this with a transferComplete whose key comes from the
        /// IAsyncResult's AsyncState.
        /// </summary>
        EventHandler uploadComplete = null;
        public EventHandler UploadComplete
        {
            get { return uploadComplete; }
            set { uploadComplete = value; }
        }
        /// <summary>
        /// During addEntryAsync uploads this receives transferProgress values with the percent done
        /// and local path, but no key.
        /// </summary>
        EventHandler uploadProgress = null;
        public EventHandler UploadProgress
        {
            get { return uploadProgress; }
            set { uploadProgress = value; }
        }
        /// <summary>
        /// This field is shared by all instances and threads. Several static helpers overwrite it
        /// with the last failure's message and never clear it on success, so a value found here may
        /// come from an earlier call.
        /// </summary>
        public static string Error = "";

        /// <summary>
        /// The constructor only stores the credentials and resolves the region, with no request
        /// made, so bad credentials first show up on the first call or through fnCheckIfAWSIsValid.
        /// </summary>
        public S3Wrapper(string accessKey, string secretKey, string region)
        {
            try
            {
                awsAccessKey = accessKey;
                awsSecretKey = secretKey;
                // "EUWest1" is accepted by its field name; any other value must equal an
                // endpoint's DisplayName, ignoring case.
                if(region.Equals("EUWest1", StringComparison.CurrentCultureIgnoreCase))
                {
                    regEndPoint = Amazon.RegionEndpoint.EUWest1;
                }
                else
                {
                    foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        string strEnumName = r.DisplayName;
                        if (region.Equals(strEnumName, StringComparison.OrdinalIgnoreCase))
                        {
                            regEndPoint = r;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // A failure here, such as a null region, is only logged, and the object keeps its
                // credentials but no endpoint.
                CodeBehind.fnLogToFile("Exception in S3Wrapper, exception = " + ex.Message, CodeBehind.ERROR);
            }
        }
        /// <summary>
        /// Every call makes a new client from the stored credentials and region, so changing them
        /// between calls needs no reset.
        /// </summary>
        IAmazonS3 createS3Object()
        {
            IAmazonS3 client = null;
            try
            {

                // If construction throws, the error is logged and null is returned; instance
                // methods that call this inside their try block then fail there and report failure
                // in their usual way.
                client = new AmazonS3Client(awsAccessKey, awsSecretKey, regEndPoint);


            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in createS3Object, exception = " + ex.Message, CodeBehind.ERROR);

            }
            return client;
        }

        /// <summary>
        /// Builds a case-insensitive map of every object under baseKey, leaving out identity/~lm
        /// and anything under identity/Emails/, and compares each key with lastList by ETag to mark
        /// what changed. The size of each identity/MyFolder/ key is added to lSizeConsumed without
        /// resetting it, so pass 0 for a fresh total. Any failure returns null, though
        /// lSizeConsumed may already hold part of the sum.
        /// </summary>
        public Dictionary<string, QuatefenEntry> getEntries(Dictionary<string, QuatefenEntry> lastList, ref long lSizeConsumed)
        {
            Dictionary<string, QuatefenEntry> entries = null;
            ListObjectsRequest request = null;
            IAmazonS3 client = null;
            try
            {
                // Because of OrdinalIgnoreCase, two keys that differ only by case map to one
                // entry, and the first one listed is kept.
                entries = new Dictionary<string, QuatefenEntry>(StringComparer.OrdinalIgnoreCase);
                request = new ListObjectsRequest();
                request.BucketName = bucketName;
                request.Marker = baseKey;
                request.Prefix = baseKey;
                ListObjectsResponse listResponse;
                // One metadata request object is reused for every key that needs it; only
                // BucketName and Key are set before each call.
                Amazon.S3.Model.GetObjectMetadataRequest metarequest = new GetObjectMetadataRequest();
                client = createS3Object();
                do
                {
                    // Each response holds one page of keys; the marker moves on to NextMarker for
                    // as long as the response says IsTruncated.
                    listResponse = client.ListObjects(request);
                    foreach (S3Object obj in listResponse.S3Objects)
                    {

                        string IdentityLM = strIdentityEmail + "/~lm";
                        string IdentityEmailsPath = strIdentityEmail + "/Emails/";
                        if ((!obj.Key.Equals(IdentityLM, StringComparison.OrdinalIgnoreCase))
                            && (!obj.Key.StartsWith(IdentityEmailsPath, StringComparison.OrdinalIgnoreCase)))
                        {
                            bool bSetData = true;
                            QuatefenEntry data = new QuatefenEntry();
                            string strKey = obj.Key;
                            data.EntryKey = strKey;

                            data.Size = obj.Size;
                            data.LastModified = obj.LastModified;
                            data.LastModified = data.LastModified.ToUniversalTime();
                            // ServerTimeStamp keeps the listing time as returned, without the UTC
                            // conversion applied to LastModified.
                            data.ServerTimeStamp = obj.LastModified;
                            data.MD5 = obj.ETag;

                            data.Updated = false;
                            // The size total covers every listed key under identity/MyFolder/,
                            // changed or not, compared with current-culture case rules, and is
                            // summed across all pages.
                            if (strKey.StartsWith(strIdentityEmail + "/MyFolder/", StringComparison.CurrentCultureIgnoreCase))
                            {
                                lSizeConsumed += obj.Size;
                            }

                            if (lastList != null)
                            {
                                // A key already in lastList with a different ETag is marked
                                // Updated and gets fresh metadata. One with the same ETag reuses
                                // the previous entry with Updated cleared, so its stored time
                                // carries over with no extra request. A key not in lastList, or
                                // any key when lastList is null, also gets the metadata request
                                // but stays Updated false.
                                if (lastList.ContainsKey(data.EntryKey))
                                {
                                    QuatefenEntry EntryLastTime = lastList[data.EntryKey];
                                    if (EntryLastTime.MD5 != data.MD5)
                                    {
                                        bSetData = true;
                                        data.Updated = true;
                                    }
                                    else
                                    {
                                        //Same MD5
                                        bSetData = false;
                                        data = EntryLastTime;
                                        data.Updated = false;
                                    }
                                }
                            }
                            // Every new or changed key costs one GetObjectMetadata round trip, so
                            // a first listing with a null lastList makes one extra request per
                            // object.
                            if (bSetData)
                            {
                                metarequest.BucketName = bucketName;
                                metarequest.Key = obj.Key;
                                var gover = client.GetObjectMetadata(metarequest);
                                data.LastModified = gover.LastModified;
                                data.LastModified = data.LastModified.ToUniversalTime();
                                // gmodified_on holds the local write time as UTC file-time ticks,
                                // as written by addEntry and the other uploads. When present it
                                // replaces the server time through FromFileTimeUtc. A value that
                                // is not a number makes Convert.ToInt64 throw, and the whole
                                // listing then returns null.
                                string strModifiedTimeInFileTime = gover.Metadata["x-amz-meta-gmodified_on"];
                                if (strModifiedTimeInFileTime != null)
                                {
                                    long lTicks = Convert.ToInt64(strModifiedTimeInFileTime);
                                    data.LastModified = DateTime.FromFileTimeUtc(lTicks);
                                }
                            }
                            if (!entries.ContainsKey(data.EntryKey))
                            {
                                entries.Add(data.EntryKey, data);
                            }
                        }
                    }
                    request.Marker = listResponse.NextMarker;
                }
                while (listResponse.IsTruncated);
            }
            catch (Exception ex)
            {
                // Any failure drops the entries gathered so far, so callers get null rather than a
                // partial map.
                entries = null;
                CodeBehind.fnLogToFile("Exception in getEntries, exception = " + ex.Message, CodeBehind.ERROR);
            }
            finally
            {
                client = null;
                request = null;
            }
            return entries;
        }
        /// <summary>
        /// Returns an empty string when the keys can list buckets, the bucket is among them by an
        /// exact, case-sensitive name match, and one object can be listed from it. Otherwise it
        /// returns a message meant for display. Only AmazonS3Exception is caught, so exceptions of
        /// other types, such as from a null region, reach the caller.
        /// </summary>
        public static string fnCheckIfAWSIsValid(string aws_key, string aws_secret_key, string aws_bucket, string aws_region)
        {
            string strResult = "";
            IAmazonS3 client = null;
            Amazon.RegionEndpoint endPoint = null;
            try
            {
                // When the region string matches no display name, the EUWest1 default stays,
                // whereas the constructor leaves its endpoint null in that case.
                endPoint = Amazon.RegionEndpoint.EUWest1;
                if (aws_region.Equals("EUWest1", StringComparison.CurrentCultureIgnoreCase))
                {
                    endPoint = Amazon.RegionEndpoint.EUWest1;
                }
                else
                {
                    foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        string strEnumName = r.DisplayName;
                        if (aws_region.Equals(strEnumName, StringComparison.OrdinalIgnoreCase))
                        {
                            endPoint = r;
                            break;
                        }
                    }
                }
                client = new AmazonS3Client(aws_key, aws_secret_key, endPoint);
                {
                    if (client != null)
                    {
                        // ListBuckets returns the buckets owned by the account behind these keys,
                        // so only such buckets pass the name check.
                        var response = client.ListBuckets();
                        bool bBucketFound = false;
                        foreach (S3Bucket b in response.Buckets)
                        {
                            if (b.BucketName == aws_bucket)
                            {
                                bBucketFound = true;
                                break;
                            }
                        }
                        //Bucket not found
                        if (!bBucketFound)
                        {
                            strResult = "Invalid bucket or bucket not present";
                        }
                        else
                        {
                            try
                            {
                                ListObjectsRequest request = new ListObjectsRequest();

                                request.BucketName = aws_bucket;
                                request.Marker = "";
                                request.Prefix = "";
                                // Listing a single key is enough to test the region: for a bucket
                                // in another region S3 answers PermanentRedirect, which is turned
                                // into the region message below.
                                request.MaxKeys = 1;
                                ListObjectsResponse entries = client.ListObjects(request);

                            }
                            catch (AmazonS3Exception listEx)
                            {
                                //test for redirect error in the case of connecting with the wrong region app user
                                CodeBehind.fnLogToFile("Exception in fnCheckIfAWSIsValid, exception = " + listEx.Message, CodeBehind.ERROR);
                                if (listEx.ErrorCode.Equals("PermanentRedirect"))
                                {
                                    strResult = "Provided amazon region is not valid";
                                }
                                else
                                {
                                    strResult = "An Error, number " + listEx.ErrorCode + ", occurred when checking region with the message: " + listEx.Message + "\n\n";
                                }
                            }
                        }

                    }
                    else
                    {
                        strResult = "Provided amazon keys/region are not valid";
                    }
                }
            }
            catch (AmazonS3Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in fnCheckIfAWSIsValid, exception = " + ex.Message, CodeBehind.ERROR);
                // InvalidAccessKeyId and InvalidSecurity from ListBuckets are reported as a
                // credentials problem; any other code gives a generic message with the code and
                // text.
                if (ex.ErrorCode != null)
                {

                    if (ex.ErrorCode.Equals("InvalidAccessKeyId") || ex.ErrorCode.Equals("InvalidSecurity"))
                    {
                        strResult = "Please check the provided AWS Credentials.\n";
                    }
                    else
                    {
                        strResult = "An Error, number " + ex.ErrorCode + ", occurred when listing buckets with the message: " + ex.Message + "\n\n";
                    }
                }
                else
                {
                    strResult = "An Error, number " + ex.ErrorCode + ", occurred when listing buckets with the message: " + ex.Message + "\n\n";
                }
            }

            return strResult;

        }
        /// <summary>
        /// Deletes one key from the bucket. Keys with fewer than two slashes, such as "id/file" or
        /// "id/", are never sent and the call still returns true, while "id/MyFolder/a.txt" has two
        /// and is deleted. False comes back only when creating the request or the DeleteObject call
        /// throws.
        /// </summary>
        public bool deleteEntry(string entryKey, bool bSharedEntry = false)
        {
            bool bSuccess = true;
            IAmazonS3 client = null;
            DeleteObjectRequest request = null;
            try
            {
                request = new DeleteObjectRequest();
                request.BucketName = bucketName;
                client = createS3Object();
                request.Key = entryKey;
                int nCount = entryKey.Where(x => x == '/').Count();
                if (nCount >= 2)

                    client.DeleteObject(request);
            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in deleteEntry, exception = " + ex.Message, CodeBehind.ERROR);

                bSuccess = false;
            }
            finally
            {
                request = null;
                client = null;
            }
            return bSuccess;
        }
        /// <summary>
        /// Deletes many keys through multi-object requests. With bIsPath set, each entry is a local
        /// path turned into a key by dropping basePath and the separator after it: "C:\Sync" with
        /// "C:\Sync\id\MyFolder\a.txt" gives "id/MyFolder/a.txt". Keys with fewer than two slashes
        /// are skipped without notice, as in deleteEntry. A failure in any batch stops the run,
        /// leaving earlier batches deleted, and returns false.
        /// </summary>
        public bool deleteEntries(List<string> keyEntries, string basePath, bool bIsPath)
        {
            bool bSuccess = true;
            DeleteObjectsRequest request = null;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();
                request = new DeleteObjectsRequest();
                request.BucketName = bucketName;
                for (int i = 0; i < keyEntries.Count; i++)
                {
                    string k = keyEntries[i];
                    if (bIsPath)
                    {
                        // A path shorter than basePath plus one character throws here and ends the
                        // whole call.
                        k = keyEntries[i].Substring(basePath.Length + 1);
                        k = k.Replace("\\", "/");
                    }
                    int nCount = k.Where(x => x == '/').Count();
                    if (nCount >= 2)
                    {
                        // The service accepts at most 1000 keys per multi-object delete, so a
                        // full batch is sent before the next key starts a new one.
                        if (request.Objects.Count == 1000)
                        {
                            client.DeleteObjects(request);
                            request = new DeleteObjectsRequest();
                            request.BucketName = bucketName;
                        }
                        request.AddKey(k);
                    }
                }

                // The last batch goes in one request. An empty key list is rejected, so that case
                // ends in the catch and returns false.
                client.DeleteObjects(request);
            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in deleteEntries, exception = " + ex.Message, CodeBehind.ERROR);

                bSuccess = false;
            }
            finally
            {
                request = null;
                client = null;
            }
            return bSuccess;
        }
        /// <summary>
        /// Uploads one file, or with isFolder creates an empty marker object, under the key made
        /// from the path relative to baseFolder. When key is given, both the key name and the write
        /// time come from that path, while the bytes still come from filePath. A file that does not
        /// exist is not uploaded and the call still returns true; only a thrown exception gives
        /// false.
        /// </summary>
        public bool addEntry(string filePath, string baseFolder, bool isFolder = false, string key = "")
        {
            bool bSuccess = true;

            PutObjectRequest request = null;
            FileStream fileStream = null;
            bool wasUploaded = true;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();

                request = new PutObjectRequest();
                if (isFolder)
                {
                    // Marker objects have an empty body. getObject, checkKey and the listing
                    // helpers treat keys ending in "/" as folders.
                    request.ContentBody = string.Empty;
                }
                if (bSuccess)
                {
                    if (wasUploaded)
                    {
                        request.BucketName = bucketName;
                        DateTime dtModified = DateTime.UtcNow;
                        if (!string.IsNullOrEmpty(key))
                        {
                            // File.GetLastWriteTime returns local time and ToFileTimeUtc converts
                            // it, so the stored ticks are UTC whatever the machine's time zone.
                            dtModified = File.GetLastWriteTime(key);
                        }
                        else
                        {
                            dtModified = File.GetLastWriteTime(filePath);
                        }
                        string strKeyname = "";
                        if (!string.IsNullOrEmpty(key))
                        {
                            // The key keeps everything after baseFolder and one separator.
                            // "C:\Sync" with "C:\Sync\id\MyFolder\a.txt" gives
                            // "id\MyFolder\a.txt", which becomes "id/MyFolder/a.txt" below.
                            strKeyname = key.Substring(baseFolder.Length + 1);
                        }
                        else
                        {
                            strKeyname = filePath.Substring(baseFolder.Length + 1);
                        }
                        if (!isFolder)
                        {
                            if (File.Exists(filePath))
                            {
                                // TransferUtility chooses between a single and a multipart upload
                                // by file size and blocks until done. Its metadata is sent as
                                // x-amz-meta-gmodified_on, the header that getEntries and
                                // getObject read back.
                                TransferUtility transferRequest = new TransferUtility(client);
                                Amazon.S3.Transfer.TransferUtilityUploadRequest tRequest = new Amazon.S3.Transfer.TransferUtilityUploadRequest();
                                tRequest.BucketName = bucketName;
                                tRequest.FilePath = filePath;
                                tRequest.Key = strKeyname.Replace("\\", "/");
                                tRequest.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                                transferRequest.Upload(tRequest);
                            }
                        }
                        else
                        {
                            request.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                            request.Key = strKeyname.Replace("\\", "/");
                            client.PutObject(request);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                CodeBehind.fnLogToFile("Exception in addEntry, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                request = null;
                client = null;
            }
            return bSuccess;
        }
        /// <summary>
        /// Uploads a local file into the sharer's area under a key of sharedBy in lower case, then
        /// /MyFolder/, then the path relative to baseFolder. sharedBy "Owner1" with baseFolder
        /// "C:\Shared" and "C:\Shared\Team\a.txt" gives "owner1/MyFolder/Team/a.txt". A file that
        /// does not exist is skipped and true is returned. A file that cannot be opened returns
        /// false without a log entry.
        /// </summary>
        public bool updateSharedEntry(string filePath, string baseFolder, string sharedBy)
        {
            bool bSuccess = true;

            PutObjectRequest request = null;
            FileStream fileStream = null;
            bool wasUploaded = true;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();
                request = new PutObjectRequest();

                if (File.Exists(filePath))
                {
                    try
                    {
                        // FileShare.ReadWrite lets the file be read while another process still
                        // has it open for writing. The stream stays open until the finally block,
                        // after PutObject has read it.
                        fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        request.InputStream = fileStream;
                    }
                    catch (Exception)
                    {
                        bSuccess = false;

                    }
                }
                else
                {
                    wasUploaded = false;
                }
                if (bSuccess)
                {
                    if (wasUploaded)
                    {
                        request.BucketName = bucketName;
                        DateTime dtModified = DateTime.UtcNow;
                        dtModified = File.GetLastWriteTime(filePath);
                        string strSharedFileKeyName = filePath.Substring(baseFolder.Length + 1);
                        string strKeyName = sharedBy.ToLower() + "/MyFolder/" + strSharedFileKeyName;
                        request.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                        request.Key = strKeyName.Replace("\\", "/");
                        client.PutObject(request);
                    }
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                CodeBehind.fnLogToFile("Exception in UpdateSharedEntry, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                request = null;
                client = null;
            }
            return bSuccess;
        }
        /// <summary>
        /// Uploads a list of files and folders under keys rooted at the shared folder's own name,
        /// opening and sending one file at a time. A file that cannot be opened is added to
        /// lstAddFailure once and makes the result false, while the rest still upload. Files that
        /// do not exist are skipped without being reported. An exception from PutObject stops the
        /// loop and returns false.
        /// </summary>
        public bool addEntries(List<string> listFiles, string sharedFolder, List<string> lstAddFailure)
        {
            bool bSuccess = true;
            PutObjectRequest request = null;
            FileStream fileStream = null;
            bool wasUploaded = true;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();

                for (int i = 0; i < listFiles.Count; i++)
                {
                    wasUploaded = true;
                    request = new PutObjectRequest();
                    string strFileName = listFiles[i];

                    request.BucketName = bucketName;
                    DateTime dtModified = File.GetLastWriteTime(strFileName);
                    // For "C:\Share\Team" and "C:\Share\Team\docs\a.txt" the cut leaves
                    // "\docs\a.txt", the folder name "Team" goes in front, and the key becomes
                    // "Team/docs/a.txt".
                    strFileName = strFileName.Substring(sharedFolder.Length);
                    strFileName = sharedFolder.Substring(sharedFolder.LastIndexOf("\\") + 1) + strFileName;
                    request.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                    request.Key = strFileName.Replace("\\", "/");

                    // A list entry ending in a backslash becomes a key ending in "/" and is stored
                    // as an empty marker with no file check.
                    bool bIsDir = request.Key.EndsWith("/");


                    if (!bIsDir)
                    {
                        if (File.Exists(listFiles[i]))
                        {
                            try
                            {
                                request.Key = strFileName.Replace("\\", "/");
                                fileStream = File.Open(listFiles[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                request.InputStream = fileStream;
                            }
                            catch (Exception)
                            {
                                // Only this file is skipped; the result reports that one failed.
                                wasUploaded = false;
                                bSuccess = false;
                                if (!lstAddFailure.Contains(listFiles[i]))
                                {
                                    lstAddFailure.Add(listFiles[i]);
                                }
                            }
                        }
                        else
                        {
                            wasUploaded = false;
                        }
                    }
                    else
                    {
                        request.ContentBody = string.Empty;
                    }
                    if (wasUploaded)
                    {
                        client.PutObject(request);
                    }
                    // The stream is closed after each PutObject, so only one local file is open at
                    // a time.
                    request = null;
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                CodeBehind.fnLogToFile("Exception in addEntries, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {

                client = null;
            }

            return bSuccess;
        }
        /// <summary>
        /// Downloads the object for strDestFile, keyed by its path relative to baseFolder, or by
        /// strDestFile itself when baseFolder is empty. The data goes to strTempPath when that is
        /// given, else to strDestFile. Returns the object's gmodified_on ticks as text. An empty
        /// result comes back on failure, but also for a file without that metadata. Folder keys
        /// write no file and return their metadata value.
        /// </summary>
        public string getObject(string strDestFile, string baseFolder, string strTempPath = "")
        {
            string result = "";
            GetObjectRequest request = null;
            GetObjectResponse response = null;
            IAmazonS3 client = null;

            try
            {
                client = createS3Object();

                request = new GetObjectRequest();

                request.BucketName = bucketName;
                string strKeyName = strDestFile;
                if (baseFolder.Length > 0)
                {
                    strKeyName = strDestFile.Substring(baseFolder.Length + 1);
                }

                request.Key = strKeyName.Replace("\\", "/");

                // The response holds the open HTTP stream until WriteResponseStreamToFile drains
                // it; the finally block disposes it whether or not writing succeeded.
                response = client.GetObject(request);
                if (!request.Key.EndsWith("/"))
                {
                    if (!string.IsNullOrEmpty(strTempPath))
                    {
                        response.WriteResponseStreamToFile(strTempPath);
                    }
                    else
                    {
                        response.WriteResponseStreamToFile(strDestFile);
                    }
                    string strModifiedTimeInFileTime = response.Metadata["x-amz-meta-gmodified_on"];
                    if (strModifiedTimeInFileTime != null)
                    {
                        result = strModifiedTimeInFileTime;
                    }
                }
                else
                {
                    result = response.Metadata["x-amz-meta-gmodified_on"];
                }
            }
            catch (Exception e)
            {
                result = "";
                CodeBehind.fnLogToFile("Exception in getObject, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                    response = null;
                }
                client = null;
            }
            return result;
        }

        /// <summary>
        /// Writes a share record into the recipient's area under sharedFor in lower case +
        /// "/~GShare/" + sharedBy in lower case + "#" + strLocalFileName, with
        /// shareInfo.getString() as the body. fnGetIdentitiesWhoAreSharingWithMe reads the sharer
        /// back out of the text between the last "/" and "#", and fnGetSharedFolderDetails
        /// downloads these records. Only HTTP 200 counts as success here, while updateWithString
        /// also accepts 201.
        /// </summary>
        public bool addSharedEntry(string sharedFor, string sharedBy, SharedInfo shareInfo, string strLocalFileName)
        {
            bool bSuccess = true;

            PutObjectRequest request = null;
            IAmazonS3 client = null;

            try
            {
                client = createS3Object();
                request = new PutObjectRequest();
                string strSharedFilePath = shareInfo.FilePathOnServer;

                shareInfo.FilePathOnServer = strSharedFilePath;

                request.ContentBody = shareInfo.getString();

                request.BucketName = bucketName;
                string strKeyName = sharedFor.ToLower() + "/~GShare/" + sharedBy.ToLower() + "#" + strLocalFileName;
                // The gmodified_on value is shareInfo.LastModified exactly as the caller stored
                // it, not a fresh time.
                request.Metadata.Add("gmodified_on", shareInfo.LastModified);
                request.Key = strKeyName;
                PutObjectResponse gover = client.PutObject(request);
                if(gover.HttpStatusCode!=System.Net.HttpStatusCode.OK)
                {
                    CodeBehind.fnLogToFile("Adding SharedEntry faile, status returned  = " + gover.HttpStatusCode.ToString(), CodeBehind.ERROR);
                    bSuccess = false;
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                CodeBehind.fnLogToFile("Exception in addSharedEntry, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {

                request = null;
                client = null;
            }
            return bSuccess;
        }
        /// <summary>
        /// Reads a text object whole into a string. A missing key, a folder key ending in "/" and
        /// any failure all give an empty string, so bOffline, set here, is what tells a service
        /// error apart from a missing key.
        /// </summary>
        public string getObjectAsString(string strKey)
        {
            string result = "";
            GetObjectRequest request = null;
            IAmazonS3 client = null;

            try
            {
                request = new GetObjectRequest();

                request.BucketName = bucketName;
                request.Key = strKey;


                client = createS3Object();
                // The using blocks dispose the response and the reader even when reading throws.
                using (GetObjectResponse response = client.GetObject(request))
                {
                    bOffline = false;
                    if (!request.Key.EndsWith("/"))
                    {
                        using (StreamReader reader = new StreamReader(response.ResponseStream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (AmazonS3Exception aex)
            {
                // AmazonS3Exception derives from AmazonServiceException, so this catch must come
                // before the broader one below to see the NoSuchKey code. A missing key is logged
                // at INFO and leaves bOffline unchanged.
                if (aex.ErrorCode.Equals("NoSuchKey", StringComparison.CurrentCultureIgnoreCase))
                {
                    CodeBehind.fnLogToFile("Key not found in getObjectAsString, Key = " + strKey, CodeBehind.INFO);
                }
                else
                {
                    bOffline = true;
                    CodeBehind.fnLogToFile("Amazon Exception in getObjectAsString, exception = " + aex.Message, CodeBehind.ERROR);
                }

            }
            catch (Amazon.Runtime.AmazonServiceException ex)
            {
                bOffline = true;
                CodeBehind.fnLogToFile("Amazon Exception in getObjectAsString, exception = " + ex.Message, CodeBehind.ERROR);
            }
            catch (Exception e)
            {
                result = "";
                CodeBehind.fnLogToFile("Exception in getObjectAsString, exception = " + e.Message, CodeBehind.ERROR);
            }

            finally
            {
                client = null;
            }
            return result;
        }
        /// <summary>
        /// Reads a binary object into a byte array in 10 KB reads. Folder keys and any failure give
        /// null, and an empty object gives an empty array.
        /// </summary>
        public byte[] getObjectAsByteArray(string strKey)
        {
            byte[] result = null;
            List<byte> byResult = new List<byte>();

            GetObjectRequest request = null;
            IAmazonS3 client = null;

            try
            {
                request = new GetObjectRequest();

                request.BucketName = bucketName;
                request.Key = strKey;


                client = createS3Object();
                using (GetObjectResponse response = client.GetObject(request))
                {
                    if (!request.Key.EndsWith("/"))
                    {
                        using (BinaryReader reader = new BinaryReader(response.ResponseStream))
                        {
                            int bufferSize = 10 * 1024;
                            byte[] buffer = new byte[bufferSize];
                            bool bExit = false;
                            while (!bExit)
                            {
                                // Read may return fewer bytes than asked before the end, so only
                                // the first bytesRead bytes are kept. A 25,600-byte object read in
                                // full chunks adds 10,240 and 10,240 whole, then 5,120 one by one,
                                // and a read of 0 ends the loop.
                                int bytesRead = reader.Read(buffer, 0, bufferSize);
                                if (bytesRead > 0)
                                {
                                    if (bytesRead == bufferSize)
                                    {
                                        byResult.AddRange(buffer);
                                    }
                                    else
                                    {
                                        for (int i = 0; i < bytesRead; i++)
                                        {
                                            byResult.Add(buffer[i]);
                                        }
                                    }
                                }
                                else
                                {
                                    bExit = true;
                                }
                            }
                            result = byResult.ToArray();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = null;
                CodeBehind.fnLogToFile("Exception in getObjectAsString, exception = " + e.Message, CodeBehind.ERROR);
            }

            finally
            {
                client = null;
            }
            return result;
        }

        /// <summary>
        /// Returns 0 with strMd5 set to the ETag of strKey. The exact key sorts first among its own
        /// extensions, so a longer key such as strKey + ".bak" is never reported. When nothing
        /// matches, it returns 0 and leaves strMd5 unchanged; it returns -1 on error.
        /// </summary>
        public int getMD5(string strKey, ref string strMd5)
        {
            int result = 0;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();
                string localBaseKey = strKey;
                ListObjectsRequest request = new ListObjectsRequest();
                request.BucketName = bucketName;
                request.Prefix = localBaseKey;
                request.MaxKeys = 1;
                List<QuatefenEntry> entries = new List<QuatefenEntry>();
                ListObjectsResponse listResponse = client.ListObjects(request);
                foreach (S3Object obj in listResponse.S3Objects)
                {
                    if (obj.Key != strKey)
                        continue;
                    QuatefenEntry data = new QuatefenEntry();

                    data.EntryKey = strKey;

                    data.Size = obj.Size;
                    data.LastModified = obj.LastModified;
                    data.LastModified = data.LastModified.ToUniversalTime();
                    data.ServerTimeStamp = obj.LastModified;
                    // The ETag is the value S3 reports, the same value getEntries compares; for
                    // multipart uploads it is not the MD5 of the content.
                    data.MD5 = obj.ETag;
                    strMd5 = data.MD5;
                    break;

                }
            }
            catch (Exception e)
            {
                result = -1;
                CodeBehind.fnLogToFile("Exception in getMD5, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                client = null;
            }
            return result;
        }
        /// <summary>
        /// Checks that a key exists and reads its gmodified_on into strTimeStamp. It returns 0 when
        /// the key is found, 1 when S3 reports NoSuchKey, -2 for other S3 errors and -1 for
        /// anything else. strTimeStamp is cleared on every error and left unchanged when a found
        /// file lacks that metadata.
        /// </summary>
        public int checkKey(string strKey, ref string strTimeStamp)
        {
            int result = 0;
            GetObjectRequest request = null;
            GetObjectResponse response = null;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();
                request = new GetObjectRequest();

                request.BucketName = bucketName;
                request.Key = strKey.Replace("\\", "/");
                if (!strKey.EndsWith("/"))
                {
                    // ByteRange(0, 0) asks for the first byte only, so the check gets headers and
                    // metadata without downloading the file.
                    request.ByteRange = new ByteRange(0, 0);
                }
                response = client.GetObject(request);
                if (!request.Key.EndsWith("/"))
                {
                    string strModifiedTimeInFileTime = response.Metadata["x-amz-meta-gmodified_on"];
                    if (strModifiedTimeInFileTime != null)
                    {
                        strTimeStamp = strModifiedTimeInFileTime;
                    }
                }
                else
                {
                    // Folder keys report the current local time as formatted text, a different
                    // format from the file-time ticks returned for files.
                    strTimeStamp = DateTime.Now.ToString();
                }
                response.Dispose();
                response = null;

            }

            catch (AmazonS3Exception aex)
            {
                if (aex.ErrorCode.Equals("NoSuchKey", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = 1;
                    CodeBehind.fnLogToFile("Key not found in CheckKey, Key = " + strKey, CodeBehind.INFO);
                }
                else
                {
                    result = -2;
                    CodeBehind.fnLogToFile("Amazon Exception in checkKey, exception = " + aex.Message, CodeBehind.ERROR);
                }

                strTimeStamp = "";
            }
            catch (Exception e)
            {
                strTimeStamp = "";
                result = -1;
                CodeBehind.fnLogToFile("Exception in checkKey, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                    response = null;
                }
                client = null;
            }
            return result;
        }

        /// <summary>
        /// Stores strData as the whole body at strKey exactly as given, with no backslash
        /// conversion, stamped with the current time as UTC file-time ticks. It returns false when
        /// S3 answers with a status other than 200 or 201, or when the call throws.
        /// </summary>
        public bool updateWithString(string strKey, string strData)
        {
            bool bSuccess = true;
            PutObjectRequest request = null;
            IAmazonS3 client = null;

            try
            {
                client = createS3Object();
                request = new PutObjectRequest();
                request.ContentBody = strData;

                request.BucketName = bucketName;
                request.Metadata.Add("gmodified_on", DateTime.Now.ToFileTimeUtc().ToString());
                request.Key = strKey;
                var gover = client.PutObject(request);

                if (gover.HttpStatusCode != System.Net.HttpStatusCode.Created && gover.HttpStatusCode != System.Net.HttpStatusCode.OK)
                {
                    CodeBehind.fnLogToFile("Error in updateWithString, HTTPStatus = " + gover.HttpStatusCode.ToString(), CodeBehind.ERROR);
                    bSuccess = false;
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                CodeBehind.fnLogToFile("Exception in updateWithString, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {

                request = null;
                client = null;
            }
            return bSuccess;
        }

        /// <summary>
        /// Lists every object at any depth below owner/MyFolder/group/, with size, UTC time and
        /// ETag. A failure returns whatever was gathered so far, possibly an empty list, so an
        /// error can look like a shorter listing.
        /// </summary>
        public List<QuatefenEntry> fnGetSharedFilesInGroupFolder(string strGroupFolder, string strOwner)
        {
            List<QuatefenEntry> entries = null;
            IAmazonS3 client = null;
            try
            {
                client = createS3Object();
                string localbasepath = strOwner + "/MyFolder/" + strGroupFolder + "/";
                ListObjectsRequest request = new ListObjectsRequest();
                request.BucketName = bucketName;
                // A marker equal to the prefix skips the group folder's own marker object, so only
                // its contents come back.
                request.Marker = localbasepath;
                request.Prefix = localbasepath;
                entries = new List<QuatefenEntry>();
                ListObjectsResponse listResponse;
                do
                {
                    listResponse = client.ListObjects(request);
                    foreach (S3Object obj in listResponse.S3Objects)
                    {

                        QuatefenEntry data = new QuatefenEntry();
                        string strKey = obj.Key;
                        data.EntryKey = strKey;

                        data.Size = obj.Size;
                        data.LastModified = obj.LastModified;
                        data.LastModified = data.LastModified.ToUniversalTime();
                        data.ServerTimeStamp = obj.LastModified;
                        data.MD5 = obj.ETag;
                        entries.Add(data);

                    }
                    foreach (string strPrefix in listResponse.CommonPrefixes)
                    {
                        QuatefenEntry data = new QuatefenEntry();
                        string strKey = strPrefix;
                        data.EntryKey = strKey;

                        data.Size = 0;
                        entries.Add(data);
                    }
                    request.Marker = listResponse.NextMarker;
                }
                while (listResponse.IsTruncated);
            }
            catch (Exception e)
            {
                CodeBehind.fnLogToFile("Exception in fnGetSharedFilesInGroupFolder, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                client = null;
            }
            return entries;
        }

        /// <summary>
        /// Starts a background download of the key for strDestFile, which is derived as in
        /// getObject, to strTempPath or strDestFile. It returns at once, always with an empty
        /// string. Progress goes to DownloadProgress and completion to DownloadComplete.
        /// </summary>
        public string getObjectAsync(string strDestFile, string baseFolder, string strTempPath = "")
        {
            string result = "";

            Amazon.S3.Transfer.TransferUtilityDownloadRequest tDownload = null;

            // The client is created on first use and kept in s3Client for later async calls.
            if (s3Client == null)
            {
                s3Client = createS3Object();
            }
            Amazon.S3.Transfer.TransferUtility transferRequest = new Amazon.S3.Transfer.TransferUtility(s3Client);
            string strDownloadPath = strDestFile;

            try
            {
                tDownload = new Amazon.S3.Transfer.TransferUtilityDownloadRequest();

                tDownload.BucketName = bucketName;
                if (!string.IsNullOrEmpty(strTempPath))
                {
                    strDownloadPath = strTempPath;
                }
                tDownload.FilePath = strDownloadPath;
                string strKeyName = strDestFile;
                if (baseFolder.Length > 0)
                {
                    strKeyName = strDestFile.Substring(baseFolder.Length + 1);
                }

                tDownload.Key = strKeyName.Replace("\\", "/");

                // Task implements IAsyncResult, which is why the finished completion.Task can be
                // handed to an AsyncCallback, and the key given to TaskCompletionSource becomes
                // its AsyncState.
                AsyncCallback callBack = new AsyncCallback(downloadCompletion);
                tDownload.WriteObjectProgressEvent += transferRequest_WriteObjectProgressEvent;

                // A finished download reaches downloadCompletion with the key as AsyncState. A
                // download failure after this point is neither logged nor reported through
                // DownloadComplete.
                System.Threading.Tasks.TaskCompletionSource<bool> completion = new System.Threading.Tasks.TaskCompletionSource<bool>(tDownload.Key);
                transferRequest.DownloadAsync(tDownload).ContinueWith(t => { completion.SetResult(true); callBack(completion.Task); }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion);
            }

            catch (Exception e)
            {
                result = "";
                CodeBehind.fnLogToFile("Exception in getObjectAsync, exception = " + e.Message, CodeBehind.ERROR);
            }
            return result;
        }
        /// <summary>
        /// Turns the finished task into a transferComplete holding the key and raises
        /// DownloadComplete. An unassigned handler, or one that throws, ends in the empty catch, so
        /// such errors pass without notice.
        /// </summary>
        void downloadCompletion(IAsyncResult result)
        {
            try
            {
                bool bComplete = result.IsCompleted;
                transferComplete e = new transferComplete();
                e.strKey = result.AsyncState as string;

                downloadComplete(this, e);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Forwards download progress as a transferProgress with the percent done, local path and
        /// key. Exceptions from the handler are caught here and do not reach the transfer code.
        /// </summary>
        void transferRequest_WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            try
            {
                string strPath = e.FilePath;
                int nProgress = e.PercentDone;
                if (downloadProgress != null)
                {
                    //Progress Event
                    transferProgress progress = new transferProgress();
                    progress.nProgress = e.PercentDone;
                    progress.strFilename = e.FilePath;
                    progress.strKey = e.Key;
                    downloadProgress(this, progress);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Starts an upload without waiting. Files go through TransferUtility.UploadAsync on the
        /// shared client, with progress sent to UploadProgress, while folders are created at once
        /// by a blocking PutObject. The key is the path relative to baseFolder, taken from key when
        /// given. filePath is always cut first, so it must be at least baseFolder.Length + 1
        /// characters long even when key is used. A failure after the upload starts is neither
        /// logged nor reported.
        /// </summary>
        public IAsyncResult addEntryAsync(string filePath, string baseFolder, bool isFolder = false, string key = "")
        {
            bool bSuccess = true;
            IAsyncResult asyncResult = null;
            PutObjectRequest request = null;
            FileStream fileStream = null;
            bool wasUploaded = true;
            Amazon.S3.Transfer.TransferUtilityUploadRequest tRequest = new Amazon.S3.Transfer.TransferUtilityUploadRequest();
            try
            {
                if (s3Client == null)
                {
                    s3Client = createS3Object();
                }
                request = new PutObjectRequest();
                if (isFolder)
                {
                    request.ContentBody = string.Empty;
                }
                if (bSuccess)
                {
                    if (wasUploaded)
                    {
                        tRequest.BucketName = bucketName;
                        DateTime dtModified = DateTime.UtcNow;
                        if (!string.IsNullOrEmpty(key))
                        {
                            // As in addEntry, a given key path supplies the write time, which is
                            // converted to UTC ticks below.
                            dtModified = File.GetLastWriteTime(key);
                        }
                        else
                        {
                            dtModified = File.GetLastWriteTime(filePath);
                        }
                        string strKeyName = filePath.Substring(baseFolder.Length + 1);
                        if (!string.IsNullOrEmpty(key))
                        {
                            strKeyName = key.Substring(baseFolder.Length + 1);
                        }

                        if (!isFolder)
                        {
                            TransferUtility transferRequest = new TransferUtility(s3Client);
                            tRequest.BucketName = bucketName;
                            tRequest.FilePath = filePath;
                            tRequest.Key = strKeyName.Replace("\\", "/");
                            tRequest.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                            tRequest.UploadProgressEvent += tRequest_UploadProgressEvent;

                            transferRequest.UploadAsync(tRequest);
                        }
                        else
                        {
                            request.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                            request.Key = strKeyName.Replace("\\", "/");
                            var udr = s3Client.PutObject(request);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                CodeBehind.fnLogToFile("Exception in addEntryAsync, exception = " + e.Message, CodeBehind.ERROR);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                request = null;

            }
            return asyncResult;
        }
        /// <summary>
        /// Forwards upload progress as a transferProgress with the percent done and local path, but
        /// no key. Exceptions from the handler are logged and not rethrown.
        /// </summary>
        void tRequest_UploadProgressEvent(object sender, Amazon.S3.Transfer.UploadProgressArgs e)
        {
            try
            {
                string strPath = e.FilePath;
                int nProgress = e.PercentDone;
                if (uploadProgress != null)
                {
                    //Progress Event
                    transferProgress progress = new transferProgress();
                    progress.nProgress = e.PercentDone;
                    progress.strFilename = e.FilePath;
                    uploadProgress(this, progress);
                }
            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in tRequest_UploadProgressEvent, exception = " + ex.Message, CodeBehind.ERROR);
            }
        }
        /// <summary>
        /// Raises UploadComplete with the key taken from the IAsyncResult's AsyncState; if
        /// UploadComplete is unassigned, the resulting exception is logged here.
        /// </summary>
        void uploadCompletion(IAsyncResult result)
        {
            try
            {
                bool bComplete = result.IsCompleted;
                transferComplete e = new transferComplete();
                e.strKey = result.AsyncState as string;

                uploadComplete(this, e);

            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Exception in uploadCompletion, exception = " + ex.Message, CodeBehind.ERROR);
            }
        }
        /// <summary>
        /// The endpoint whose DisplayName equals strRegion, ignoring case; EUWest1 for "EUWest1" or
        /// when nothing matches.
        /// </summary>
        private static Amazon.RegionEndpoint fnGetRegionEndPoint(string strRegion)
        {
            // Unlike the inline lookups elsewhere, "EUWest1" gets no special case here and reaches
            // the default.
            foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
            {
                if (strRegion.Equals(r.DisplayName, StringComparison.OrdinalIgnoreCase))
                {
                    return r;
                }
            }
            return Amazon.RegionEndpoint.EUWest1;
        }
        /// <summary>
        /// Lists one folder level for display: objects directly inside strPath, and sub-folders as
        /// common prefixes. Each sub-folder costs one more request to find out whether it has
        /// sub-folders of its own. Keys ending in "/~lm" are left out. On failure strError gets the
        /// message and null is returned; otherwise strError is "".
        /// </summary>
        public static List<QuatefenEntry> fnGetMyFolderDetails(string strPath, string strBucket, string strAccessKey, string strSecret, string strRegion, out string strError)
        {
            List<QuatefenEntry> entries = null;
            strError = "";
            try
            {
                Amazon.RegionEndpoint endPoint = fnGetRegionEndPoint(strRegion);
                IAmazonS3 client = new AmazonS3Client(strAccessKey, strSecret, endPoint);
                // The path is normalised to slashes with a trailing "/", so "id\MyFolder" becomes
                // "id/MyFolder/" and the prefix matches only that folder and not "id/MyFolderX".
                strPath = strPath.Replace("\\", "/");
                if (!strPath.EndsWith("/"))
                {
                    strPath += "/";
                }
                ListObjectsRequest request = new ListObjectsRequest();
                request.BucketName = strBucket;
                // The marker skips the folder's own marker object, and the "/" delimiter stops the
                // listing at one level.
                request.Marker = strPath;
                request.Prefix = strPath;
                request.Delimiter = "/";
                entries = new List<QuatefenEntry>();
                ListObjectsResponse listResponse;
                do
                {
                    listResponse = client.ListObjects(request);
                    foreach (S3Object obj in listResponse.S3Objects)
                    {
                        if (!obj.Key.EndsWith("/~lm", StringComparison.InvariantCultureIgnoreCase))
                        {
                            QuatefenEntry data = new QuatefenEntry();
                            string strKey = obj.Key;
                            data.EntryKey = strKey;

                            data.Size = obj.Size;
                            data.LastModified = obj.LastModified;
                            data.LastModified = data.LastModified.ToUniversalTime();
                            data.MD5 = obj.ETag;
                            data.ContainsSubFolder = false;
                            // An object key ending in "/" gets the same one-level check, looking
                            // for a child key that ends in "/".
                            if (obj.Key.EndsWith("/"))
                            {
                                ListObjectsRequest temp1 = new ListObjectsRequest();
                                temp1.BucketName = strBucket;
                                temp1.Marker = obj.Key;
                                temp1.Prefix = obj.Key;
                                temp1.Delimiter = "/";
                                ListObjectsResponse listResponse1 = client.ListObjects(temp1);
                                foreach (S3Object obj1 in listResponse1.S3Objects)
                                {
                                    if (obj1.Key.EndsWith("/"))
                                    {
                                        data.ContainsSubFolder = true;
                                        break;
                                    }
                                }
                            }
                            entries.Add(data);
                        }

                    }
                    foreach (string strPrefix in listResponse.CommonPrefixes)
                    {
                        QuatefenEntry data = new QuatefenEntry();
                        string strKey = strPrefix;
                        data.EntryKey = strKey;

                        data.Size = 0;
                        // With the "/" delimiter, a sub-folder of this folder comes back as a
                        // common prefix of its own listing.
                        ListObjectsRequest temp1 = new ListObjectsRequest();
                        temp1.BucketName = strBucket;
                        temp1.Marker = strPrefix;
                        temp1.Prefix = strPrefix;
                        temp1.Delimiter = "/";
                        data.ContainsSubFolder = client.ListObjects(temp1).CommonPrefixes.Count > 0;
                        entries.Add(data);
                    }
                    request.Marker = listResponse.NextMarker;
                }
                while (listResponse.IsTruncated);
            }
            catch (Exception e)
            {
                strError = e.Message;
                entries = null;
            }
            return entries;
        }
        /// <summary>
        /// Reads the share records under identity/~GShare/ for each identity in the comma list and
        /// returns the distinct sharer names in lower case. Empty items from the split are skipped,
        /// but items are not trimmed, so "a, b" looks under " b/~GShare/". Returns null when every
        /// item is empty, and null with Error set on any failure.
        /// </summary>
        public static List<string> fnGetIdentitiesWhoAreSharingWithMe(string strCommaSeparatedIdentities, string strBucket, string strAccessKey, string strSecret, string strRegion)
        {
            List<string> entries = null;
            try
            {
                Amazon.RegionEndpoint endPoint = fnGetRegionEndPoint(strRegion);
                IAmazonS3 client = new AmazonS3Client(strAccessKey, strSecret, endPoint);
                string[] strArrIdentities = strCommaSeparatedIdentities.Split(',');
                for (int i = 0; i < strArrIdentities.Length; i++)
                {
                    if (!string.IsNullOrEmpty(strArrIdentities[i]))
                    {
                        string strPath = strArrIdentities[i].ToLower() + "/~GShare/";
                        strPath = strPath.Replace("\\", "/");
                        if (!strPath.EndsWith("/"))
                        {
                            strPath += "/";
                        }
                        ListObjectsRequest request = new ListObjectsRequest();
                        request.BucketName = strBucket;
                        request.Marker = strPath;
                        request.Prefix = strPath;
                        request.Delimiter = "/";

                        if (entries == null)
                        {
                            entries = new List<string>();
                        }
                        ListObjectsResponse listResponse;
                        do
                        {
                            listResponse = client.ListObjects(request);
                            foreach (S3Object obj in listResponse.S3Objects)
                            {

                                // A record key "owner/~GShare/sharer#a.txt" is cut at the first
                                // "#" to "owner/~GShare/sharer", then after the last "/" to
                                // "sharer". In a key without "#", IndexOf gives -1, Substring
                                // throws, and the whole call returns null.
                                string strKey = obj.Key.Substring(0, obj.Key.IndexOf('#'));
                                strKey = strKey.Substring(strKey.LastIndexOf("/") + 1); ;
                                strKey = strKey.ToLower();
                                if (!entries.Contains(strKey))
                                {
                                    entries.Add(strKey);
                                }


                            }

                            request.Marker = listResponse.NextMarker;
                        }
                        while (listResponse.IsTruncated);
                    }
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                entries = null;
            }
            return entries;
        }
        /// <summary>
        /// Downloads all of strIdentity's share records into strLocalPath and parses each non-empty
        /// top-level file into a SharedInfo. Each record's KeyPath is set so that
        /// fnUpdateAcceptSharedFile can write it back. The finally block deletes strLocalPath with
        /// everything in it, whatever the outcome. It must therefore be a scratch folder, since
        /// anything already there is parsed too and then removed.
        /// </summary>
        public static List<SharedInfo> fnGetSharedFolderDetails(string strIdentity, string strLocalPath, string strBucket, string strAccessKey, string strSecret, string strRegion)
        {
            List<SharedInfo> entries = null;
            try
            {
                Amazon.RegionEndpoint endPoint = fnGetRegionEndPoint(strRegion);
                IAmazonS3 client = new AmazonS3Client(strAccessKey, strSecret, endPoint);
                string strPath = strIdentity.ToLower() + "/~GShare/";                
                Amazon.S3.Transfer.TransferUtility utility = new Amazon.S3.Transfer.TransferUtility(client);
                // DownloadDirectory copies every key under the prefix, nested ones included,
                // naming each local file after the rest of its key; only the top-level files are
                // read back.
                utility.DownloadDirectory(strBucket, strPath, strLocalPath);
                entries = new List<SharedInfo>();
                if (Directory.Exists(strLocalPath))
                {
                    string[] files = Directory.GetFiles(strLocalPath);
                    for (int i = 0; i < files.Length; i++)
                    {                        
                        string stemp = File.ReadAllText(files[i]);
                        if (!string.IsNullOrEmpty(stemp))
                        {
                            SharedInfo sh = new SharedInfo();
                            sh.setString(stemp);
                            // Rebuilding KeyPath from the prefix and the local file name, such as
                            // "sharer#a.txt", gives back the record's key.
                            sh.KeyPath = strPath + Path.GetFileName(files[i]);
                            entries.Add(sh);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                entries = null;
            }
            finally
            {
                if (Directory.Exists(strLocalPath))
                {
                    Directory.Delete(strLocalPath, true);
                }
            }
            return entries;
        }
        /// <summary>
        /// Overwrites the share record at sharedInfo.KeyPath with its current serialized form and a
        /// fresh gmodified_on. Returns true whenever PutObject does not throw, since the HTTP
        /// status is not checked; errors go to the static Error.
        /// </summary>
        public static bool fnUpdateAcceptSharedFile(SharedInfo sharedInfo, string strBucket, string strAccessKey, string strSecret, string strRegion)
        {
            bool bResult = true;
            PutObjectRequest request = null;            

            try
            {
                Amazon.RegionEndpoint endPoint = fnGetRegionEndPoint(strRegion);
                IAmazonS3 client = new AmazonS3Client(strAccessKey, strSecret, endPoint);

                request = new PutObjectRequest();
                request.ContentBody = sharedInfo.getString();

                request.BucketName = strBucket;
                request.Metadata.Add("gmodified_on", DateTime.Now.ToFileTimeUtc().ToString());
                request.Key = sharedInfo.KeyPath;
                PutObjectResponse gover = client.PutObject(request);                
            }
            catch (Exception e)
            {
                Error = e.Message;
                bResult = false;
            }
            finally
            {
                request = null;
            }
            return bResult;
        }        
        /// <summary>
        /// Uploads a local file to strEmail in lower case + "/Emails/" + the file name, the area
        /// that getEntries skips and getEmailsFolders groups by. bOffline is set true when the
        /// failure is a WebException or directly wraps one, so callers can tell a network failure
        /// from other errors; the message goes to Error.
        /// </summary>
        public static bool uploadGXKToAWS(string strPath, string strEmail, string username,
            string secretkey, string strRegion, string strBucket, ref bool bOffline)
        {
            bool bResult = true;
            bOffline = false;
            try
            {
                Amazon.RegionEndpoint endPoint = Amazon.RegionEndpoint.EUWest1;
                if (strRegion.Equals("EUWest1", StringComparison.CurrentCultureIgnoreCase))
                {
                    endPoint = Amazon.RegionEndpoint.EUWest1;
                }
                else
                {
                    foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        string strEnumName = r.DisplayName;
                        if (strRegion.Equals(strEnumName, StringComparison.OrdinalIgnoreCase))
                        {
                            endPoint = r;
                            break;
                        }
                    }
                }

                IAmazonS3 client = new AmazonS3Client(username, secretkey, endPoint);
                {
                    if (client != null)
                    {
                        string strFileName = Path.GetFileName(strPath);
                        string strKeyName = strEmail.ToLower() + "/Emails/" + strFileName;
                        DateTime dtModified = DateTime.UtcNow;
                        // The local write time is stored as UTC file-time ticks, as in the other
                        // uploads.
                        dtModified = File.GetLastWriteTime(strPath);

                        TransferUtility transfer = new TransferUtility(client);

                        Amazon.S3.Transfer.TransferUtilityUploadRequest request = new Amazon.S3.Transfer.TransferUtilityUploadRequest();
                        request.BucketName = strBucket;
                        request.FilePath = strPath;
                        request.Key = strKeyName;
                        request.Metadata.Add("gmodified_on", dtModified.ToFileTimeUtc().ToString());
                        transfer.Upload(request);
                    }
                }

            }
            catch (Exception ex)
            {
                if (ex is WebException || ex.InnerException is WebException)
                {
                    bOffline = true;
                }
                bResult = false;
                Error = "Exception in uploadGXKToAWS, Exception = " + ex.Message;
            }
            return bResult;
        }
        /// <summary>
        /// Lists every object under strPath into a case-insensitive map, with no identity filter,
        /// change tracking or metadata requests, so it costs one request per page. The marker
        /// leaves out an object whose key is exactly strPath. Returns null and logs on failure.
        /// </summary>
        public static Dictionary<string, QuatefenEntry> getEntriesForWeb(string strPath, string strBucket, string strAccessKey, string strSecret, string strRegion)
        {
            Dictionary<string, QuatefenEntry> entries = null;
            ListObjectsRequest request = null;
            IAmazonS3 client = null;
            try
            {
                Amazon.RegionEndpoint endPoint = Amazon.RegionEndpoint.EUWest1;
                if (strRegion.Equals("EUWest1", StringComparison.CurrentCultureIgnoreCase))
                {
                    endPoint = Amazon.RegionEndpoint.EUWest1;
                }
                else
                {
                    foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        string strEnumName = r.DisplayName;
                        if (strRegion.Equals(strEnumName, StringComparison.OrdinalIgnoreCase))
                        {
                            endPoint = r;
                            break;
                        }
                    }
                }
                 client = new AmazonS3Client(strAccessKey, strSecret, endPoint);
                if (client != null)
                {
                    entries = new Dictionary<string, QuatefenEntry>(StringComparer.OrdinalIgnoreCase);
                    request = new ListObjectsRequest();
                    request.BucketName = strBucket;
                    request.Marker = strPath;
                    request.Prefix = strPath;
                    ListObjectsResponse listResponse;
                    do
                    {
                        listResponse = client.ListObjects(request);
                        foreach (S3Object obj in listResponse.S3Objects)
                        {                            
                            QuatefenEntry data = new QuatefenEntry();                            
                            string strKey = obj.Key;
                            data.EntryKey = strKey;

                            data.Size = obj.Size;
                            data.LastModified = obj.LastModified;
                            data.LastModified = data.LastModified.ToUniversalTime();
                            data.ServerTimeStamp = obj.LastModified;
                            data.MD5 = obj.ETag;                        
                            data.Updated = false;
                            
                            if (!entries.ContainsKey(data.EntryKey))
                            {
                                entries.Add(data.EntryKey, data);
                            }
                        }
                        request.Marker = listResponse.NextMarker;
                    }
                    while (listResponse.IsTruncated);
                }
            }
            catch (Exception ex)
            {
                entries = null;
                CodeBehind.fnLogToFile("Exception in getEntriesForWeb, exception = " + ex.Message, CodeBehind.ERROR);
            }
            finally
            {
                client = null;
                request = null;
            }
            return entries;
        }
        /// <summary>
        /// Lists objects under strPath and keeps one entry for each distinct text before the last
        /// "/Emails/" in a key, so "id/Emails/m1" and "id/Emails/m2" both give "id". That entry's
        /// size, time and ETag belong to the first object listed for it. Keys without "/Emails/"
        /// are ignored, and names are compared without regard to case.
        /// </summary>
        public static Dictionary<string, QuatefenEntry> getEmailsFolders(string strPath, string strBucket, string strAccessKey, string strSecret, string strRegion)
        {
            Dictionary<string, QuatefenEntry> entries = null;
            ListObjectsRequest request = null;
            IAmazonS3 client = null;
            try
            {
                Amazon.RegionEndpoint endPoint = Amazon.RegionEndpoint.EUWest1;
                if (strRegion.Equals("EUWest1", StringComparison.CurrentCultureIgnoreCase))
                {
                    endPoint = Amazon.RegionEndpoint.EUWest1;
                }
                else
                {
                    foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        string strEnumName = r.DisplayName;
                        if (strRegion.Equals(strEnumName, StringComparison.OrdinalIgnoreCase))
                        {
                            endPoint = r;
                            break;
                        }
                    }
                }
                client = new AmazonS3Client(strAccessKey, strSecret, endPoint);
                if (client != null)
                {
                    entries = new Dictionary<string, QuatefenEntry>(StringComparer.OrdinalIgnoreCase);
                    request = new ListObjectsRequest();
                    request.BucketName = strBucket;
                    request.Marker = strPath;
                    request.Prefix = strPath;
                    ListObjectsResponse listResponse;
                    do
                    {
                        listResponse = client.ListObjects(request);
                        foreach (S3Object obj in listResponse.S3Objects)
                        {
                            QuatefenEntry data = new QuatefenEntry();
                            string strKey = obj.Key;
                            data.EntryKey = strKey;

                            data.Size = obj.Size;
                            data.LastModified = obj.LastModified;
                            data.LastModified = data.LastModified.ToUniversalTime();
                            data.ServerTimeStamp = obj.LastModified;
                            data.MD5 = obj.ETag;
                            data.Updated = false;
                            
                            if (obj.Key.LastIndexOf("/Emails/") >= 0)
                            {
                                data.EntryKey = obj.Key.Substring(0,obj.Key.LastIndexOf("/Emails/"));
                                if (!entries.ContainsKey(data.EntryKey))
                                {
                                    entries.Add(data.EntryKey, data);
                                }
                            }
                        }
                        request.Marker = listResponse.NextMarker;
                    }
                    while (listResponse.IsTruncated);
                }
            }
            catch (Exception ex)
            {
                entries = null;
                CodeBehind.fnLogToFile("Exception in getEntriesForWeb, exception = " + ex.Message, CodeBehind.ERROR);
            }
            finally
            {
                client = null;
                request = null;
            }
            return entries;
        }
        /// <summary>
        /// Renames a key as a CopyObject followed by a DeleteObject in the same bucket. If the copy
        /// fails, nothing is deleted. If the delete fails after a good copy, both keys exist and
        /// false is returned. Failures are logged, not rethrown.
        /// </summary>
        public static bool fnRenameEntry(string strSourceKey,string strDestinationKey, string strBucket, string strAccessKey, string strSecret, string strRegion)
        {
            bool bResult = false;
            IAmazonS3 client = null;
            try
            {
                Amazon.RegionEndpoint endPoint = Amazon.RegionEndpoint.EUWest1;
                if (strRegion.Equals("EUWest1", StringComparison.CurrentCultureIgnoreCase))
                {
                    endPoint = Amazon.RegionEndpoint.EUWest1;
                }
                else
                {
                    foreach (Amazon.RegionEndpoint r in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        string strEnumName = r.DisplayName;
                        if (strRegion.Equals(strEnumName, StringComparison.OrdinalIgnoreCase))
                        {
                            endPoint = r;
                            break;
                        }
                    }
                }
                client = new AmazonS3Client(strAccessKey, strSecret, endPoint);
                if (client != null)
                {
                    try
                    {
                        // The copy has to succeed before the source is removed, so with this order
                        // the data always remains under at least one key.
                        client.CopyObject(strBucket, strSourceKey, strBucket, strDestinationKey);
                        client.DeleteObject(strBucket, strSourceKey);
                        bResult = true;
                    }
                    catch(Exception ex)
                    {
                        CodeBehind.fnLogToFile("Exception in fnRenameEntry, exception = " + ex.Message, CodeBehind.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {                
                CodeBehind.fnLogToFile("Exception in fnRenameEntry, exception = " + ex.Message, CodeBehind.ERROR);
            }
            return bResult;
        }
    }
}
