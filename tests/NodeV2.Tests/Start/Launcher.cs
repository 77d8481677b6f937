using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NodeV2.Tests.Start
{
    /// <summary>
    /// The launcher in its own process on an offline phone (settings added as env vars), driven through its text
    /// screen: lines are read as printed, Screen holds the lines of the last page printed.
    /// </summary>
    internal sealed class Launcher : IDisposable
    {
        private readonly Process _process;
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public Launcher(string dataDir, params (string Name, string Value)[] settings)
        {
            var start = new ProcessStartInfo("dotnet", "Android.Launcher.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["NODEV2_DATA_DIR"] = dataDir;
            start.Environment["NODEV2_OFFLINE"] = "1";
            foreach (var setting in settings)
            {
                start.Environment[setting.Name] = setting.Value;
            }
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => _lines.Add(e.Data ?? "");
            _process.BeginOutputReadLine();
        }

        public List<string> Screen { get; } = new List<string>();

        public string ReadUntil(Func<string, bool> wanted)
        {
            while (_lines.TryTake(out var line, TimeSpan.FromSeconds(60)))
            {
                if (line.StartsWith("== "))
                {
                    Screen.Clear();
                }
                Screen.Add(line);
                if (wanted(line))
                {
                    return line;
                }
            }
            throw new TimeoutException("The screen did not show the expected line.");
        }

        /// <summary>Taps the element of the last page printed whose text ends with label.</summary>
        public void Tap(string label) => Type(Screen.Last(line => line.EndsWith(". " + label)).Split('.')[0].Trim());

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
