/*
 * Wraps S3 bucket and object calls made through the ThreeSharp library in static methods that
 * share one IThreeSharp service field. init builds that field from Config credentials, and upload
 * and download assert it is set, so init must succeed before they run; credentialCheck uses its
 * own local service instead. Each request carries an x-amz-security-token header built from the
 * user token, and the object calls retry once against the Location header when S3 answers with a
 * temporary redirect. download and delete turn the same feature bits into key suffixes in the same
 * order, so both address the same stored key.
 */
using System;
using System.IO;
using System.Net;
using Affirma.ThreeSharp;
using Affirma.ThreeSharp.Model;

using Affirma.ThreeSharp.Query;
using System.Security;
using System.Diagnostics;
using System.Windows.Forms;
using System.Web;

namespace ralvario
{
    /// Interface / wrapper to AWS  S3 calls

    public class S3
    {
        /// <summary>
        /// Passed with the caller's key to DecryptStream in download; being fixed, it must be the
        /// same value that was used to encrypt the stored object.
        /// </summary>
        private const string encryptionIV = "OLKCLOUD";

        /// <summary>
        /// credentialCheck sends no location body for US; any other member's name becomes the
        /// LocationConstraint, e.g. EU yields
        /// &lt;LocationConstraint&gt;EU&lt;/LocationConstraint&gt;.
        /// </summary>
        public enum S3Location { US, EU };
        /// <summary>
        ///  call Three Sharp API
        /// </summary>
        public static IThreeSharp service; 

        /// <summary>
        ///  init S3
        /// </summary>
        /// 
        /// <returns></returns>
        public static void init()
        {
            // Returning here leaves service as it was (null on the first call), so a later upload
            // or download fails its assert.
            if (Config.awsAccessKeyId == null || Config.awsSecretAccessKey == null)
            {
                return;
            }
           
            try
            {
                ThreeSharpConfig config = new ThreeSharpConfig();
                config.AwsAccessKeyID = Config.awsAccessKeyId;
                config.AwsSecretAccessKey = Config.awsSecretAccessKey;
                // Unlike the temporary service in credentialCheck, this shared one sets the
                // subdomain calling format.
                config.Format = CallingFormat.SUBDOMAIN;
                service = new ThreeSharpQuery(config);
            }
            catch (Exception x)
            {
                // The failure is only traced, so service can remain null and the caller gets no
                // signal.
                Trace.TraceError("Fail to init S3. Err: " + x.Message);
            }
        }


        /// <summary>
        /// check if AWS credential is correct
        /// </summary>
        /// 
        /// <returns></returns>
        public static bool credentialCheck(string awsAcessKey, string awsSecretKey, string bucketName, string usertoken, S3Location loc, out string message)
        {
            // Stays null on success; every false return sets it to a message for the user.
            message = null;
            BucketAddResponse response = null;    
            BucketAddRequest request = null;
            BucketListResponse resp = null;
            BucketListRequest listreq = null;

            ThreeSharpConfig config = new ThreeSharpConfig();
            config.AwsAccessKeyID = awsAcessKey;
            config.AwsSecretAccessKey = awsSecretKey;
            // This local shadows the static field, so checking credentials never replaces the
            // service that init configured.
            IThreeSharp service = new ThreeSharpQuery(config);

            try
            {
                listreq = new BucketListRequest(bucketName);
                
                listreq.Headers.Add("x-amz-security-token",
                    string.Format("{0},{1}", "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER", usertoken)

                    );
                
                // Listing the bucket is the probe: success means the keys work and the bucket is
                // listable, and each S3 error code caught below maps to its own message.
                resp = service.BucketList(listreq);
                // Forces the body to be read; the resulting text is not used.
                resp.StreamResponseToString();
            }
            catch (ThreeSharpException x)
            {
                // The error code picks the outcome, and only NoSuchBucket can still end in true.
                if (x.ErrorCode == "InvalidAccessKeyId")
                {
                    message = "Invalid AWS Access Key ID";
                    return false;
                }
                else if (x.ErrorCode == "SignatureDoesNotMatch")
                {
                    message = "Invalid AWS Secret Access Key. Also check if Bucket name follows the correct format.";
                    return false;
                }
                else if (x.ErrorCode == "AccessDenied") 
                {
                    message = "Bucket existed already, but you do not have list permission. May be it is owned by someone else already?";
                    return false;
                }
                else if (x.ErrorCode == "NoSuchBucket")
                {
                    // The user is asked with a modal dialog; OK leads to creating the bucket and
                    // then falling through to return true, Cancel returns false.
                    DialogResult result = MessageBox.Show("Bucket " + bucketName + " does not exist. Do you want to create it?",
                        "RalvaRio AttachmentManager", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.OK)
                    {
                        try
                        {
                            request = new BucketAddRequest(bucketName);

                            request.Headers.Add("x-amz-security-token",
                                string.Format("{0},{1}", usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                            // A US bucket is created with an empty body; other locations need the
                            // configuration XML in the request stream.
                            if (loc != S3Location.US)
                            {
                                string cString = "<CreateBucketConfiguration><LocationConstraint>" + loc.ToString() + "</LocationConstraint></CreateBucketConfiguration>";
                                request.LoadStreamWithString(cString);
                            }

                            response = service.BucketAdd(request);

                            response.DataStream.Close();
                        }
                        catch (Exception e)
                        {
                            message = "Error creating bucket " + bucketName + ". Check Bucket name format. Error message: " + e.Message;
                            return false;
                        }
                        finally
                        {
                            // Runs on every path out of the creation attempt, including the early
                            // return in the catch.
                            if (response != null && response.DataStream != null)
                            {
                                response.DataStream.Close();
                            }
                        }
                    }
                    else
                    {
                        message = "Bucket " + bucketName + " not created. Please select a different bucket";
                        return false;
                    }
                }
                else
                {
                    message = "Unknown problem occurred. Err message: " + x.Message;
                    return false;
                }            
            }
            catch (Exception x)
            {
                // Any failure that is not a ThreeSharpException, such as a network error, lands
                // here.
                message = "Problem occurred when checking S3. Network problem? Error message: " + x.Message;
                return false;
            }
            finally
            {
                // resp stays null when BucketList threw, so the stream is closed only if a
                // response was received.
                if (resp != null && resp.DataStream != null)
                {
                    resp.DataStream.Close();
                }
            }
            // Reached either when the list succeeded or when the missing bucket was created.
            return true;
        }

        /// <summary>
        /// upload files to S3
        /// </summary>
        public static bool upload(string inputfile, string bucket, string key, bool compress, bool encrypt, string encryptionKey)
        {
            Trace.Assert(service != null);

            // Either option sends the file through Archive.zip into a temporary copy under
            // Config.localbuffer, and the key gains .zip, e.g. docs/a.txt becomes docs/a.txt.zip.
            if (compress || encrypt ) {
                key = key + ".zip";
                string zipfile = null;

                try
                {
                    zipfile = Config.localbuffer + '/' + Path.GetFileName(inputfile) + ".zip";
                    Archive.zip(inputfile, zipfile, compress, encrypt, encryptionKey);
                }
                catch
                {
                    // Removes a partial temp file before rethrowing; if zipfile is still null,
                    // File.Exists returns false and nothing is deleted.
                    try { if (File.Exists(zipfile)) File.Delete(zipfile); }
                    catch (Exception x)
                    { Trace.TraceInformation("Fail to clean up temp zip file " + zipfile + " in S3 upload. Err: " + x.Message); }
                    throw;
                }
                // From here inputfile names the temporary zip, which the finally block below
                // deletes.
                inputfile = zipfile;
            }

            // UrlPathEncode escapes characters such as spaces (to %20) but leaves '/' alone, so
            // the key's path segments survive.
            key = HttpUtility.UrlPathEncode(key);

            try
            {
                using (ObjectAddRequest request = new ObjectAddRequest(bucket, key)) 
                {
                    request.Headers.Add("x-amz-security-token",
                        string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                    request.LoadStreamWithFile(inputfile);

                    ObjectAddResponse aresponse = service.ObjectAdd(request);
                    // Both streams are closed before the status check, which is why the redirect
                    // branch loads the file again into a fresh request.
                    aresponse.DataStream.Close();
                    request.DataStream.Close();

                    // Only one redirect is followed; the status of the second response is not
                    // examined.
                    if (aresponse.StatusCode == HttpStatusCode.TemporaryRedirect)
                    {
                        string url = aresponse.Headers["Location"].ToString();
                        using (ObjectAddRequest request1 = new ObjectAddRequest(bucket, key))
                        {
                            request1.Headers.Add("x-amz-security-token",
                                string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                            request1.LoadStreamWithFile(inputfile);

                            request1.RedirectUrl = url;

                            aresponse = service.ObjectAdd(request1);

                            request1.DataStream.Close();
                            aresponse.DataStream.Close();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.TraceError("S3 fail to upload: " + x.Message);
                // Rethrowing means this method either returns true or throws, never false.
                throw;
            }
            finally
            {
                try
                {   
                    // Deletes only the temporary zip, because inputfile was replaced only when one
                    // of these options was set.
                    if (compress || encrypt) File.Delete(inputfile);
                }
                catch (Exception x)
                {
                    Trace.TraceInformation("Fail to delete temp file in S3 upload. Err msg: " + x.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// download files from S3
        /// </summary>
        public static bool download(string downloadfile,
            string bucket, string key, int features, string encryptionKey)
        {
            Trace.Assert(service != null);

            string rawfile = null;
            // Each feature is a bit in the features mask, tested independently, so several can be
            // set at once.
            bool enc = (features & (int)CloudFeatures.ENCRYPT) > 0;
            bool compress = (features & (int)CloudFeatures.COMPRESS) > 0;
            bool compressPartial = (features & (int)CloudFeatures.COMPRESSPARTIAL) > 0;
            bool archive = (features & (int)CloudFeatures.ARCHIVE) > 0;

            // Suffixes stack in a fixed order, e.g. COMPRESS and ENCRYPT on a/b.txt give
            // a/b.txt.gz.encrypt, with .zip always last; delete uses the same order.
            if (compress) key = key + ".gz";
            if (enc) key = key + ".encrypt";
            if (archive || compressPartial) key = key + ".zip";

            // When COMPRESS is set it decides the temp name even if an archive bit is also set; an
            // encrypted-only object is written straight to downloadfile because decryption happens
            // on the stream.
            if (compress)
            {
                rawfile = downloadfile + ".gz";
            }
            else if (archive || compressPartial)
            {
                rawfile = downloadfile + ".zip";
            }
            else
            {
                rawfile = downloadfile;
            }

            key = HttpUtility.UrlPathEncode(key);

            try
            {
                // download the S3 object to a file

                using (ObjectGetRequest request = new ObjectGetRequest(bucket, key))
                {
                    request.Headers.Add("x-amz-security-token",
                        string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                    ObjectGetResponse response = service.ObjectGet(request);
                    if (response.StatusCode == HttpStatusCode.TemporaryRedirect)
                    {
                        String url = response.Headers["Location"].ToString();
                        // The first response is closed before the same GET is repeated against the
                        // redirect address.
                        response.DataStream.Close();

                        using (ObjectGetRequest request1 = new ObjectGetRequest(bucket, key))
                        {
                            request1.Headers.Add("x-amz-security-token",
                                string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                            request1.RedirectUrl = url;

                            response = service.ObjectGet(request1);
                        }
                    }

                    if (enc)
                    {
                        // Decryption is applied to the response stream before anything is written,
                        // so the file on disk never holds the stored encrypted bytes.
                        response.DecryptStream(encryptionKey, encryptionIV);
                    }

                    try
                    {
                        response.StreamResponseToFile(rawfile);
                    }
                    finally
                    {
                        // Closes the response stream whether or not writing the file succeeded.
                        response.DataStream.Close();
                    }
                }
            }
            catch (Exception x)
            {
                Trace.TraceError(x.Message);

                // Removes a partial file before rethrowing; with no compression or archive bits,
                // rawfile is downloadfile itself.
                try { File.Delete(rawfile); }
                catch (Exception xx) { Trace.TraceInformation("Fail to clean up temp file " + rawfile + ". Err: " + xx.Message); }
                throw;
            }

            // Expands the .gz temp file into downloadfile; the finally block deletes the temp file
            // whether or not decompression succeeded.
            if (compress)
            {
                try
                {                
                    Zipfile.Decompress(rawfile, downloadfile);
                }
                catch (Exception x)
                {
                    Trace.TraceError(x.Message);
                    throw;
                }
                finally
                {
                    try { File.Delete(rawfile); }
                    catch (Exception x)
                    { Trace.TraceInformation("Fail to clean up temp file 1 " + rawfile + ". Err: " + x.Message); }
                }
            }

            if (archive || compressPartial)
            {
                try
                {  
                    // The caller's key also goes to Archive.unzip, which handles archives that are
                    // encrypted inside the zip.
                    Archive.unzip(rawfile, downloadfile, encryptionKey);
                }
                catch (Exception x)
                {
                    Trace.TraceError("Fail to extract file " + downloadfile + " from " + rawfile + ". Err: " + x.Message);
                    throw;
                }
                finally
                {
                    try { File.Delete(rawfile); }
                    catch (Exception x)
                    { Trace.TraceInformation("Fail to clean up zip file " + rawfile + ". Err: " + x.Message); }
                }
            }

            // As in upload, failures throw, so the only return value is true.
            return true;            
        }

        /// <summary>
        /// return a timed-out URL for the object
        /// </summary>
        public static string queryString(string bucket, string key, int features, int days)
        {
            try
            {
                // Only the archive bits add a suffix here; compressed or encrypted objects keep
                // the key as given.
                if ((features & (int)CloudFeatures.COMPRESSPARTIAL) > 0 || (features & (int)CloudFeatures.ARCHIVE) > 0)
                {
                    key = key + ".zip";
                }

                key = HttpUtility.UrlPathEncode(key);

                using (UrlGetRequest request = new UrlGetRequest(bucket, key))
                {
                    request.Headers.Add("x-amz-security-token",
                        string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                    // Milliseconds left from now until a fixed instant given as milliseconds since
                    // 1970; this caps how far ahead the link may expire.
                    long maxExpiry = ((2112912000000L - (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds));

                    // Long arithmetic avoids int overflow: 30 days gives 30 × 86,400,000 =
                    // 2,592,000,000 ms, which is larger than int.MaxValue.
                    long expiry = (long)days * 24L * 60L * 60L * 1000L;

                    long exp = 0;
                    // Zero days means the longest allowed lifetime, and a longer request is cut
                    // down to that cap.
                    if (days == 0 || expiry > maxExpiry)
                    {
                        exp = maxExpiry;
                    }
                    else
                    {
                        exp = expiry;
                    }

                    request.ExpiresIn = exp;

                    UrlGetResponse response = service.UrlGet(request);

                    if (response.StatusCode == HttpStatusCode.TemporaryRedirect)
                    {
                        String url = response.Headers["Location"].ToString();
                        response.DataStream.Close();

                        using (UrlGetRequest request1 = new UrlGetRequest(bucket, key))
                        {
                            request1.Headers.Add("x-amz-security-token",
                                string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                            request1.RedirectUrl = url;

                            request1.ExpiresIn = exp;

                            response = service.UrlGet(request1);
                        }
                    }

                    // The response body is the signed URL text that is returned.
                    string retstr = response.StreamResponseToString();
                    response.DataStream.Close();

                    // UrlEncode turns the comma between the user token and the product token into
                    // %2C so it fits in the query string.
                    retstr = retstr + "&x-amz-security-token=" +
                        HttpUtility.UrlEncode(Config.usertoken + ",{ProductToken}PRODUCT_TOKEN_PLACEHOLDER");

                    return retstr;
                }
            }
            catch (Exception x)
            {
                Trace.TraceError("Failed in S3 queryString. Err: " + x.Message);
            }

            // Any failure is traced and then returned as null, so callers must check for null.
            return null; 
        }

        /// <summary>
        /// delete the object
        /// </summary>
        public static void delete(string bucket, string key, int features)
        {
            // Same flag decoding and suffix order as download, so delete addresses the key that
            // download would fetch.
            bool enc = (features & (int)CloudFeatures.ENCRYPT) > 0;
            bool compress = (features & (int)CloudFeatures.COMPRESS) > 0;
            bool archive = (features & (int)CloudFeatures.ARCHIVE) > 0;
            bool compressPartial = (features & (int)CloudFeatures.COMPRESSPARTIAL) > 0;

            if (compress) key = key + ".gz";
            if (enc) key = key + ".encrypt";
            if (archive || compressPartial) key = key + ".zip";

            key = HttpUtility.UrlPathEncode(key);

            try
            {
                using (ObjectDeleteRequest request = new ObjectDeleteRequest(bucket, key))
                {
                    request.Headers.Add("x-amz-security-token",
                        string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                    // This method does not assert on service; if it is null, the exception is
                    // caught below and only traced.
                    ObjectDeleteResponse response = service.ObjectDelete(request);

                    if (response.StatusCode == HttpStatusCode.TemporaryRedirect)
                    {
                        string url = response.Headers["Location"].ToString();
                        response.DataStream.Close();

                        using (ObjectDeleteRequest request1 = new ObjectDeleteRequest(bucket, key))
                        {
                            request1.Headers.Add("x-amz-security-token",
                                string.Format("{0},{1}", Config.usertoken, "{ProductToken}PRODUCT_TOKEN_PLACEHOLDER"));

                            request1.RedirectUrl = url;

                            response = service.ObjectDelete(request1);
                        }
                    }

                    // S3 answers a successful DELETE with 204 No Content; any other code is traced
                    // but not treated as an error.
                    if (response.StatusCode != HttpStatusCode.NoContent)
                    {
                        Trace.TraceInformation("S3 delete return code " + response.StatusCode +
                            " in deleting " + key);
                    }

                    response.DataStream.Close();
                }
            }
            catch (Exception x)
            {
                // Errors are swallowed, so the caller cannot tell whether the object was removed.
                Trace.TraceError("Failed in S3 delete. Err: " + x.Message);
            }
        }

        /// <summary>
        /// download the file using url
        /// </summary>
        public static bool downloadImage(string url,
            string bufferdir, out string filename, out string bucket, out string key)
        {
            bucket = null;
            key = null;
            filename = null;

            int bpos = url.IndexOf(".s3.amazonaws.com:443/");
            if (bpos < 1) return false;
            int epos = url.IndexOf('?');
            if (epos < 0) return false;
            // epos1 is measured from the '?', so the access key id runs from 16 characters after
            // '?' up to the first '&' that follows it.
            int epos1 = url.Substring(epos).IndexOf('&');
            if (epos1 < 16) return false;
            string accessKeyId = url.Substring(epos + 16, epos1 - 16);
            // Only links signed with the configured access key id are accepted.
            if (accessKeyId != Config.awsAccessKeyId)
            {
                return false;
            }

            bucket = url.Substring(8, bpos - 8);
            // The key is everything between the host suffix and the '?'.
            key = url.Substring(bpos + 22, epos - bpos - 22);
            // Drops the text up to the first '/'; a key with no '/' is kept whole because IndexOf
            // returns -1 and the substring starts at 0.
            filename = key.Substring(key.IndexOf('/')+1);

            string target = bufferdir + "/" + filename;
            // Rejects a filename whose resolved path leaves bufferdir, such as one made of ../
            // segments.
            if (!isInsideFolder(bufferdir, target))
            {
                return false;
            }

            // NONE adds no suffix and no decryption; exceptions from download propagate to the
            // caller.
            S3.download(target, bucket, key, (int)CloudFeatures.NONE, null);
            

            return true;
        }

        private static bool isInsideFolder(string folder, string path)
        {
            // The trailing separator means a folder C:\buf does not count as containing
            // C:\buffer2\x, because C:\buffer2\x does not start with C:\buf\.
            string root = Path.GetFullPath(folder + "/");
            string full = Path.GetFullPath(path);
            // The comparison ignores case.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
