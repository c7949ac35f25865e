/*
 * Builds the list of sections for a data source and, on request, the page titles of one section.
 */
namespace alveTra.ViewModels.Collections {
  using System.Collections.Generic;
  using System.ComponentModel;
  using obdaLor.Model.Common;

  public class SectionCollection : ExObservableCollection<SectionItem> {
    public SectionCollection() { }

    /// <summary>
    /// Appends one SectionItem per section name, taking its ID from the SectionIDs lookup, then
    /// sorts by SectionID ascending. Any exception, such as a name missing from the lookup, returns
    /// false and leaves the items already added.
    /// </summary>
    public bool LoadSections(NetworkContentDataSource ds) {
      try {

        var sectionIDs = ds.SectionIDs;

        var sections = ds.Sections;

        foreach(var s in sections) {

          var item = new SectionItem();
          item.Section = s;
          item.SectionID = sectionIDs[item.Section];
          item.Service = ds.eService;
          item.Region = ds.ePriceRegion;
          item.SectionPageTitles.Add(new TitleItem()); // Add an empty place holder so that an expand indicator is shown on each item

          Add(item);

        }

        Sort((item) => item.SectionID, ListSortDirection.Ascending);

        return true;
      }
      catch {
        return false;
      }
    }

    /// <summary>
    /// Builds a fresh list of titles for the given section name without touching
    /// sectionItem.SectionPageTitles.
    /// </summary>
    public List<TitleItem> GetSectionPageTitles(NetworkContentDataSource ds, SectionItem sectionItem) {

      var sectionPageTitles = new List<TitleItem>();

      var pages = ds.SectionSubjectList(sectionItem.Section);

      foreach(var item in pages) sectionPageTitles.Add(new TitleItem { PageTitle = item });

      return sectionPageTitles;
    }

  }
}
