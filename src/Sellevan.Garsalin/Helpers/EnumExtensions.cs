using System;
using System.Linq;

namespace Sellevan.Garsalin.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the request field in the enum value's EnumInfo attribute if exists; otherweise empty string
        /// </summary>
        public static string GetRequestKeyField<TEnum>(this TEnum @enum) where TEnum : Enum
        {
            var attribute = GetEnumInfoAttribute(@enum, out _);
            return attribute?.RequestKey ?? "";
        }

        /// <summary>
        /// Gets the response field in the enum value's EnumInfo attribute if exists; otherweise empty string
        /// </summary>
        public static string GetResponseKeyField<TEnum>(this TEnum @enum) where TEnum : Enum
        {
            var attribute = GetEnumInfoAttribute(@enum, out _);
            return attribute?.ResponseKey ?? "";
        }

        /// <summary>
        /// Returns null when the member has no EnumInfo attribute, which gives callers their
        /// empty-string fallback. If there are several, the first found is used.
        /// </summary>
        private static EnumInfoAttribute GetEnumInfoAttribute<TEnum>(TEnum enumValue, out string fieldName) where TEnum : Enum
        {
            var enumType = typeof (TEnum);
            // A value with no named member, such as a cast integer, gives a null name, and
            // GetField then throws.
            fieldName = Enum.GetName(typeof (TEnum), enumValue);
        
            var memInfo = enumType.GetField(fieldName);
            return (EnumInfoAttribute) memInfo.GetCustomAttributes(typeof (EnumInfoAttribute), true).FirstOrDefault();
        }
    }
}
