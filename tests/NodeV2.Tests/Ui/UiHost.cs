using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NodeV2.Tests.Ui
{
    /// <summary>
    /// The headless Forms device the pages run on, as the Android head starts it; work is done on its UI thread.
    /// </summary>
    internal static class UiHost
    {
        static UiHost()
        {
            Forms.Init(Android.App.Application.Context, null);
        }

        public static T OnUi<T>(Func<T> work) => Device.InvokeOnMainThreadAsync(work).GetAwaiter().GetResult();

        public static void OnUi(Func<Task> work) => Device.InvokeOnMainThreadAsync(work).GetAwaiter().GetResult();
    }
}
