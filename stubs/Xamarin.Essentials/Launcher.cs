// Stands in for Xamarin.Essentials.Launcher (whose netstandard build throws): there is no other app on this
// machine to open a link with, so it says what it would open. It never throws, as some callers do not await it.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[Launcher] would open {uri}");
            return Task.CompletedTask;
        }
    }
}
