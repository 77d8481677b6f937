// Stands in for the Java.* types of Mono.Android (Xamarin.Android): Java.Lang.Object, Java.Util.Locale (from the
// current culture) and Java.IO.File (this machine's files).
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly CultureInfo _culture;

        Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        /// <summary>language_COUNTRY, with Java's old codes for Hebrew, Indonesian and Yiddish ("iw_IL").</summary>
        public override string ToString()
        {
            var parts = _culture.Name.Split('-');
            var language = parts[0] == "he" ? "iw" : parts[0] == "id" ? "in" : parts[0] == "yi" ? "ji" : parts[0];
            return parts.Length > 1 ? language + "_" + parts[parts.Length - 1] : language;
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string _path;

        public File(string pathname)
        {
            _path = pathname;
        }

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);

        public bool Exists() => System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);
    }
}
