/*
 * Holds one application setting for display: the SettingsProperty it comes from, a description and
 * the current value. Each setter raises PropertyChanged only when the new value differs from the
 * old one.
 */
namespace alveTra.ViewModel_Collections {
using obdaLor.Model.Common;
using System;
using System.Configuration;

  public class ProgramSettingsCollectionItem : NotificationEntity, IEquatable<ProgramSettingsCollectionItem> {

    private SettingsProperty _settingsProperty;
    private string _Description;
    private object _Value;

    public SettingsProperty SettingsProperty {
      get { return _settingsProperty; }
      set { if(_settingsProperty != value) { _settingsProperty = value; RaisePropertyChanged("SettingsProperty"); } }
    }

    public string Description {
      get { return _Description; }
      set { if(_Description != value) { _Description = value; RaisePropertyChanged("Description"); } }
    }

    public object Value {
      get { return _Value; }
      // Both operands are typed object, so != compares references; a newly boxed equal number
      // still counts as a change and raises PropertyChanged.
      set { if(_Value != value) { _Value = value; RaisePropertyChanged("Value"); } }
    }

    #region IEquatable<ProgramSettingsCollectionItem> Members

    /// <summary>
    /// Identity rests only on the SettingsProperty; two items with different Description or Value
    /// are still equal.
    /// </summary>
    public bool Equals(ProgramSettingsCollectionItem other) { return SettingsProperty.Equals(other.SettingsProperty); }
    #endregion IEquatable<ProgramSettingsCollectionItem> Members
  }
}
