/*
 * Shows an activation window whose state lives in a view model taken from the DataContext. The
 * parameterized constructor chains to the default one, so that view model exists before it is tied
 * to this window. Once the content renders, the view model gets the question text and shows the
 * drive selection grid.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using alveTra.ViewModels;
using obdaLor.Model.Common;
using obdaLor.Model.welderiaWCFService;
using System.Windows.Threading;

namespace alveTra.Views
{
  /// <summary>
  /// Interaction logic for ActivateWindow.xaml
  /// </summary>
  public partial class ActivateWindow : Window
  {
    
    private ActivateWindowViewModel _viewModel;

    public SourceRibbonGroupViewModel SourceRibbonGroupViewModel;

        public ActivateWindow()
        {
            InitializeComponent();

            // The cast throws if DataContext is another type, and yields null if DataContext is
            // unset.
            _viewModel = (ActivateWindowViewModel)this.DataContext;
        }

        public ActivateWindow(SourceRibbonGroupViewModel sourceRibbonGroupViewModel, ServiceOrder serviceOrder)
            : this()
        {
            _viewModel.Owner = this;
            SourceRibbonGroupViewModel = sourceRibbonGroupViewModel;
            ContentRendered += new EventHandler(ActivateWindow_ContentRendered);
            Closing += new CancelEventHandler(OnClosing);
        }

        private void ActivateWindow_ContentRendered(object sender, EventArgs e)
        {
            // Appends a period to the localized question label.
            _viewModel.ActivateMessage = obdaLor.Model.Common.Utils.GetResourceString(obdaLor.Model.Common.ResourceStringEnum.SourceOnDiskQuestionLabel) + ".";
            _viewModel.IsDriveSelectionGridVisible = true;
        }

        void OnClosing(object sender, CancelEventArgs e)
        {
        }
    }
}
