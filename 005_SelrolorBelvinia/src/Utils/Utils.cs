using System;
using System.Collections.Generic;
using System.Globalization;

namespace Selrolor.Belvinia.Utils
{
    public static class Utils
    {
        private const string ISODateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        // ISO 8601 text (with or without fraction or offset) to a UTC DateTime
        public static DateTime FromISODateTimeFormat(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static string ToISODateTimeFormat(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(ISODateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static IList<IDictionary<string, object>> TryConvertToListOfDictionaries(IList<object> list)
        {
            var result = new List<IDictionary<string, object>>();
            foreach (var element in list)
            {
                var dict = element as IDictionary<string, object>;
                if (dict == null)
                {
                    throw new ArgumentException("List of dictionaries expected");
                }
                result.Add(dict);
            }
            return result;
        }
    }
}
