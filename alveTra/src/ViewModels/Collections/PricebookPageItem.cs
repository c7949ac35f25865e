/*
 * Describes one pricebook page with its service, region, section and title. The page number is
 * normalised when it is set, and that number alone decides equality.
 */
using System;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;


namespace alveTra.ViewModels.Collections {
  public class PricebookPageItem : NotificationEntity, IEquatable<PricebookPageItem> {
    string _pageNumber;
    public Language eLanguage { get { return ResourceStrings.eLanguage; } }
    public Service eService { get; set; }
    public PriceRegion eRegion { get; set; }
    public string Section { get; set; }
    public string SectionID { get; set; }
    public string PageNumber {
      get { return _pageNumber; }
      // Normalising on set, for example " a12 " to "A12", lets Equals compare with a plain ordinal
      // check.
      set { _pageNumber = value.Trim().ToUpper(); }
    }
    public string PageTitle { get; set; }
    public string ItemDescription { get { return PageNumber; } }

    #region IEquatable<PricebookPageItem> Members
    /// <summary>
    /// Service, region and section are ignored, so the same number in two services counts as the
    /// same page.
    /// </summary>
    public bool Equals(PricebookPageItem other) {
      if(PageNumber != other.PageNumber) return false;
      return true;
    }
    #endregion IEquatable<PricebookPageItem> Members
  }
}
