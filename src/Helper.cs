using System;
using System.Globalization;
using System.Text.Json;

namespace NQueryManager
{
    public static class Helper
    {
        /// <summary>
        /// JSON text of one field: null for DBNull, bool and numbers bare, DateTime as a quoted
        /// ISO 8601 string, anything else as an escaped quoted string.
        /// </summary>
        public static string JsonValue(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
                return "null";
            TypeCode code = Type.GetTypeCode(type);
            if (code == TypeCode.Boolean || (code >= TypeCode.SByte && code <= TypeCode.DateTime))
                return JsonSerializer.Serialize(value, type);
            return JsonSerializer.Serialize(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }

}
