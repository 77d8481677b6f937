/*
 * Migrations source that reports no migration file names and returns an empty string for any
 * requested file version, without reading any files.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NodeV2.Service.Interface;

namespace NodeV2.Services.Files
{
    public class MockMigrationsService : IMigrationsService
    {
        public IEnumerable<string> GetAllMigrationFileNames()
        {
            return new string[] { };
        }

        public Task<string> GetMigrationFromFileVersionAsync(string fileVersion)
        {
            return Task.FromResult(String.Empty);
        }
    }
}
