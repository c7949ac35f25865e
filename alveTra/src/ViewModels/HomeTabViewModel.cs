/*
 * Holds the home tab's visibility and interface language and announces each through
 * PropertyChanged. Setting eLanguage to a new value walks the public members of the runtime type
 * and announces every property whose name contains Title, Label or Caption, then eLanguage itself,
 * so bindings to such texts re-read them.
 */
using System;
using System.Linq;
using System.ComponentModel;
using obdaLor.Model.Common.Enums;
using obdaLor.Model.Common;

namespace alveTra.ViewModels
{
    public class HomeTabViewModel : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region eLanguage
        private Language _eLanguage;
        public Language eLanguage
        {
            get { return _eLanguage; }
            set
            {
                // Assigning the current language again raises nothing.
                if (_eLanguage != value)
                {
                    _eLanguage = value;
                    // The only public properties of this class are eLanguage and IsVisible, and
                    // neither matches, so the loop would raise only a subclass's properties.
                    System.Type aType = this.GetType();
                    var properties = aType.GetMembers();
                    foreach (var property in properties)
                    {
                        if (property.MemberType == System.Reflection.MemberTypes.Property)
                        {
                            // The test is case-sensitive, so a property named Subtitle would not
                            // match.
                            if (property.Name.Contains("Title") || property.Name.Contains("Label") || property.Name.Contains("Caption"))
                            {
                                RaisePropertyChanged(property.Name);
                            }
                        }
                    }
                    RaisePropertyChanged("eLanguage");
                }
            }
        }
        #endregion

        #region Properties and Fields

        private bool IsInDesignMode
        {
            get
            {
                return App.IsInDesignMode;
            }
        }

        private bool _IsVisible;
        public bool IsVisible
        {
            // True in the designer regardless of the stored flag.
            get { return IsInDesignMode || _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    this._IsVisible = value;
                    this.RaisePropertyChanged("IsVisible");
                }
            }
        }
        #endregion

        

        #region IPropertyNotify
        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
