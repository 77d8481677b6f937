/*
 * Reads migration scripts embedded as manifest resources in the assembly that contains MainPage.
 * Resource names under the migrations prefix are listed without that prefix. A script's text is
 * loaded by matching the start of its short name against a version string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NodeV2.Service.Interface;
using NodeV2.Views;

namespace NodeV2.Services
{
    public class MigrationsService : IMigrationsService
    {
        private readonly Assembly _assembly;
        private const string ResourcePrefix = "NodeV2.Resources.Migrations.";

        public MigrationsService()
        {
            _assembly = typeof(MainPage).GetTypeInfo().Assembly;
        }

        public IEnumerable<string> GetAllMigrationFileNames()
        {
            return _assembly.GetManifestResourceNames()
                            .Where(rn => rn.StartsWith(ResourcePrefix))
                            .Select(rn => rn.Remove(rn.IndexOf(ResourcePrefix, StringComparison.InvariantCulture), ResourcePrefix.Length));
        }

        public async Task<string> GetMigrationFromFileVersionAsync(string fileVersion)
        {
            // The first listed name that starts with fileVersion is used, so "1" also matches a
            // name starting "10". With no match, fileName is null, the lookup uses the bare
            // prefix, and a null stream raises the exception below.
            var fileName = GetAllMigrationFileNames().FirstOrDefault(x => x.StartsWith(fileVersion));

            using (var resStream = _assembly.GetManifestResourceStream(ResourcePrefix + fileName))
            {
                if (resStream == null)
                {
                    throw new System.Exception($"Resource stream is null");
                }

                using (var reader = new StreamReader(resStream))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }
    }
}
