/*
 * Keeps service list entries in an observable collection and adds a Loaded flag that raises a
 * change notification whenever its value flips.
 */
using System.ComponentModel;
using System.Windows;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.welderiaWCFService;
using obdaLor.ViewModels;

namespace alveTra.ViewModels.Collections
{
    public class ServiceCollection : ExObservableCollection<ServiceCollectionItem>
    {
        private bool _loaded;
        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                // Comparing first means assigning Loaded its current value raises no event.
                if (_loaded != value)
                {
                    _loaded = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Loaded"));
                }
            }
        }

        public ServiceCollection()
            : base()
        {
        }
    }
}
