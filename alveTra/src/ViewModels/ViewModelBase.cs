using System.Collections.Generic;
using System.ComponentModel;

namespace alveTra.ViewModels
{
    /// <summary>
    /// Change notice and visibility shared by the Reader's ribbon, container and window view
    /// models.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region IPropertyNotify
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // A local copy keeps a handler removed between the check and the call from causing a
            // null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores a new value in the field and raises its change notice; an equal value changes
        /// nothing.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }
        #endregion

        #region Properties and Fields
        private bool _IsVisible;
        public bool IsVisible
        {
            // True in design mode whatever was set, so the part shows in the designer.
            get { return DesignMode.IsOn || _IsVisible; }
            set { SetValue(ref _IsVisible, value, "IsVisible"); }
        }
        #endregion
    }
}
