/*
 * Buckets for how recent a date is, with Unknown as the default value.
 */
namespace NodeV2.Service.Interface
{
    public enum DateType
    {
        Unknown,
        Today,
        Yesterday,
        LastWeek,
        Older
    }
}
