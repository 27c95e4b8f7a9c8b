using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;

namespace DrariRel
{
    // A failure whose message is fit to show to the user.
    public sealed class PlayerException : Exception
    {
        public PlayerException(string message) : base(message) { }
    }

    // Reads the loosely typed trees JavaScriptSerializer gives for provider and server answers.
    public static class Json
    {
        public static JavaScriptSerializer Serializer()
        {
            // Lifting the length cap to int.MaxValue lets large provider lists parse, and a
            // recursion limit of 256 allows deeply nested answers.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 256 };
        }

        public static object Get(object value, string name)
        {
            var map = value as IDictionary<string, object>;
            object found;
            // A value that is not a map, or a name that is absent, yields null instead of
            // throwing, so lookups can be chained.
            return map != null && map.TryGetValue(name, out found) ? found : null;
        }

        public static string Text(object value, string name)
        {
            // A missing name yields an empty string, never null, and numbers are formatted with
            // the invariant culture.
            return Convert.ToString(Get(value, name), CultureInfo.InvariantCulture) ?? "";
        }

        public static IEnumerable<object> Items(object value)
        {
            var map = value as IDictionary<string, object>;
            if (map != null) return map.Values;
            // A map yields its values, a string is not split into characters, and anything not
            // enumerable yields an empty sequence.
            return value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>() : Enumerable.Empty<object>();
        }
    }
}
