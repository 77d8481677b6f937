using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using NodeV2.Service.Interface;

namespace NodeV2.Services.Firmware
{
    /// <summary>
    /// The firmware bucket is read without a key. The code names no region, so the client takes S3's
    /// default one; the SDK's own setting AWS_ENDPOINT_URL_S3 points it at another endpoint.
    /// </summary>
    public class AwsS3Factory : IFactory<IAmazonS3>
    {
        public IAmazonS3 Create()
        {
            return new AmazonS3Client(new AnonymousAWSCredentials(), RegionEndpoint.USEast1);
        }
    }
}
