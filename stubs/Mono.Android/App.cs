// Stand-in for Mono.Android (Xamarin.Android, not available here): activities, intents and the main thread of a device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Activity : Context
    {
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public void StartActivity(Type type)
        {
            Application.Start(type);
            if (GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                Finish();
            }
        }

        public void StartActivity(Intent intent)
        {
            // This only records the intent. Unlike Android, no activity or other app is resolved
            // or started.
            Application.StartedIntents.Add(intent);
        }

        public void Finish()
        {
            // Only OnDestroy runs here, unlike Android, which also calls OnPause and OnStop before
            // it.
            Looper.MainLooper.Post(() =>
            {
                if (Application.Activities.Remove(this))
                {
                    OnDestroy();
                }
            });
        }
    }

    public class Application : Context
    {
        #region Host API

        public static string Package { get; set; } = "com.example.tvguide";
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        public static void LaunchMainActivity(Assembly assembly)
        {
            Start(assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
        }

        internal static void Start(Type type)
        {
            Looper.MainLooper.Post(() =>
            {
                // Only OnCreate is called, whereas Android follows it with OnStart and OnResume.
                var activity = (Activity)Activator.CreateInstance(type);
                Activities.Add(activity);
                activity.OnCreate(null);
            });
        }

        #endregion
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public string PackageName => Android.App.Application.Package;
    }

    [Flags]
    public enum ActivityFlags
    {
        NewDocument = 0x80000,
        MultipleTask = 0x8000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionEdit = "android.intent.action.EDIT";

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }
        public string Type { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
}

namespace Android.OS
{
    public class Bundle : Dictionary<string, object>
    {
    }

    public class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        public Action<Action> Poster { get; set; }

        /// <summary>
        /// With no Poster set, the action runs at once on the calling thread, unlike Android's
        /// Handler.Post, which queues it on the looper to run later.
        /// </summary>
        public void Post(Action action)
        {
            if (Poster == null)
            {
                action();
            }
            else
            {
                Poster(action);
            }
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private string _text;

        public static Uri Parse(string uriString) => new Uri { _text = uriString };

        public override string ToString() => _text;
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}
