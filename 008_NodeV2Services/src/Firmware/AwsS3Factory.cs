using Amazon.Runtime;
using Amazon.S3;
using NodeV2.Service.Interface;

namespace NodeV2.Services.Firmware
{
    /// <summary>
    /// The firmware bucket is read without a key. Region and endpoint come from the SDK's own
    /// settings (AWS_REGION, AWS_ENDPOINT_URL_S3).
    /// </summary>
    public class AwsS3Factory : IFactory<IAmazonS3>
    {
        public IAmazonS3 Create()
        {
            return new AmazonS3Client(new AnonymousAWSCredentials());
        }
    }
}
