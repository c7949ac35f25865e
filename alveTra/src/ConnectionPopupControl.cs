using System.Windows;
using System.Windows.Controls;
using alveTra.Settings;
using alveTra.ViewModels.Collections;

namespace alveTra
{
    /// <summary>
    /// The popup of the connect button: the saved content machines to choose one from, after
    /// the entry that connects none. It lists them anew each time it shows.
    /// </summary>
    public class ConnectionPopupControl : UserControl
    {
        private readonly ListBox _ConnectionsListBox = new ListBox() { MinWidth = 200 };

        public ConnectionPopupControl()
        {
            Content = _ConnectionsListBox;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Its SelectedValue is the chosen machine's name, or Properties.Resources.MachineConnectNone.
        /// </summary>
        public ListBox ConnectionsListBox
        {
            get { return _ConnectionsListBox; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _ConnectionsListBox.Items.Clear();
            _ConnectionsListBox.Items.Add(Properties.Resources.MachineConnectNone);
            foreach (ConnectionMachineCollectionItem machine in Pricebooks.Default.ConnectionMachines)
            {
                _ConnectionsListBox.Items.Add(machine.MachineName);
            }
            _ConnectionsListBox.SelectedItem = string.IsNullOrEmpty(Pricebooks.Default.Machine)
                ? Properties.Resources.MachineConnectNone : Pricebooks.Default.Machine;
        }
    }
}
