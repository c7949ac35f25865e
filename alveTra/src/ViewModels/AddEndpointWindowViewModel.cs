/*
 * Holds the bindable state of a window for adding an endpoint: a list of network machines with the
 * current selection, workgroup and domain names, flags that enable a workgroup search and a domain
 * search, a label for the machine list, and a message. Each settable property stores its backing
 * field and raises PropertyChanged only when the new value differs, so bound controls refresh once
 * per real change. The constructor starts the machine list empty, and the owning AppViewModel is
 * attached afterwards through a plain public field.
 */
using System.ComponentModel;
using System.Reflection;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;

namespace alveTra.ViewModels
{
    public class AddEndpointWindowViewModel : System.Windows.DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event into a local before testing it, so a handler removed on another thread
        /// between the null check and the call cannot leave a null delegate to invoke; with no
        /// handlers attached nothing is raised.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private System.Reflection.Assembly _assembly;

        /// <summary>
        /// Passes through the language held statically by ResourceStrings; it has no backing field
        /// and raises no notification, so a change of that language does not reach bindings through
        /// this class.
        /// </summary>
        public obdaLor.Model.Common.Enums.Language eLanguage
        {
            get { return obdaLor.Model.Common.ResourceStrings.eLanguage; }
        }

        #region Message

        private string _Message;
        public string Message
        {
            get { return _Message; }
            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    // The name passed must match the property name exactly or bound controls will
                    // not refresh; the same holds for every setter in this class.
                    RaisePropertyChanged("Message");
                }
            }
        }
        #endregion Message

        #region NetworkMachines

        private NetworkMachineList _NetworkMachines;
        public NetworkMachineList NetworkMachines
        {
            get { return _NetworkMachines; }
            set
            {
                // For the list this is a reference comparison unless NetworkMachineList defines
                // its own equality, so assigning another instance notifies even with the same
                // contents, while changes inside the current list raise nothing here.
                if (_NetworkMachines != value)
                {
                    _NetworkMachines = value;
                    RaisePropertyChanged("NetworkMachines");
                }
            }
        }
        #endregion NetworkMachines

        #region SelectedMachine

        private NetworkMachine _SelectedMachine;
        public NetworkMachine SelectedMachine
        {
            get { return _SelectedMachine; }
            set
            {
                if (_SelectedMachine != value)
                {
                    _SelectedMachine = value;
                    RaisePropertyChanged("SelectedMachine");
                }
            }
        }
        #endregion SelectedMachine

        #region IsNetworkMachinesVisible

        private bool _IsNetworkMachinesVisible;
        public bool IsNetworkMachinesVisible
        {
            get
            {
                // In the designer the machine list is always shown so it can be laid out; at run
                // time the stored flag decides.
                if (App.IsInDesignMode)
                    return true;
                return _IsNetworkMachinesVisible;
            }
            set
            {
                if (_IsNetworkMachinesVisible != value)
                {
                    _IsNetworkMachinesVisible = value;
                    RaisePropertyChanged("IsNetworkMachinesVisible");
                }
            }
        }
        #endregion IsNetworkMachinesVisible

        #region WorkgroupName

        private string _WorkgroupName;
        public string WorkgroupName
        {
            get { return _WorkgroupName; }
            set
            {
                if (_WorkgroupName != value)
                {
                    _WorkgroupName = value;
                    RaisePropertyChanged("WorkgroupName");
                }
            }
        }
        #endregion WorkgroupName

        #region DomainName

        private string _DomainName;
        public string DomainName
        {
            get { return _DomainName; }
            set
            {
                if (_DomainName != value)
                {
                    _DomainName = value;
                    RaisePropertyChanged("DomainName");
                }
            }
        }
        #endregion DomainName

        /// <summary>
        /// A public field rather than a property, so assigning it raises no PropertyChanged and
        /// bindings to it will not update.
        /// </summary>
        public AppViewModel OwnerViewModel;

        public AddEndpointWindowViewModel()
        {
            // Records the executing assembly, which is the one that contains this class.
            _assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Assigns the backing field directly, so no notification is raised, and bindings to
            // NetworkMachines get a non-null list before anything replaces it.
            _NetworkMachines = new obdaLor.Model.HostService.NetworkMachineList();
        }

        #region RunWorkgroupSearchEnabled
        private bool _RunWorkgroupSearchEnabled;
        /// <summary>
        /// Enables the workgroup search; as a bool field it starts false, like the domain flag
        /// below.
        /// </summary>
        public bool RunWorkgroupSearchEnabled
        {
            get { return _RunWorkgroupSearchEnabled; }
            set
            {
                if (_RunWorkgroupSearchEnabled != value)
                {
                    _RunWorkgroupSearchEnabled = value;
                    RaisePropertyChanged("RunWorkgroupSearchEnabled");
                }
            }
        }
        #endregion

        #region RunDomainSearchEnabled

        private bool _RunDomainSearchEnabled;
        public bool RunDomainSearchEnabled
        {
            get { return _RunDomainSearchEnabled; }
            set
            {
                if (_RunDomainSearchEnabled != value)
                {
                    _RunDomainSearchEnabled = value;
                    RaisePropertyChanged("RunDomainSearchEnabled");
                }
            }
        }

        #endregion

        #region NetworkMachinesLabel

        private string _NetworkMachinesLabel;
        /// <summary>
        /// Caption text for the machine list, null until first set.
        /// </summary>
        public string NetworkMachinesLabel
        {
            get { return _NetworkMachinesLabel; }
            set
            {
                if (_NetworkMachinesLabel != value)
                {
                    _NetworkMachinesLabel = value;
                    RaisePropertyChanged("NetworkMachinesLabel");
                }
            }
        }
        #endregion NetworkMachinesLabel

    }
}
