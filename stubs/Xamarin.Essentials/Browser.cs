// Stands in for Xamarin.Essentials.Browser (whose netstandard build throws): says which page it would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[Browser] would open {uri}");
            return Task.CompletedTask;
        }
    }
}
