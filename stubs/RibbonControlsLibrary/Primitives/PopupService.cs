// Stand-in for Microsoft's WPF Ribbon library (see README).
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls.Primitives
{
    /// <summary>
    /// The popup window of a control: PopupWindow shown in a popup below the control, closed when
    /// the user clicks elsewhere.
    /// </summary>
    public class PopupService
    {
        private readonly Popup _popup = new Popup() { StaysOpen = false, Placement = PlacementMode.Bottom };

        public PopupService(UIElement placementTarget)
        {
            _popup.PlacementTarget = placementTarget;
            PopupControlService.Current.Register(this);
        }

        /// <summary>
        /// The window shown in the popup: any element, e.g. a user control.
        /// </summary>
        public object PopupWindow
        {
            get { return _popup.Child; }
            set { _popup.Child = (UIElement)value; }
        }

        public void Show()
        {
            _popup.IsOpen = true;
        }

        public void Hide()
        {
            _popup.IsOpen = false;
        }
    }
}
