// Stands in for Xamarin.Essentials.Share and ShareTextRequest (whose netstandard build throws): says what the
// share sheet would be given.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[Share] would share \"{request.Title}\":{Environment.NewLine}{request.Text}");
            return Task.CompletedTask;
        }
    }
}
