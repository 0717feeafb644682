/*
 * Picks the list template for a HubBeacon from its Status alone. Extend, mirror and need-restart
 * all share the active template, disconnected uses the inactive one, connecting uses its own, and
 * every other status falls back to the base selector. The templates are assigned from outside
 * through the properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace WinDocker
{
    public class HubBeaconDataTemplateSelector : DataTemplateSelector
    {

        public DataTemplate ActiveBeaconTemplate { get; set; }
        public DataTemplate InactiveBeaconTemplate { get; set; }
        public DataTemplate HubBeaconSelectedTemplate { get; set; }
        public DataTemplate ConnectingHubBeaconTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // if the beacon has been selected, it show use selected items template
            HubBeacon hubBeacon = item as HubBeacon;
            // The item is cast with as and used at once, so the bound item must be a HubBeacon.
            if (hubBeacon.Status == HubBeaconStatus.StatusExtend || 
                hubBeacon.Status == HubBeaconStatus.StatusMirror ||
                hubBeacon.Status == HubBeaconStatus.StatusNeedRestart)
            {
                return ActiveBeaconTemplate;
            }
            else if (hubBeacon.Status == HubBeaconStatus.StatusDisconnected)
            {
                return InactiveBeaconTemplate;
            }
            else if (hubBeacon.Status == HubBeaconStatus.StatusConnecting)
            {
                return ConnectingHubBeaconTemplate;
            }
            else
            {
                // Statuses such as StatusDisconnecting reach this default DataTemplateSelector
                // result.
                return base.SelectTemplate(item, container);
            }
        }
    }
}
