using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    /// <summary>
    /// View model of the main window's ribbon: whether it shows, its selected tab and its
    /// language.
    /// </summary>
    public class RibbonViewModel : ViewModelBase
    {
        private Language _eLanguage;
        public Language eLanguage
        {
            get { return _eLanguage; }
            set { SetValue(ref _eLanguage, value, "eLanguage"); }
        }

        private int _TabIndex;
        public int TabIndex
        {
            get { return _TabIndex; }
            set { SetValue(ref _TabIndex, value, "TabIndex"); }
        }
    }
}
