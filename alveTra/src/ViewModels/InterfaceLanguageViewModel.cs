using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels
{
    /// <summary>
    /// A view model that shows its texts in the Reader's interface language, as ResourceStrings
    /// holds it.
    /// </summary>
    public class InterfaceLanguageViewModel : ViewModelBase
    {
        public Language eLanguage
        {
            get { return ResourceStrings.eLanguage; }
        }
    }
}
