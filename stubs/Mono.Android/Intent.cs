// Stands in for Android.Content.Intent and Android.Net.Uri of Mono.Android: an intent says what it would start;
// ResolveActivity finds an app for it when its URI scheme is listed in NODEV2_INTENT_HANDLERS.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        /// <summary>
        /// The package manager and the action are ignored: unlike Android, which looks for an
        /// activity matching the whole intent, this stub decides by the data's scheme alone, and an
        /// intent with no data gets null.
        /// </summary>
        public ComponentName ResolveActivity(PackageManager pm)
        {
            var handlers = (Environment.GetEnvironmentVariable("NODEV2_INTENT_HANDLERS") ?? "mailto,market,http,https").Split(',');
            var scheme = Data?.Scheme;
            return handlers.Contains(scheme) ? new ComponentName() : null;
        }

        public override string ToString()
        {
            var extras = _extras.Select(e => e.Key + "=" + (e.Value is string[] list ? string.Join(";", list) : e.Value));
            return string.Join(" ", new[] { Action, Data?.ToString() }.Concat(extras).Where(s => s != null));
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public string Scheme => _text.Contains(":") ? _text.Substring(0, _text.IndexOf(':')) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}
