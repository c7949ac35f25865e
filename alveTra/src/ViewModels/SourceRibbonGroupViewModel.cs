/*
 * Keeps the source ribbon group's state: which buttons show, the machines that host data core
 * sources, and the endpoints connected to. The constructor hooks the DataCoreSources collection,
 * and each Add, Remove or Reset there is mirrored into Machines, skipping machines already listed.
 * The locations button is shown after an add leaves Machines non-empty and hidden when Machines
 * empties or is reset. UpdateDataCoreSourcesDataContext merges the discovered sources from
 * settings into that collection. Making an endpoint active also mounts it, and ActiveSubscription
 * is read through the active endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.ServiceModel;

using alveTra.ViewModels.Collections;

using obdaLor.Model.Common;
using static obdaLor.Model.Common.Helpers;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.HostService;
using obdaLor.Models;

namespace alveTra.ViewModels
{
    public class SourceRibbonGroupViewModel : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region eLanguage
        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }
        #endregion

        #region Properties and Fields

        private bool IsInDesignMode
        {
            get
            {
                return App.IsInDesignMode;
            }
        }

        private bool _IsVisible;
        public bool IsVisible
        {
            get { return IsInDesignMode || _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    this._IsVisible = value;
                    this.RaisePropertyChanged("IsVisible");
                }
            }
        }

        private bool _IsLocationsButtonVisible;
        public bool IsLocationsButtonVisible
        {
            // This and the two other button flags read true in the designer whatever was set.
            get { return IsInDesignMode || _IsLocationsButtonVisible; }
            set
            {
                if (_IsLocationsButtonVisible != value)
                {
                    this._IsLocationsButtonVisible = value;
                    this.RaisePropertyChanged("IsLocationsButtonVisible");
                }
            }
        }

        private bool _IsServicesButtonVisible;
        public bool IsServicesButtonVisible
        {
            get { return IsInDesignMode || _IsServicesButtonVisible; }
            set
            {
                if (_IsServicesButtonVisible != value)
                {
                    this._IsServicesButtonVisible = value;
                    this.RaisePropertyChanged("IsServicesButtonVisible");
                }
            }
        }

        private bool _IsPurchasedButtonVisible;
        public bool IsPurchasedButtonVisible
        {
            get { return IsInDesignMode || _IsPurchasedButtonVisible; }
            set
            {
                if (_IsPurchasedButtonVisible != value)
                {
                    this._IsPurchasedButtonVisible = value;
                    this.RaisePropertyChanged("IsPurchasedButtonVisible");
                }
            }
        }

        private ConnectionMachineCollection _Machines;
        public ConnectionMachineCollection Machines
        {
            get { return this._Machines; }
            set
            {
                if(this._Machines != value)
                {
                    this._Machines = value;
                    this.RaisePropertyChanged("Machines");
                }
            }
        }

        private DataCoreSources _DataCoreSources;
        public DataCoreSources DataCoreSources
        {
            get { return this._DataCoreSources; }
            set
            {
                if (this._DataCoreSources != value)
                {
                    _DataCoreSources = value;
                    this.RaisePropertyChanged("DataCoreSources");
                }
            }
        }

        #endregion

        public SourceRibbonGroupViewModel() {
            // Machines goes through its setter, while the sources collection is set on the field
            // and hooked at once. Only this first collection is subscribed, so a collection
            // assigned later through DataCoreSources does not reach the handler.
            this.Machines = new ConnectionMachineCollection();
            _DataCoreSources = new DataCoreSources();
            _DataCoreSources.CollectionChanged += new NotifyCollectionChangedEventHandler(OnDataCoreSourcesCollectionChanged);
        }

        private void OnDataCoreSourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset empties Machines and hides the locations button. Actions other than Reset,
            // Add and Remove leave Machines and the button unchanged.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Machines.Clear();
                this.IsLocationsButtonVisible = false;
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {

                foreach (DataCoreSource oSource in e.NewItems)
                {
                    ConnectionMachineCollectionItem oItem = new ConnectionMachineCollectionItem(oSource.MachineName);
                    // A source whose machine is already in Machines, by the collection's Contains
                    // test, is not listed a second time.
                    if (!this.Machines.Contains(oItem))
                    {
                        this.Machines.Add(oItem);
                    }
                    // Checked for each added source, so the button shows as soon as Machines holds
                    // an entry.
                    if (this.Machines.Count > 0)
                    {
                        this.IsLocationsButtonVisible = true;
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (DataCoreSource oSource in e.OldItems)
                {
                    // The name test below ignores case, so a remaining source on BUILD01 keeps the
                    // entry when a source on build01 is removed.
                    ConnectionMachineCollectionItem oItem = new ConnectionMachineCollectionItem(oSource.MachineName);
                    // There is only one entry per machine name; it is dropped once no source on
                    // that machine remains.
                    if (!this.DataCoreSources.Any(s => string.Equals(s.MachineName, oSource.MachineName, StringComparison.CurrentCultureIgnoreCase)))
                        this.Machines.Remove(oItem);

                    // Checked for each removed source, so the button hides as soon as the last
                    // machine entry goes.
                    if (this.Machines.Count == 0)
                    {
                        this.IsLocationsButtonVisible = false;
                    }
                }
            }
        }

        #region IPropertyNotify
        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Machines
        /// <summary>
        /// Synchronizes the Machines propertty with the DataContext
        /// </summary>
        public void UpdateMachinesDataContext()
        {
            // Replaces the collection rather than copying into it, so the handler's later edits
            // act on the collection taken from settings. The locations button is not recomputed
            // here.
            Machines = alveTra.Settings.Pricebooks.Default.ConnectionMachines;
        }
        #endregion

        #region DataCoreSources

        private welderiaEndpoint _ActiveEndpoint;
        /// <summary>
        /// The machine connected to; each one made active is also mounted.
        /// </summary>
        public welderiaEndpoint ActiveEndpoint
        {
            get { return this._ActiveEndpoint; }
            set
            {
                if (this._ActiveEndpoint != value)
                {
                    this._ActiveEndpoint = value;
                    // Mounting is keyed by EndpointUrl, so an endpoint whose URL is already
                    // mounted is not added again. Setting null clears the active endpoint but
                    // leaves the mounted list as it was.
                    if (value != null && MountedEndpoints.EndpointByURL(value.EndpointUrl) == null)
                    {
                        MountedEndpoints.Add(value);
                    }
                    // Raised after mounting, so a listener already finds the new endpoint in
                    // MountedEndpoints.
                    this.RaisePropertyChanged("ActiveEndpoint");
                }
            }
        }

        /// <summary>
        /// Readonly and created here, so MountedEndpoints is never null and is always the same
        /// collection object.
        /// </summary>
        private readonly welderiaEndpoints _MountedEndpoints = new welderiaEndpoints();
        /// <summary>
        /// The machines connected to in this session.
        /// </summary>
        public welderiaEndpoints MountedEndpoints
        {
            get { return this._MountedEndpoints; }
        }

        /// <summary>
        /// The subscription open on the active machine; null while none is.
        /// </summary>
        public welderiaSubscription ActiveSubscription
        {
            // Worked out on each read; this class raises no notice for it, not even when
            // ActiveEndpoint changes.
            get { return (ActiveEndpoint == null) ? null : ActiveEndpoint.CurrentSubscription; }
        }

        public void UpdateDataCoreSourcesDataContext()
        {
            // The discovered sources from settings are read into a new DataCoreSources, and each
            // one is matched by IndexOf. A new source goes through Add, and a source already
            // present is overwritten in place.
            DataCoreSources sources = new DataCoreSources(alveTra.Settings.Pricebooks.Default.DiscoveredDataCoreSources);
            foreach (DataCoreSource oSource in sources)
            {
                int index = this.DataCoreSources.IndexOf(oSource);
                if (index == -1)
                {
                    this.DataCoreSources.Add(oSource);
                }
                else
                {
                    // Sources missing from settings are not removed by this merge, so the
                    // collection only grows or is updated here.
                    this.DataCoreSources[index] = oSource;
                }
            }
            // The collection object is unchanged, so this notice is what tells bindings on
            // DataCoreSources to re-read it.
            this.RaisePropertyChanged("DataCoreSources");
        }
        #endregion

    }
}
