// Stands in for Android's part of starting an app: gives it its data folder, creates the [Application] class and
// the MainLauncher activity of NodeV2.Droid and runs their lifecycle on the main looper (the UI thread).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Launcher
{
    public sealed class AndroidApp
    {
        readonly Handler _mainThread = new Handler(Looper.MainLooper);
        Activity _activity;

        AndroidApp()
        {
        }

        /// <summary>
        /// Starts the app as Android does. Its data folder is dataDir, else NODEV2_DATA_DIR, else
        /// &lt;local app data&gt;/&lt;package name&gt;: HOME, with files/ as SpecialFolder.Personal (Android's files dir).
        /// </summary>
        public static AndroidApp Start(string dataDir = null)
        {
            var assembly = Assembly.Load(new AssemblyName("NodeV2.Droid"));
            dataDir = dataDir ?? Environment.GetEnvironmentVariable("NODEV2_DATA_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), new ContextWrapper().PackageName);
            SetEnvironmentFolder("HOME", dataDir);
            SetEnvironmentFolder("XDG_DOCUMENTS_DIR", Path.Combine(dataDir, "files"));
            SetEnvironmentFolder("XDG_DATA_HOME", Path.Combine(dataDir, ".local", "share"));

            var applicationType = assembly.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute)));
            var activityType = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var app = new AndroidApp();
            app.OnUiThread(() =>
            {
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                app._activity = (Activity)Activator.CreateInstance(activityType);
                app.Call("OnCreate", (Bundle)null);
                app.Call("OnStart");
                app.Call("OnResume");
            });
            return app;
        }

        /// <summary>Ends the activity as Android does when the app is closed.</summary>
        public void Stop()
        {
            OnUiThread(() =>
            {
                Call("OnPause");
                Call("OnStop");
                Call("OnDestroy");
            });
        }

        public void OnUiThread(Action action)
        {
            OnUiThread(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>Runs func on the UI thread and waits for it; on the UI thread itself it runs at once, as runOnUiThread does.</summary>
        public T OnUiThread<T>(Func<T> func)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                return func();
            }
            var result = new TaskCompletionSource<T>();
            _mainThread.Post(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            try
            {
                return result.Task.Result;
            }
            catch (AggregateException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        void Call(string lifecycleMethod, params object[] args)
        {
            try
            {
                typeof(Activity).GetMethod(lifecycleMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_activity, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        static void SetEnvironmentFolder(string name, string path)
        {
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable(name, path);
        }
    }
}
