/*
 * Names the hub states a beacon can report.
 */
using System.Net.NetworkInformation;
using System.Security.Policy;
using UniversalBeacon.Library.Core.Entities;
using WinDocker.Properties;

namespace WinDocker
{
    public enum HubBeaconStatus
    {
        StatusDisconnected,
        /// <summary>
        /// Aliases value 0, so StatusMirror is 1 and both names compare equal.
        /// </summary>
        StatusAvailable = StatusDisconnected,
        StatusMirror,
        StatusExtend,
        StatusConnecting,
        StatusDisconnecting,
        StatusNeedRestart
    }
}
