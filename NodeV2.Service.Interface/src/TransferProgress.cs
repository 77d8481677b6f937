/*
 * Progress of a transfer, as bytes done out of a total.
 */
namespace NodeV2.Service.Interface
{
    public class TransferProgress
    {
        public long TransferredBytes { get; set; }
        public long TotalBytes { get; set; }
    }
}
