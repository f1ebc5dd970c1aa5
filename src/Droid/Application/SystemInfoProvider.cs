/*
 * Describes the device and this app using Android Build constants and the package manager. The
 * data is built on first access and cached, and the string helpers read from that cached copy.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using JalvaLix.Droid.Application;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Droid.Application
{
    public class SystemInfoProvider : ISystemInfoProvider
    {
        SystemInfo systemInfo;
        public SystemInfo SystemInfo
        {
            get
            {
                // The first access builds the object and later accesses return the same instance.
                // ApplicationVersion is the versionName of this app's own package.
                return systemInfo ?? (systemInfo = new SystemInfo
                {
                    Name = Build.Model,
                    Version = Build.VERSION.Release,
                    OS = "Android",
                    Device = Build.Model,
                    Brand = Build.Brand,
                    Manufacturer = Build.Manufacturer,
                    ApplicationVersion = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName
                });
            }
        }

        public string GetOperatingSystemInfo()
        {
            // For example, the result reads "Name=<model>;OS=Android;Version=<release>".
            return string.Format("Name={0};OS={1};Version={2}", SystemInfo.Name, SystemInfo.OS, SystemInfo.Version);
        }

        public string GetApplicationVersion()
        {
            return SystemInfo.ApplicationVersion;
        }
    }
}
