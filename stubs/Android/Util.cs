// Stand-in for Android.Util.Log, Android.Provider.Settings and Android.Runtime (Xamarin.Android): the log goes to standard
// error; the Android ID is made once for this phone and kept in a file under LocalApplicationData.
using System;
using System.IO;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return 0;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? Stored(AndroidId, () => Guid.NewGuid().ToString("N").Substring(0, 16)) : null;
        }

        /// <summary>The value kept in the phone's file of that name, made on first read.</summary>
        internal static string Stored(string name, Func<string> make)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "phone");
            var file = Path.Combine(dir, name);
            if (File.Exists(file))
                return File.ReadAllText(file);
            Directory.CreateDirectory(dir);
            var value = make();
            File.WriteAllText(file, value);
            return value;
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Namespace anchor: the head imports Android.Runtime but uses none of its members.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
