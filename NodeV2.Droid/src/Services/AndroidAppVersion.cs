/*
 * Reports the installed package's version name, looking it up in the package manager on every read
 * of Version.
 */
using System;
using Android.App;
using Android.Content.PM;
using NodeV2.ViewModels.Interfaces;

namespace NodeV2.Droid.Services
{
    public class AndroidAppVersion : IAppVersion
    {
        public string Version
        {
            get
            {
                var context = Application.Context;
                var version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                return version;
            }
        }
    }
}
