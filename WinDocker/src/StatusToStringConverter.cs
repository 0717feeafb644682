/*
 * Turns a HubBeaconStatus into the matching localized display string from the project resources.
 * StatusDisconnected and any status not listed both show the Disconnected text. Converting back
 * throws NotImplementedException, so the converter serves only bindings that never write back.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace WinDocker
{
    public class StatusToStringConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws unless the bound value is a boxed HubBeaconStatus, so a
            // null or a different type fails here.
            HubBeaconStatus status = (HubBeaconStatus)value;
            // Every branch below, including default, overwrites this starting value.
            string displaystr = Properties.Resources.Disconnected;
            switch (status)
            {
                case HubBeaconStatus.StatusMirror:
                    displaystr = Properties.Resources.Mirror;
                    break;
                case HubBeaconStatus.StatusExtend:
                    displaystr = Properties.Resources.Extend;
                    break;
                case HubBeaconStatus.StatusConnecting:
                    displaystr = Properties.Resources.Connecting;
                    break;
                case HubBeaconStatus.StatusDisconnecting:
                    displaystr = Properties.Resources.Disconnecting;
                    break;
                case HubBeaconStatus.StatusNeedRestart:
                    displaystr = Properties.Resources.Restarting;
                    break;
                default:
                    displaystr = Properties.Resources.Disconnected;
                    break;

            }
            return displaystr;        
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           throw new NotImplementedException();
        }
    }
}
