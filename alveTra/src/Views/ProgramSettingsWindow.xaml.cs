/*
 * Code-behind for the program settings dialog. On Loaded it takes its view model from the
 * DataContext, and on ContentRendered it sets the language flag from the saved General setting.
 * The Reset button returns the General, Pricebooks and Search settings to their defaults, saves
 * them, and has the view model reload them. Both later handlers use the ViewModel field that
 * OnLoaded sets.
 */
using System;
using System.Windows;
using System.ComponentModel;
using obdaLor.Model;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
using alveTra.ViewModels;
using alveTra.Settings;

namespace alveTra.Views
{
    public partial class ProgramSettingsWindow : Window
    {
        public ProgramSettingsWindowViewModel ViewModel;

        public ProgramSettingsWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.ContentRendered += new EventHandler(OnContentRendered);
            this.Closing += new CancelEventHandler(OnClosing);
        }

        private void OnClosing(Object sender, CancelEventArgs e)
        {
        }

        private void OnContentRendered(Object sender, EventArgs e)
        {
            // Runs after Loaded, so ViewModel is already taken from the DataContext. A language
            // other than English or French sets neither flag.
            if (alveTra.Settings.General.Default.Language == obdaLor.Model.Common.Enums.Language.English)
            {
                ViewModel.IsLanguageEnglish = true;
            }
            else if (alveTra.Settings.General.Default.Language == obdaLor.Model.Common.Enums.Language.French)
            {
                ViewModel.IsLanguageFrench = true;
            }
        }

        /// <summary>
        /// OnLoaded 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // If the DataContext is not this view model, the field keeps its earlier value, which
            // starts out null.
            ProgramSettingsWindowViewModel viewModel = this.DataContext as ProgramSettingsWindowViewModel;
            if (viewModel != null)
            {
                this.ViewModel = viewModel;
            }
        }

        /// <summary>
        /// ResetButton_Click
        /// Reset button click - Reset all settings to default values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // All three groups are reset first and saved after, so the defaults are what gets
            // stored.
            Settings.General.Default.Reset();
            Settings.Pricebooks.Default.Reset();
            Settings.Search.Default.Reset();

            Settings.General.Default.Save();
            Settings.Pricebooks.Default.Save();
            Settings.Search.Default.Save();

            // Reloading after the save makes the dialog show the defaults just stored, not the
            // values it held before.
            this.ViewModel.LoadProgramSettings();
        }
    }
}
