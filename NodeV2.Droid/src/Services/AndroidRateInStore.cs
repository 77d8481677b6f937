/*
 * Opens the app store's details page for this app's package through a market link.
 */
using Android.App;
using Android.Content;
using Android.Net;
using NodeV2.ViewModels.Interfaces;

namespace NodeV2.Droid.Services
{
    public class AndroidRateInStore : IRateInStore
    {
        private readonly Context _context;

        public AndroidRateInStore(Context context)
        {
            _context = context;
        }

        public void RateInStore()
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(Uri.Parse("market://details?id=" + _context.PackageName));
            // NewTask allows the store to be opened from a context that may not be an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }
    }
}
