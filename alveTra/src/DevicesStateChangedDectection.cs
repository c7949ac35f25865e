using System.Management;

namespace alveTra
{
    /// <summary>
    /// Watches for devices attached to or removed from this machine (USB drives holding data
    /// cores among them) through WMI; its watcher raises EventArrived for each change once started.
    /// </summary>
    public class DevicesStateChangedDectection
    {
        public ManagementEventWatcher USBManagementEventWatcher { get; private set; }
    }
}
