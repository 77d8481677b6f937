// The program's start: launches NodeV2.Droid as Android would and runs the text screen on this console.
using System;

namespace Android.Launcher
{
    public static class Program
    {
        public static void Main()
        {
            var app = AndroidApp.Start();
            new Screen(app, Console.Out).Run(Console.In);
            app.Stop();
        }
    }
}
