using System;
using System.ComponentModel;

namespace Zalmelin.Security.CCVMS.Core
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] text of an enum value, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes.Length > 0)
                    return attributes[0].Description;
            }
            return value.ToString();
        }
    }
}
