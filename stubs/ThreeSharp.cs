// Stand-in for the ThreeSharp S3 library (namespaces Affirma.ThreeSharp, .Model, .Query),
// written from its callers (src/S3.cs, src/LicenseMan.cs); it hands its work to AWSSDK.S3.
// It talks to real S3 unless the environment variable AWS_ENDPOINT_URL_S3 names another
// endpoint (e.g. s3rver on loopback): then that one, path-style. Called members only.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Affirma.ThreeSharp;
using Affirma.ThreeSharp.Model;

namespace Affirma.ThreeSharp
{
    public enum CallingFormat { REGULAR, SUBDOMAIN }

    public class ThreeSharpConfig
    {
        public string AwsAccessKeyID;
        public string AwsSecretAccessKey;
        public CallingFormat Format = CallingFormat.SUBDOMAIN;
    }

    public class ThreeSharpException : Exception
    {
        public ThreeSharpException(string message, string errorCode, Exception inner)
            : base(message, inner) { ErrorCode = errorCode; }

        /// S3's error code, e.g. NoSuchBucket, InvalidAccessKeyId, SignatureDoesNotMatch.
        public string ErrorCode { get; private set; }
    }

    public interface IThreeSharp
    {
        BucketAddResponse BucketAdd(BucketAddRequest request);
        BucketListResponse BucketList(BucketListRequest request);
        ObjectAddResponse ObjectAdd(ObjectAddRequest request);
        ObjectGetResponse ObjectGet(ObjectGetRequest request);
        ObjectDeleteResponse ObjectDelete(ObjectDeleteRequest request);
        UrlGetResponse UrlGet(UrlGetRequest request);
    }
}

namespace Affirma.ThreeSharp.Model
{
    /// A request names a bucket and a key (the key URL-path-encoded, as callers pass it).
    /// Headers: callers only add x-amz-security-token, which carries a DevPay product/user
    /// token; UrlGet signs it into the link, the other calls do not send it (s3rver has no DevPay).
    public class ThreeSharpRequest : IDisposable
    {
        internal string bucket;
        internal string key;

        protected ThreeSharpRequest(string bucket, string key) { this.bucket = bucket; this.key = key; }

        public Hashtable Headers = new Hashtable();
        public Stream DataStream;
        /// Kept only: AWSSDK follows redirects itself.
        public string RedirectUrl;

        public void LoadStreamWithString(string data) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(data)); }
        public void LoadStreamWithFile(string path) { DataStream = File.OpenRead(path); }
        public void Dispose() { if (DataStream != null) DataStream.Close(); }
    }

    public class ThreeSharpResponse
    {
        /// Empty: AWSSDK follows redirects itself, so no Location is ever needed.
        public Hashtable Headers = new Hashtable();
        public HttpStatusCode StatusCode;
        /// Never null: an empty stream when S3 sends no body.
        public Stream DataStream = new MemoryStream();

        public string StreamResponseToString()
        {
            using (StreamReader reader = new StreamReader(DataStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public void StreamResponseToFile(string path)
        {
            using (FileStream file = File.Create(path))
                DataStream.CopyTo(file);
        }

        /// For the old ".encrypt" objects: TripleDES (64-bit block) in CBC, key = MD5 of the
        /// password's UTF-8 bytes, iv = iv's 8 ASCII bytes.
        public void DecryptStream(string key, string iv)
        {
            TripleDES des = TripleDES.Create();
            des.Mode = CipherMode.CBC;
            des.Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
            des.IV = Encoding.ASCII.GetBytes(iv);
            DataStream = new CryptoStream(DataStream, des.CreateDecryptor(), CryptoStreamMode.Read);
        }
    }

    public class BucketAddRequest : ThreeSharpRequest { public BucketAddRequest(string bucket) : base(bucket, null) { } }
    public class BucketListRequest : ThreeSharpRequest { public BucketListRequest(string bucket) : base(bucket, null) { } }
    public class ObjectAddRequest : ThreeSharpRequest { public ObjectAddRequest(string bucket, string key) : base(bucket, key) { } }
    public class ObjectGetRequest : ThreeSharpRequest { public ObjectGetRequest(string bucket, string key) : base(bucket, key) { } }
    public class ObjectDeleteRequest : ThreeSharpRequest { public ObjectDeleteRequest(string bucket, string key) : base(bucket, key) { } }

    public class UrlGetRequest : ThreeSharpRequest
    {
        public UrlGetRequest(string bucket, string key) : base(bucket, key) { }
        public long ExpiresIn; // how long the link lives, in milliseconds
    }

    public class BucketAddResponse : ThreeSharpResponse { }
    public class BucketListResponse : ThreeSharpResponse { }
    public class ObjectAddResponse : ThreeSharpResponse { }
    public class ObjectGetResponse : ThreeSharpResponse { }
    public class ObjectDeleteResponse : ThreeSharpResponse { }
    public class UrlGetResponse : ThreeSharpResponse { }
}

namespace Affirma.ThreeSharp.Query
{
    public class ThreeSharpQuery : IThreeSharp
    {
        private ThreeSharpConfig config;
        private AmazonS3Client client;

        public ThreeSharpQuery(ThreeSharpConfig config) { this.config = config; }

        // Made on first use, so that bad credentials fail inside a call.
        private AmazonS3Client Client
        {
            get { return client ?? (client = ThreeSharpHelper.S3ClientBuilder.Build(config)); }
        }

        // Keys come URL-path-encoded; the S3 object key is the decoded one.
        private static string ObjectKey(ThreeSharpRequest request) { return Uri.UnescapeDataString(request.key); }

        private static ThreeSharpException Wrap(AmazonS3Exception e) { return new ThreeSharpException(e.Message, e.ErrorCode, e); }

        private static T Answer<T>(T response, HttpStatusCode status, Stream body) where T : ThreeSharpResponse
        {
            response.StatusCode = status;
            if (body != null) response.DataStream = body;
            return response;
        }

        private static Stream Text(string text) { return new MemoryStream(Encoding.UTF8.GetBytes(text)); }

        public BucketAddResponse BucketAdd(BucketAddRequest request)
        {
            PutBucketRequest put = new PutBucketRequest { BucketName = request.bucket };
            if (request.DataStream != null)
            {
                // <CreateBucketConfiguration><LocationConstraint>EU</LocationConstraint>...
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(new StreamReader(request.DataStream, Encoding.UTF8).ReadToEnd());
                XmlNode location = doc.SelectSingleNode("//*[local-name()='LocationConstraint']");
                if (location != null && location.InnerText.Trim() != "")
                    put.BucketRegionName = location.InnerText.Trim();
            }
            try { return Answer(new BucketAddResponse(), Client.PutBucket(put).HttpStatusCode, null); }
            catch (AmazonS3Exception e) { throw Wrap(e); }
        }

        /// The bucket's objects, one a line: key, a tab, size in bytes.
        public BucketListResponse BucketList(BucketListRequest request)
        {
            ListObjectsRequest list = new ListObjectsRequest { BucketName = request.bucket };
            StringBuilder text = new StringBuilder();
            ListObjectsResponse answer;
            try
            {
                do
                {
                    answer = Client.ListObjects(list);
                    foreach (S3Object o in answer.S3Objects)
                    {
                        text.Append(o.Key).Append('\t').Append(o.Size).Append('\n');
                        list.Marker = o.Key;
                    }
                } while (answer.IsTruncated);
            }
            catch (AmazonS3Exception e) { throw Wrap(e); }
            return Answer(new BucketListResponse(), answer.HttpStatusCode, Text(text.ToString()));
        }

        public ObjectAddResponse ObjectAdd(ObjectAddRequest request)
        {
            PutObjectRequest put = new PutObjectRequest
            {
                BucketName = request.bucket,
                Key = ObjectKey(request),
                InputStream = request.DataStream ?? new MemoryStream(),
                AutoCloseStream = false,   // the caller closes it
                UseChunkEncoding = false   // else s3rver keeps the chunk framing in the object
            };
            try { return Answer(new ObjectAddResponse(), Client.PutObject(put).HttpStatusCode, null); }
            catch (AmazonS3Exception e) { throw Wrap(e); }
        }

        public ObjectGetResponse ObjectGet(ObjectGetRequest request)
        {
            GetObjectResponse answer;
            try { answer = Client.GetObject(request.bucket, ObjectKey(request)); }
            catch (AmazonS3Exception e) { throw Wrap(e); }
            return Answer(new ObjectGetResponse(), answer.HttpStatusCode, answer.ResponseStream);
        }

        public ObjectDeleteResponse ObjectDelete(ObjectDeleteRequest request)
        {
            try { return Answer(new ObjectDeleteResponse(), Client.DeleteObject(request.bucket, ObjectKey(request)).HttpStatusCode, null); }
            catch (AmazonS3Exception e) { throw Wrap(e); }
        }

        /// A query-string link signed here (S3 signature version 2), not by AWSSDK's presigner:
        /// https://BUCKET.s3.amazonaws.com:443/KEY?AWSAccessKeyId=ID&amp;Expires=SECONDS&amp;Signature=SIG,
        /// KEY as passed (URL-path-encoded); S3.downloadImage reads it by fixed offsets.
        /// The request's x-amz- headers are signed (lowercase name:value, sorted by name), so the
        /// caller appends each to the link as a query parameter.
        public UrlGetResponse UrlGet(UrlGetRequest request)
        {
            long expires = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + request.ExpiresIn / 1000;
            SortedList amz = new SortedList(StringComparer.Ordinal);
            foreach (DictionaryEntry header in request.Headers)
            {
                string name = header.Key.ToString().ToLowerInvariant();
                if (name.StartsWith("x-amz-")) amz.Add(name, header.Value);
            }
            string toSign = "GET\n\n\n" + expires + "\n";
            foreach (DictionaryEntry header in amz) toSign += header.Key + ":" + header.Value + "\n";
            toSign += "/" + request.bucket + "/" + request.key;
            string signature;
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(config.AwsSecretAccessKey)))
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign)));

            string url = "https://" + request.bucket + ".s3.amazonaws.com:443/" + request.key
                + "?AWSAccessKeyId=" + config.AwsAccessKeyID + "&Expires=" + expires
                + "&Signature=" + Uri.EscapeDataString(signature);
            return Answer(new UrlGetResponse(), HttpStatusCode.OK, Text(url));
        }
    }
}

namespace ThreeSharpHelper
{
    /// Builds the AWSSDK client for a ThreeSharpConfig.
    public static class S3ClientBuilder
    {
        public static AmazonS3Client Build(ThreeSharpConfig config)
        {
            AmazonS3Config s3 = new AmazonS3Config();
            string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3");
            if (!string.IsNullOrEmpty(endpoint))
            {
                s3.ServiceURL = endpoint;
                s3.ForcePathStyle = true;
            }
            else
            {
                s3.RegionEndpoint = RegionEndpoint.USEast1;
                s3.ForcePathStyle = config.Format == CallingFormat.REGULAR;
            }
            return new AmazonS3Client(config.AwsAccessKeyID, config.AwsSecretAccessKey, s3);
        }
    }
}
