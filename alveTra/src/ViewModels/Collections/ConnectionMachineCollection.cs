using System;
using obdaLor.Model.Common;

namespace alveTra.ViewModels.Collections
{
    /// <summary>
    /// The content machines the user keeps in the locations list; stored in the Pricebooks
    /// settings. Each machine name is held once.
    /// </summary>
    [Serializable]
    public class ConnectionMachineCollection : ExObservableCollection<ConnectionMachineCollectionItem>
    {
    }
}
