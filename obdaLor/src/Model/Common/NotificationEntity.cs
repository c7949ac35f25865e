using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace obdaLor.Model.Common
{
    /// <summary>
    /// Base of the model and view-model classes that tell their bindings about changed
    /// properties.
    /// </summary>
    [Serializable]
    public class NotificationEntity : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression reads, e.g. () => Page.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            MemberExpression member = property.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not read a property.", "property");
            }
            RaisePropertyChanged(member.Member.Name);
        }
    }
}
