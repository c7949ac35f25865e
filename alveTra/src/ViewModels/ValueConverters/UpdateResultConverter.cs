/*
 * Picks the bullet image path that stands for a sync log update result, for use in a binding. Both
 * Fail results map to the red bullet, both Pass results to the green one, and NotPerformed to the
 * white one. Any other value gives an empty path. Binding back returns the value unchanged.
 */
using System;
using System.Text;
using System.Windows.Data;
using obdaLor.Model.DataAccess.SqlCeData.Database.SyncLog;

namespace alveTra.ViewModels.ValueConverters
{
    [ValueConversion(typeof(SyncLogItem), typeof(String))]
    public class UpdateResultConverter : IValueConverter
    {
        Object IValueConverter.Convert(Object value, Type targetType,
                Object parameter, System.Globalization.CultureInfo culture)
        {
            string resourceUri = "";
            SyncLogItem.SyncLogItemUpdateResult updateResult = (SyncLogItem.SyncLogItemUpdateResult)value;
            try
            {
                switch (updateResult)
                {
                    // Device-changed and no-device outcomes share one image, so only the pass/fail
                    // part of the result is shown.
                    case SyncLogItem.SyncLogItemUpdateResult.FailDeviceChanged:
                        resourceUri = "Images/bullet_red.png";
                        break;
                    case SyncLogItem.SyncLogItemUpdateResult.FailNoDevice:
                        resourceUri = "Images/bullet_red.png";
                        break;
                    case SyncLogItem.SyncLogItemUpdateResult.PassDeviceChanged:
                        resourceUri = "Images/bullet_green.png";
                        break;
                    case SyncLogItem.SyncLogItemUpdateResult.PassNoDevice:
                        resourceUri = "Images/bullet_green.png";
                        break;
                    case SyncLogItem.SyncLogItemUpdateResult.NotPerformed:
                        resourceUri = "Images/bullet_white.png";
                        break;
                }
                // Stays empty when the result matches none of the five cases above.
                return resourceUri;
            }
            catch (Exception)
            {
                return resourceUri;
            }
        }

        Object IValueConverter.ConvertBack(Object value, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverse conversion is a pass-through, since an image path cannot be mapped back to a
            // result.
            return value;
        }
    }
}
