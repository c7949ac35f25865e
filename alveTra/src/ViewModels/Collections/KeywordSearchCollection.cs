/*
 * Models keyword search hits and the list that holds them. Each hit records its service, region,
 * section, title and a set of pricebook pages. It also records order, page, table and dictionary
 * references and the user's selection state. Only the two visibility and selection flags notify
 * the UI when they change; the other properties are plain auto-properties. Hits are equal when
 * their trimmed titles match, and pages are added only if the list does not already report them as
 * present.
 */
namespace alveTra.ViewModels.Collections {
  using obdaLor.Model.Common;
  using obdaLor.Model.Common.Enums;
  using System;
  public class KeywordSearchCollection : ExObservableCollection<KeywordSearchCollectionItem> {
    public KeywordSearchCollection() {
    }
  }
  public class KeywordSearchCollectionItem : NotificationEntity, IEquatable<KeywordSearchCollectionItem> {
    public Language eLanguage { get { return ResourceStrings.eLanguage; } }
    public Service eService { get; set; }
    public PriceRegion eRegion { get; set; }
    public string Section { get; set; }
    public string SectionID { get; set; }
    public string Title { get; set; }
    public ExObservableCollection<PricebookPageItem> Pages { get; set; }
    bool isPagesVisible;
    public bool IsPagesVisible {
      get { return isPagesVisible; }
      set {
        if(isPagesVisible != value) {
          isPagesVisible = value;
          RaisePropertyChanged("IsPagesVisible");
        }
      }
    }
    /// <summary>
    /// The order, page, table and dictionary entry of a hit that is printed on its own.
    /// </summary>
    public int OrderNum { get; set; }
    public string Page { get; set; }
    public string Table { get; set; }
    public int TableID { get; set; }
    public string Dictionary { get; set; }
    public int DictionaryID { get; set; }
    bool isSelected;
    /// <summary>
    /// Whether the user chose the hit for printing.
    /// </summary>
    public bool IsSelected {
      get { return isSelected; }
      set {
        if(isSelected != value) {
          isSelected = value;
          RaisePropertyChanged("IsSelected");
        }
      }
    }
    /// <summary>
    /// Pages is created here, so PageExist and AddPage work on a fresh hit without a null check.
    /// </summary>
    public KeywordSearchCollectionItem() {
      Pages = new ExObservableCollection<PricebookPageItem>();
    }
    /// <summary>
    /// Returning Title lets a bound list show the hit's title without a template.
    /// </summary>
    public override string ToString() { return Title; }
    #region IEquatable<KeywordSearchCollectionItem> Members
    /// <summary>
    /// Surrounding spaces are ignored but case is not; for example "Pipe " equals "Pipe", while
    /// "pipe" does not.
    /// </summary>
    public bool Equals(KeywordSearchCollectionItem other) { return Title.Trim() == other.Title.Trim(); }
    #endregion IEquatable<KeywordSearchCollectionItem> Members
    public bool PageExist(PricebookPageItem pageItem) { return Pages.Contains(pageItem); }
    /// <summary>
    /// Because of the Contains check, Pages holds no two entries that the collection considers
    /// equal. For pricebook pages, that means no repeated page number.
    /// </summary>
    public void AddPage(PricebookPageItem pageItem) { if(!Pages.Contains(pageItem)) Pages.Add(pageItem); }
  }
}
