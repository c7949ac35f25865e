// Stand-in for Microsoft's WPF Ribbon library (see README).
using Microsoft.Windows.Controls.Primitives;

namespace Microsoft.Windows.Controls.Ribbon
{
    /// <summary>
    /// The library's RibbonButton: a ribbon button, as the framework draws it, that opens the
    /// popup window of its PopupService when clicked.
    /// </summary>
    public class RibbonButton : System.Windows.Controls.Ribbon.RibbonButton
    {
        private PopupService _popupService;

        /// <summary>
        /// The popup the button opens; made on first use, placed below the button.
        /// </summary>
        public PopupService PopupService
        {
            get
            {
                if (_popupService == null)
                    _popupService = new PopupService(this);
                return _popupService;
            }
            set { _popupService = value; }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (_popupService != null && _popupService.PopupWindow != null)
                _popupService.Show();
        }
    }
}
