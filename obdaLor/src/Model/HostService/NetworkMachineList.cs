using obdaLor.Model.Common;

namespace obdaLor.Model.HostService
{
    /// <summary>
    /// The machines a network search found.
    /// </summary>
    public class NetworkMachineList : ExObservableCollection<NetworkMachine>
    {
    }
}
