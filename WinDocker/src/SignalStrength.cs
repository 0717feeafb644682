/*
 * Three signal strength levels, numbered 0 to 2 in declared order.
 */
using UniversalBeacon.Library.Core.Entities;

namespace WinDocker
{
    public enum SignalStrength
    {
        Low,
        Medium,
        High
    }
}
