/*
 * Builds the list of rows and the language choice for a program settings window.
 * LoadProgramSettings flattens the General, Pricebooks and Search settings classes into one
 * collection of description/value rows, each keeping the SettingsProperty it came from, and
 * expands collection-valued Pricebooks settings into one row per element. The language choice is
 * saved to the General settings and copied into the ResourceStrings singleton as an enum and a
 * CultureInfo. The IsLanguageEnglish and IsLanguageFrench flags go through the eLanguage setter,
 * and changes are announced through PropertyChanged for bindings.
 */
using System.Configuration;
using System.ComponentModel;
using System.Windows;
using alveTra.ViewModel_Collections;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;
using alveTra.ViewModels.Collections;
using alveTra.Settings;
using System.Collections.Specialized;

namespace alveTra.ViewModels
{
    public class ProgramSettingsWindowViewModel : DependencyObject, INotifyPropertyChanged
    {
        #region Properties
            #region Bindings
            private ExObservableCollection<ProgramSettingsCollectionItem> _ProgramSettings;

            #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation; with no subscribers nothing is
        /// raised.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Bindings

        public ExObservableCollection<ProgramSettingsCollectionItem> ProgramSettings
        {
            get
            {
                return _ProgramSettings;
            }
            set
            {
                // Only a different instance raises the notification; assigning the same collection
                // again is silent.
                if (_ProgramSettings != value)
                {
                    _ProgramSettings = value;
                    RaisePropertyChanged("ProgramSettings");
                }
            }
        }

        public Language eLanguage
        {
            get
            {
                // The getter reads the singleton, while the setter compares against the saved
                // General setting; the setter keeps the two in step.
                return ResourceStrings.eLanguage;
            }
            set
            {
                // Assigning the language that is already saved does nothing: there is no save, no
                // culture change and no notification.
                if (Settings.General.Default.Language != value)
                {
                    // The choice is saved before the singleton is updated.
                    Settings.General.Default.Language = value;
                    Settings.General.Default.Save();

                    //Update the language in the singleton
                    if (value == Language.French)
                        ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("fr-CA");
                    else if (value == Language.English)
                        ResourceStrings.CultureInfo = new System.Globalization.CultureInfo("en-US");

                    // A language other than French or English still updates the enum here but
                    // keeps the previous CultureInfo. Example: French sets the culture to fr-CA
                    // and then the enum to French.
                    ResourceStrings.eLanguage = value;
                    RaisePropertyChanged("eLanguage");
                }
            }
        }
        #region PageStuff

        private bool _IsLanguageEnglish;
        public bool IsLanguageEnglish
        {
            get
            {
                return _IsLanguageEnglish;
            }
            set
            {
                if (_IsLanguageEnglish != value)
                {
                    _IsLanguageEnglish = value;
                    RaisePropertyChanged("IsLanguageEnglish");

                    // Only a true value changes the language. Clearing the flag leaves the saved
                    // language as it is and just tells bindings to read eLanguage again.
                    if (value == true)
                        eLanguage = Language.English;
                    else
                        RaisePropertyChanged("eLanguage");

                }
            }
        }

        private bool _IsLanguageFrench;
        public bool IsLanguageFrench
        {
            get
            {
                return _IsLanguageFrench;
            }
            set
            {
                if (_IsLanguageFrench != value)
                {
                    _IsLanguageFrench = value;
                    RaisePropertyChanged("IsLanguageFrench");

                    // Works like IsLanguageEnglish: true stores French, and false only refreshes
                    // eLanguage.
                    if (value == true)
                        eLanguage = Language.French;
                    else
                        RaisePropertyChanged("eLanguage");

                    
                }
            }
        }

        private bool _IsResetButtonVisible;
        public bool IsResetButtonVisible
        {
            get
            {
                return _IsResetButtonVisible;
            }
            set
            {
                if (_IsResetButtonVisible != value)
                {
                    _IsResetButtonVisible = value;
                    RaisePropertyChanged("IsResetButtonVisible");

                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region Constructor

        public ProgramSettingsWindowViewModel()
        {
            // Rows are built before eLanguage is announced.
            LoadProgramSettings();
            
            RaisePropertyChanged("eLanguage");
        }

        #endregion

        #region Methods

        public void LoadProgramSettings()
        {
            // Assigning through the property replaces any earlier rows and raises ProgramSettings
            // once, so each call rebuilds the list from scratch.
            ProgramSettings = new ExObservableCollection<ProgramSettingsCollectionItem>();

            // Rows are listed in a fixed order: general settings, then zendario settings, then
            // search settings.
            foreach (SettingsPropertyValue settingsPropertyValue in LoadedValues(Settings.General.Default))
            {
                // Each row keeps its SettingsProperty, so it can be traced back to the setting it
                // shows.
                ProgramSettings.Add(new ProgramSettingsCollectionItem { Description = settingsPropertyValue.Name, Value = settingsPropertyValue.PropertyValue, SettingsProperty = settingsPropertyValue.Property });
            }

            foreach (SettingsPropertyValue settingsPropertyValue in LoadedValues(alveTra.Settings.Pricebooks.Default))
            {
                // A string collection is spread out as one row per entry, all labelled "Discovered
                // Data Core" and sharing one SettingsProperty. For example, three strings give
                // three rows and an empty collection gives none.
                if (settingsPropertyValue.PropertyValue is StringCollection)
                {
                    StringCollection strings = (StringCollection)settingsPropertyValue.PropertyValue;
                    foreach (string value in strings)
                        ProgramSettings.Add(new ProgramSettingsCollectionItem { Description = "Discovered Data Core", Value = value, SettingsProperty = settingsPropertyValue.Property });

                    // Skips the generic single row for a setting that has already been expanded.
                    continue;
                }


                if (settingsPropertyValue.PropertyValue is ConnectionMachineCollection)
                {
                    ConnectionMachineCollection connections = (ConnectionMachineCollection)settingsPropertyValue.PropertyValue;
                    // Each connection becomes its own row, labelled with its Description and
                    // valued with its machine name.
                    foreach (ConnectionMachineCollectionItem con in connections)
                        ProgramSettings.Add(new ProgramSettingsCollectionItem { Description = con.Description, Value = con.MachineName, SettingsProperty = settingsPropertyValue.Property });

                    continue;
                }
                // Any other zendario setting is shown as one row under its setting name.
                ProgramSettings.Add(new ProgramSettingsCollectionItem { Description = settingsPropertyValue.Name, Value = settingsPropertyValue.PropertyValue, SettingsProperty = settingsPropertyValue.Property });
            }

            foreach (SettingsPropertyValue settingsPropertyValue in LoadedValues(alveTra.Settings.Search.Default))
            {
                ProgramSettings.Add(new ProgramSettingsCollectionItem { Description = settingsPropertyValue.Name, Value = settingsPropertyValue.PropertyValue, SettingsProperty = settingsPropertyValue.Property });
            }

            // Raised again once every row has been added, so bindings that read the property again
            // see the full list.
            RaisePropertyChanged("ProgramSettings");
        }

        /// <summary>
        /// The values of every setting of the class. After a Reset the class holds none until
        /// each is read again, so each is read first.
        /// </summary>
        private static SettingsPropertyValueCollection LoadedValues(ApplicationSettingsBase settings)
        {
            foreach (SettingsProperty property in settings.Properties)
            {
                // Only the side effect of this read matters; the value itself is discarded.
                object value = settings[property.Name];
            }
            return settings.PropertyValues;
        }
        #endregion
    }
}
