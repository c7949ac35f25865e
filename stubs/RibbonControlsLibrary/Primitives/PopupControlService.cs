// Stand-in for Microsoft's WPF Ribbon library (see README).
using System.Collections.Generic;

namespace Microsoft.Windows.Controls.Primitives
{
    /// <summary>
    /// Keeps the popup services of the application, so that a popup window can be closed without
    /// its control at hand.
    /// </summary>
    public class PopupControlService
    {
        private static readonly PopupControlService _current = new PopupControlService();
        private readonly List<PopupService> _services = new List<PopupService>();

        public static PopupControlService Current
        {
            get { return _current; }
        }

        internal void Register(PopupService service)
        {
            _services.Add(service);
        }

        /// <summary>
        /// Closes every popup that shows the window.
        /// </summary>
        public void Hide(object popupWindow)
        {
            foreach (PopupService service in _services)
            {
                if (service.PopupWindow == popupWindow)
                    service.Hide();
            }
        }
    }
}
