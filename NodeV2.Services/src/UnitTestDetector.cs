/*
 * Flags whether the process runs under MSTest or NUnit by looking for their framework assemblies
 * among those already loaded.
 */
using System;
using System.Linq;

namespace NodeV2.Services
{
    public static class UnitTestDetector
    {
        /// <summary>
        /// Runs once on first use, so an assembly loaded afterwards does not change the result.
        /// </summary>
        static UnitTestDetector()
        {
            var testAssemblies = new[] {
            "Microsoft.VisualStudio.TestPlatform.TestFramework",
            "nunit.framework"
        };
            IsInUnitTest = AppDomain.CurrentDomain.GetAssemblies()
                                                  .Any(a => testAssemblies.Contains(a.GetName().Name));
        }

        public static bool IsInUnitTest { get; private set; }
    }
}
