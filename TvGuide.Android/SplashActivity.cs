/*
 * Launcher activity shown with the splash theme: it starts MainActivity only after at least a
 * minimum time has passed since OnCreate began, and NoHistory keeps it off the back stack.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace TvGuide.Droid
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    class SplashActivity : Activity
    {
        private static double MinSplashScreenTimeMS = 1000;

        protected override void OnCreate(Bundle bundle)
        {
            DateTime start = DateTime.Now;

            base.OnCreate(bundle);

            TimeSpan diff = DateTime.Now - start;
            if (diff.TotalMilliseconds < MinSplashScreenTimeMS)
            {
                // If base.OnCreate took 200 ms, this sleeps 800 ms; the int cast drops fractions.
                Thread.Sleep((int)(MinSplashScreenTimeMS - diff.TotalMilliseconds));
            }
            StartActivity(typeof(MainActivity));
        }
    }
}
