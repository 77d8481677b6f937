/*
 * Fetches firmware files from an S3 bucket and tracks the newest file for each firmware type.
 * GetLatestFirmwareVersionsAsync lists the bucket page by page through ListObjectsAsync, turns
 * each object into a FirmwareFileInfo in GetFirmwareFilesAsync, keeps the highest version per type
 * in LatestFirmwareVersions, and reuses that dictionary for a few hours. The two download methods
 * stream one object to a file and share one handler that raises DownloadProgress. Each S3 call
 * creates its own client from the factory and disposes it afterwards.
 */
using Amazon.S3;
using Amazon.S3.Model;
using NodeV2.Service.Interface;
using NodeV2.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NodeV2.Services.Firmware
{
    public class AwsS3FirmwareService : FirmwareServiceBase, IFirmwareService
    {

        private const string BucketName = "nodev2firmwareupdates";
        /// <summary>
        /// How long a non-empty version list is reused: if it was fetched at 09:00, a call at 12:59
        /// returns the cached dictionary and a call at 13:00 fetches again.
        /// </summary>
        private const int CacheExpiryHours = 4;
        private readonly IFileService _fileService;
        private readonly IFactory<IAmazonS3> _amazonS3ClientFactory;
        /// <summary>
        /// Starts at DateTime's default value, so the first online check always finds the cache
        /// stale.
        /// </summary>
        private DateTime _lastUpdateCheckTime;
        private ILocalFirmwareService _localFirmwareService;
        public ITraceLog TraceLog { get; }
        public Dictionary<FirmwareType, FirmwareFileInfo> LatestFirmwareVersions { get; set; }

        /// <summary>
        /// Fills LatestFirmwareVersions; offline this leaves it as an empty dictionary.
        /// </summary>
        public async Task Initialize()
        {
            //Initialize LatestFirmwareVersions.
            await GetLatestFirmwareVersionsAsync();
        }

        public AwsS3FirmwareService(IFileService fileService, ILocalFirmwareService localFirmwareService, IFactory<IAmazonS3> amazonS3Factory, ITraceLog traceLog)
        {
            _fileService = fileService;
            _localFirmwareService = localFirmwareService;
            _amazonS3ClientFactory = amazonS3Factory;
            this.TraceLog = traceLog;
        }

        public async Task<string> DownloadFirmwareAsync(string filename, CancellationToken cancelToken)
        {
            Trace.WriteLine("NODEV2TRACE:DownloadFirmwareAsync Start, filename=" + filename);

            using (var client = _amazonS3ClientFactory.Create())
            {
                var getRequest = new GetObjectRequest { BucketName = BucketName, Key = filename };

                var filePath = _fileService.GetTempFirmwareFilePath(filename);
                using (var response = await client.GetObjectAsync(getRequest))
                {
                    // Attached before the write starts, so every progress report for this transfer
                    // reaches DownloadProgress subscribers.
                    response.WriteObjectProgressEvent += Response_WriteObjectProgressEvent;
                    // An append value of false means any existing file at filePath is overwritten
                    // rather than extended.
                    await response.WriteResponseStreamToFileAsync(filePath, false, cancelToken);
                }
                return filePath;
            }
        }

        public async Task<string> DownloadFirmwareToPhoneAsync(string filename, CancellationToken cancelToken)
        {
            Trace.WriteLine("NODEV2TRACE:DownloadFirmwareAsync Start, filename=" + filename);

            using (var client = _amazonS3ClientFactory.Create())
            {
                var getRequest = new GetObjectRequest { BucketName = BucketName, Key = filename };
                string filePath = _localFirmwareService.GetFirmwareFilePath(filename);
                using (var response = await client.GetObjectAsync(getRequest))
                {
                    response.WriteObjectProgressEvent += Response_WriteObjectProgressEvent;
                    await response.WriteResponseStreamToFileAsync(filePath, false, cancelToken);
                }
                // Reached only after the write completes, so a cancelled or failing download
                // throws before this cleanup runs.
                _localFirmwareService.DeleteOldFirmwareFile(filename);
                return filePath;
            }
        }

        public bool NetworkAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public async Task<Dictionary<FirmwareType, FirmwareFileInfo>> GetLatestFirmwareVersionsAsync()
        {
            if (NetworkAvailable)
            {
                Trace.WriteLine("NODEV2TRACE:GetLatestFirmwareVersionsAsync Start");
                Trace.WriteLine($"NODEV2TRACE: DateTime.Now={DateTime.Now},_lastUpdateCheckTime={_lastUpdateCheckTime}");

                // A timestamp in the future gives a negative difference, which also counts as
                // fresh.
                bool cachedS3FirmwareVersionListOk = (DateTime.Now - _lastUpdateCheckTime).TotalHours < CacheExpiryHours;
                Trace.WriteLine($"NODEV2TRACE: cachedS3FirmwareVersionListOk={cachedS3FirmwareVersionListOk}");

                // An empty dictionary, as left by an offline call or an empty listing, is never
                // treated as cached, so the next online call fetches again whatever its age.
                if (LatestFirmwareVersions != null && LatestFirmwareVersions.Count > 0 && cachedS3FirmwareVersionListOk)
                {
                    //Return cached version.
                    return LatestFirmwareVersions;
                }

                //Get Firmware list from AWS S3 bucket.
                var fileList = await GetFirmwareFilesAsync();

                //grouping and pick up newest version.
                LatestFirmwareVersions = fileList.GroupBy(fi => fi.Type)
                                .ToDictionary(g => g.Key, g => g.OrderByDescending(fi => fi.Version).FirstOrDefault());
                // Stamped only after the dictionary is rebuilt, which leaves one entry per type
                // holding its highest Version. ListObjectsAsync returns whatever it gathered on
                // error, so a partial listing is cached here too.
                _lastUpdateCheckTime = DateTime.Now;
            }
            else
            {
                // Offline, the previously fetched list is discarded, but the timestamp is kept. A
                // later online call within the expiry window still refetches, because the
                // dictionary is now empty.
                LatestFirmwareVersions = new Dictionary<FirmwareType, FirmwareFileInfo>();
            }

            return LatestFirmwareVersions;
        }

        /// <summary>
        /// Sets NeedDownload on the same FirmwareFileInfo instances the dictionary holds. Passing
        /// LatestFirmwareVersions therefore also marks the cached entries.
        /// </summary>
        public List<FirmwareFileInfo> GetFirmwareList(Dictionary<FirmwareType, FirmwareFileInfo> info)
        {
            List<FirmwareFileInfo> list = new List<FirmwareFileInfo>();
            foreach (var d in info)
            {
                d.Value.NeedDownload = true;
                list.Add(d.Value);
            }
            return list;
        }

        internal async Task<IEnumerable<FirmwareFileInfo>> GetFirmwareFilesAsync()
        {
            using (var client = _amazonS3ClientFactory.Create())
            {
                var s3Objects = await ListObjectsAsync(client);
                // The projection is deferred, but it reads only the already-built list, so it does
                // not need the client after disposal.
                var fileList = s3Objects.Select(s3 =>
                   new FirmwareFileInfo
                   {
                       Type = GetFirmwareTypeFromFilename(s3.Key),
                       Filename = s3.Key,
                       FileSize = s3.Size
                   });
                return AddVersionInfo(fileList);
            }
        }

        private void Response_WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            Trace.WriteLine($"AwsS3FirmwareService Transferred: {e.TransferredBytes}/{e.TotalBytes} - Progress: {e.PercentDone}%");
            var prog = new TransferProgress { TransferredBytes = e.TransferredBytes, TotalBytes = e.TotalBytes };
            this.DownloadProgress(prog);
        }

        /// <summary>
        /// Starts with a no-op handler, so raising the event never hits a null delegate even with
        /// no subscribers.
        /// </summary>
        public event Action<TransferProgress> DownloadProgress = a => { };
        internal async Task<List<S3Object>> ListObjectsAsync(IAmazonS3 client)
        {
            var objects = new List<S3Object>();
            
            try
            {
                // Each request returns at most 10 keys. For example, 25 objects need three round
                // trips returning 10, 10 and 5 keys.
                var request = new ListObjectsV2Request
                {
                    BucketName = BucketName,
                    MaxKeys = 10
                };

                ListObjectsV2Response response;

                do
                {
                    response = await client.ListObjectsV2Async(request);

                    // Process response.
                    foreach (S3Object entry in response.S3Objects)
                    {
                        Trace.WriteLine($"AwsS3FirmwareService ListObjectsAsync key = {entry.Key} size = {entry.Size}");
                        objects.Add(entry);
                    }

                    // If response is truncated, set the marker to get the next 
                    // set of keys.
                    Trace.WriteLine("AwsS3FirmwareService ListObjectsAsync Next Continuation Token: " + response.NextContinuationToken);
                    // Passing the token back continues the listing where this page ended. The loop
                    // stops once S3 reports the response is not truncated.
                    request.ContinuationToken = response.NextContinuationToken;
                } while (response.IsTruncated);
            }
            catch (AmazonS3Exception ex)
            {
                // Errors are logged and swallowed. Objects collected from earlier pages are still
                // returned, so callers get a partial or empty list instead of an exception.
                TraceLog.LogError(ex, "AwsS3FirmwareService ListObjectsAsync S3 error occurred. Exception: " + ex?.ToString());
            }
            catch (Exception ex)
            {
                TraceLog.LogError(ex, "AwsS3FirmwareService ListObjectsAsyncException: " + ex?.ToString());
            }

            return objects;
        }
    }
}
