/*
 * Opens a mail app with recipients, subject and body filled in. It returns false, and starts
 * nothing, when no app can handle a mailto link.
 */
using Android.App;
using Android.Content;
using Android.Net;
using NodeV2.Service.Interface;

namespace NodeV2.Droid.Services
{
    public class AndroidMessageService : IMessageService
    {
        public bool SendEmail(string[] recipients, string subject, string messageBody)
        {
            Intent emailIntent = new Intent(Intent.ActionSendto);
            // NewTask is needed because the activity is started from the application context, not
            // from an activity.
            emailIntent.AddFlags(ActivityFlags.NewTask);
            emailIntent.SetData(Uri.Parse("mailto:"));
            emailIntent.PutExtra(Intent.ExtraEmail, recipients);
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            emailIntent.PutExtra(Intent.ExtraText, messageBody);

            // ResolveActivity returns null when no installed app accepts the intent, which
            // prevents StartActivity from throwing.
            if (emailIntent.ResolveActivity(Application.Context.PackageManager) != null)
            {
                Application.Context.StartActivity(emailIntent);
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
