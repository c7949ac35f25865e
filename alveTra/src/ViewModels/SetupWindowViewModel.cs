using System.Globalization;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the setup window: the language choice and the connection test's report.
    /// </summary>
    public class SetupWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The main window's view model when the main window owns the setup window.
        /// </summary>
        public AppViewModel OwnerViewModel { get; set; }

        private bool _IsLanguageEnglish;
        public bool IsLanguageEnglish
        {
            get { return _IsLanguageEnglish; }
            set
            {
                SetValue(ref _IsLanguageEnglish, value, "IsLanguageEnglish");
                if (value)
                    ChooseLanguage(Language.English, "en-US");
            }
        }

        private bool _IsLanguageFrench;
        public bool IsLanguageFrench
        {
            get { return _IsLanguageFrench; }
            set
            {
                SetValue(ref _IsLanguageFrench, value, "IsLanguageFrench");
                if (value)
                    ChooseLanguage(Language.French, "fr-CA");
            }
        }

        private bool _IsProxySettingsMessageVisible;
        public bool IsProxySettingsMessageVisible
        {
            get { return _IsProxySettingsMessageVisible; }
            set { SetValue(ref _IsProxySettingsMessageVisible, value, "IsProxySettingsMessageVisible"); }
        }

        private string _ProxySettingsMessage = string.Empty;
        /// <summary>
        /// The connection test's report; each result is appended.
        /// </summary>
        public string ProxySettingsMessage
        {
            get { return _ProxySettingsMessage; }
            set { SetValue(ref _ProxySettingsMessage, value, "ProxySettingsMessage"); }
        }

        /// <summary>
        /// Saves the language chosen and shows the Reader's texts in it from now on.
        /// </summary>
        private void ChooseLanguage(Language language, string culture)
        {
            if (Settings.General.Default.Language == language)
                return;

            Settings.General.Default.Language = language;
            Settings.General.Default.Save();
            ResourceStrings.CultureInfo = new CultureInfo(culture);
            ResourceStrings.eLanguage = language;
        }
    }
}
