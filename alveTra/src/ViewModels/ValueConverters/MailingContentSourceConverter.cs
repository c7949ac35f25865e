/*
 * Turns a mailing item's content source into the text shown for it in a binding. The two known
 * sources each map to a localized resource string, and any other source gives an empty string.
 * Binding back hands the value through unchanged.
 */
using System;
using System.Text;
using System.Windows.Data;
using obdaLor.Model.Common;
using obdaLor.Model.DataContract;

namespace alveTra.ViewModels.ValueConverters
{
    [ValueConversion(typeof(MailingItem.eContentSource), typeof(String))]
    public class MailingContentSourceConverter : IValueConverter
    {
        Object IValueConverter.Convert(Object value, Type targetType,
                Object parameter, System.Globalization.CultureInfo culture)
        {
            string displayValue = string.Empty;

            // The cast sits outside the try block. Only the resource lookups are covered by the
            // catch, which returns whatever text was set before the failure.
            MailingItem.eContentSource contentSource = (MailingItem.eContentSource)value;
            try
            {
                switch (contentSource)
                {
                    case MailingItem.eContentSource.mcsDisk:
                        displayValue = Utils.GetResourceString(178);
                        break;
                    case MailingItem.eContentSource.mcsFtp:
                        displayValue = Utils.GetResourceString(177);
                        break;
                }
                return displayValue;
            }
            catch (Exception)
            {
                return displayValue;
            }
        }

        Object IValueConverter.ConvertBack(Object value, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the bound value as it is, with no reverse lookup from display text to enum.
            return value;
        }
    }
}
