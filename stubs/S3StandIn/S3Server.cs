// Stand-in for Amazon S3, where the app's firmware files live: ListObjectsV2 (max-keys, continuation-token) and
// GetObject, answered over HTTP on 127.0.0.1 from a folder holding one subfolder per bucket and one file per
// object. The app's S3 client is pointed at it by the SDK's setting AWS_ENDPOINT_URL_S3.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace S3StandIn
{
    public class S3Server : IDisposable
    {
        private static readonly XNamespace Ns = "http://s3.amazonaws.com/doc/2006-03-01/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;

        private S3Server(string root, int port)
        {
            _root = root;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>
        /// Serves the buckets under root on the port until disposed.
        /// </summary>
        public static S3Server Start(string root, int port) => new S3Server(root, port);

        /// <summary>
        /// The program: NODEV2_S3_ROOT (default "s3") on NODEV2_S3_PORT (default 9000), until the process ends.
        /// </summary>
        public static void Main()
        {
            var root = Path.GetFullPath(Environment.GetEnvironmentVariable("NODEV2_S3_ROOT") ?? "s3");
            var port = int.TryParse(Environment.GetEnvironmentVariable("NODEV2_S3_PORT"), out var p) ? p : 9000;
            using (Start(root, port))
            {
                Console.WriteLine($"S3 stand-in: http://127.0.0.1:{port}/ serves the buckets in {root}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => _listener.Close();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            // Path style: /{bucket} lists, /{bucket}/{key} gets one object.
            var path = context.Request.RawUrl.Split('?')[0].TrimStart('/');
            var slash = path.IndexOf('/');
            var bucketName = Uri.UnescapeDataString(slash < 0 ? path : path.Substring(0, slash));
            var key = slash < 0 ? "" : Uri.UnescapeDataString(path.Substring(slash + 1));
            var bucket = Path.Combine(_root, bucketName);
            try
            {
                // Any HTTP method gets this same list or get and no signature is checked, whereas
                // S3 dispatches on the method and verifies signed requests.
                if (bucketName.Length == 0 || !Directory.Exists(bucket))
                    Send(response, 404, "application/xml", Error("NoSuchBucket", bucketName));
                else if (key.Length == 0)
                    Send(response, 200, "application/xml", List(bucketName, bucket, context.Request.QueryString["max-keys"], context.Request.QueryString["continuation-token"]));
                else if (!File.Exists(Path.Combine(bucket, key)))
                    Send(response, 404, "application/xml", Error("NoSuchKey", key));
                else
                {
                    var file = new FileInfo(Path.Combine(bucket, key));
                    response.Headers["ETag"] = ETag(file);
                    response.Headers["Last-Modified"] = file.LastWriteTimeUtc.ToString("r", CultureInfo.InvariantCulture);
                    Send(response, 200, "application/octet-stream", File.ReadAllBytes(file.FullName));
                }
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// One page of the bucket's keys in key order, after the key named by the continuation token.
        /// </summary>
        private static byte[] List(string bucketName, string bucket, string maxKeysText, string continuationToken)
        {
            // A max-keys above 1000 is honoured as given, where S3 caps a page at 1000; prefix,
            // delimiter and start-after are ignored.
            var maxKeys = int.TryParse(maxKeysText, out var m) ? m : 1000;
            // Only files directly in the bucket folder are listed, so a key with a slash never
            // appears here, though GetObject still reaches it by path.
            var keys = Directory.GetFiles(bucket).Select(Path.GetFileName)
                .Where(k => continuationToken == null || string.CompareOrdinal(k, continuationToken) > 0)
                .OrderBy(k => k, StringComparer.Ordinal)
                .ToList();
            var page = keys.Take(maxKeys).ToList();
            var truncated = keys.Count > page.Count;
            var result = new XElement(Ns + "ListBucketResult",
                new XElement(Ns + "Name", bucketName),
                new XElement(Ns + "KeyCount", page.Count),
                new XElement(Ns + "MaxKeys", maxKeys),
                new XElement(Ns + "IsTruncated", truncated),
                truncated ? new XElement(Ns + "NextContinuationToken", page.Last()) : null,
                page.Select(k => new FileInfo(Path.Combine(bucket, k))).Select(f => new XElement(Ns + "Contents",
                    new XElement(Ns + "Key", f.Name),
                    new XElement(Ns + "LastModified", f.LastWriteTimeUtc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)),
                    new XElement(Ns + "ETag", ETag(f)),
                    new XElement(Ns + "Size", f.Length))));
            return Encoding.UTF8.GetBytes(result.ToString(SaveOptions.DisableFormatting));
        }

        private static byte[] Error(string code, string resource)
        {
            return Encoding.UTF8.GetBytes(new XElement("Error", new XElement("Code", code), new XElement("Message", code), new XElement("Resource", resource)).ToString());
        }

        private static string ETag(FileInfo file) => "\"" + Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file.FullName))).ToLowerInvariant() + "\"";

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
