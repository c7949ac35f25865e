using System;
using System.ComponentModel;
using System.Reflection;

namespace obdaLor.Model.Common.Enums
{
    /// <summary>
    /// Display names and image files of the enum values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The file name of the service's image in the program's Images folder, e.g. "eRSR.png".
        /// </summary>
        public static string ImageName(this Service service)
        {
            return service.ToString() + ".png";
        }

        public static string Description(this Service service)
        {
            return DescriptionOf(service);
        }

        public static string Description(this PriceRegion priceRegion)
        {
            return DescriptionOf(priceRegion);
        }

        /// <summary>
        /// The text of the value's Description attribute, or its name when it has none.
        /// </summary>
        private static string DescriptionOf(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (attribute != null)
                    return attribute.Description;
            }
            return value.ToString();
        }
    }
}
