using System;
using System.Collections.Concurrent;
using System.Diagnostics;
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
                var continueButton = first.ReadUntil(line => line.EndsWith(". [Continue]"));
                first.Type(continueButton.Split('.')[0].Trim());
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

        private sealed class Launcher : IDisposable
        {
            private readonly Process _process;
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

            public Launcher(string dataDir)
            {
                var start = new ProcessStartInfo("dotnet", "Android.Launcher.dll")
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                start.Environment["NODEV2_DATA_DIR"] = dataDir;
                start.Environment["NODEV2_OFFLINE"] = "1";
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) => _lines.Add(e.Data ?? "");
                _process.BeginOutputReadLine();
            }

            public string ReadUntil(Func<string, bool> wanted)
            {
                while (_lines.TryTake(out var line, TimeSpan.FromSeconds(60)))
                {
                    if (wanted(line))
                    {
                        return line;
                    }
                }
                throw new TimeoutException("The screen did not show the expected line.");
            }

            public void Type(string line) => _process.StandardInput.WriteLine(line);

            public void Dispose()
            {
                Type("quit");
                if (!_process.WaitForExit(30000))
                {
                    _process.Kill();
                }
                _process.Dispose();
            }
        }
    }
}
