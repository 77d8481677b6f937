/*
 * Named settings text stored against a Guid.
 */
namespace NodeV2.Service.Interface
{
    using System;

    public class SettingsData
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Settings { get; set; }
    }
}
