using System;
using System.IO;
using Xunit;

namespace NodeV2.Tests.Start
{
    /// <summary>
    /// The program's start: the launcher runs in its own process (as on a phone, each start is a new process) on an
    /// offline phone and is driven through its text screen: the welcome page on a first run, Continue leads to the
    /// tabs with the Connect page listing the stand-in controllers, and the next start shows the tabs at once.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FirstRunWelcomesThenConnectListsControllers_NextStartShowsTabs()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "nodev2-start-" + Guid.NewGuid().ToString("N"));

            using (var first = new Launcher(dataDir))
            {
                Assert.Equal("== WelcomePage ==", first.ReadUntil(line => line.StartsWith("== ")));
                first.ReadUntil(line => line.EndsWith(". [Continue]"));
                first.Tap("[Continue]");
                Assert.Equal("== Connect ==", first.ReadUntil(line => line.StartsWith("== ")));
                first.ReadUntil(line => line.EndsWith(". > Back Yard"));
                first.ReadUntil(line => line.EndsWith(". > Front Yard"));
            }

            using (var next = new Launcher(dataDir))
            {
                Assert.Equal("== Connect ==", next.ReadUntil(line => line.StartsWith("== ")));
                Assert.StartsWith("tabs: [Connect]", next.ReadUntil(line => true));
            }
        }
    }
}
