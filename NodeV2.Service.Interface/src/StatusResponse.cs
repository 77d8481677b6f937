/*
 * Reply carrying a single integer status.
 */
namespace NodeV2.Service.Interface
{
    public class StatusResponse
    {
        public int Status { get; set; }
    }
}
