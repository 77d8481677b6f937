/*
 * SQLite row recording a schema migration, with an auto-numbered Id, version text, description and
 * install time.
 */
namespace NodeV2.Service.Interface
{
    using System;
    using SQLite;

    public class MigrationVersion
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public DateTime InstalledOn { get; set; }
    }
}
