/*
 * Declares listing of migration file names and asynchronous retrieval of one migration as a
 * string, looked up by file version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NodeV2.Service.Interface
{
    public interface IMigrationsService
    {
        IEnumerable<string> GetAllMigrationFileNames();

        Task<string> GetMigrationFromFileVersionAsync(string fileVersion);
    }
}
