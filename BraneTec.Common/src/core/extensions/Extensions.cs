using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BraneTec.Common.core.extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Adds a name=value pair to the query of the uri
        /// </summary>
        public static Uri AddQuery(this Uri uri, string name, string value)
        {
            var pair = Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty);
            var builder = new UriBuilder(uri);
            builder.Query = string.IsNullOrEmpty(builder.Query) || builder.Query == "?"
                ? pair
                : builder.Query.TrimStart('?') + "&" + pair;
            return builder.Uri;
        }

        /// <summary>
        /// Reads an object from base64 of its JSON
        /// </summary>
        public static T FromBase64<T>(this string data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
        }

        public static Color HTMLColorToColor(this string htmlColor)
        {
            return string.IsNullOrWhiteSpace(htmlColor) ? Color.Default : Color.FromHex(htmlColor);
        }

        /// <summary>
        /// Days since the given first day of the week
        /// </summary>
        public static int DayOfWeekS(this DateTime date, DayOfWeek firstDayOfWeek)
        {
            return ((int)date.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
        }

        /// <summary>
        /// The object as JSON content for a request
        /// </summary>
        public static HttpContent AsJson(this object obj)
        {
            return new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
        }
    }
}
