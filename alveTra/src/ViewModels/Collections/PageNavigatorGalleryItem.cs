using System;
using obdaLor.Model.Documents;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;

namespace alveTra.ViewModels.Collections
{
    /// <summary>
    /// Category key for the page gallery. Equality covers Region, Language, Section and Service,
    /// but not PageTitle or the page list. Two categories with different titles are therefore still
    /// equal.
    /// </summary>
    public partial class PageNavigatorGalleryItem : NotificationEntity, IEquatable<PageNavigatorGalleryItem>
    {
        #region Fields (6)

        /// <summary>
        /// Defines the _galleryCategoryItemSource
        /// </summary>
        private ExObservableCollection<PricebookPageItem> _galleryCategoryItemSource;

        /// <summary>
        /// Taken from the Windows culture when the item is created. LoadGalleryItemsAsync never
        /// sets it, so every category built there shares this value.
        /// </summary>
        private Language _language = WindowsCultureInfo.Language;
        /// <summary>
        /// Defines the _pageTitle
        /// </summary>
        private string _pageTitle;

        /// <summary>
        /// Defines the _region
        /// </summary>
        private PriceRegion _region;

        /// <summary>
        /// Defines the _section
        /// </summary>
        private string _section;

        /// <summary>
        /// Defines the _service
        /// </summary>
        private Service _service;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="PageNavigatorGalleryItem"/> class.
        /// </summary>
        public PageNavigatorGalleryItem()
        {
            // Created here so LoadGalleryItemsAsync can add the first page to a new category
            // without a null check.
            this._galleryCategoryItemSource = new ExObservableCollection<PricebookPageItem>();

        }

        #endregion Constructors

        #region Properties (7)

        /// <summary>
        /// Gets or sets the gallery category item source.
        /// </summary>
        /// <value>The gallery category item source.</value>
        public ExObservableCollection<PricebookPageItem> GalleryCategoryItemSource
        {
            get { return _galleryCategoryItemSource; }
            set
            {
                // Only a different collection instance raises the notification. Adding to the
                // existing collection does not.
                if (_galleryCategoryItemSource != value)
                {
                    _galleryCategoryItemSource = value;
                    RaisePropertyChanged(() => GalleryCategoryItemSource);
                }
            }
        }
        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public Language Language
        {
            get { return _language; }
            set
            {
                if (this._language != value)
                {
                    this._language = value;
                    RaisePropertyChanged(() => Language);
                }
            }
        }

        /// <summary>
        /// Gets or sets the page title.
        /// </summary>
        /// <value>The page title.</value>
        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                if (_pageTitle != value)
                {
                    _pageTitle = value;
                    RaisePropertyChanged(() => PageTitle);
                }
            }
        }
        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>The region.</value>
        public PriceRegion Region
        {
            get { return _region; }
            set
            {
                if (this._region != value)
                {
                    this._region = value;
                    RaisePropertyChanged(() => Region);
                }
            }
        }

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <value>The section.</value>
        public string Section
        {
            get { return _section; }
            set
            {
                if (_section != value)
                {
                    _section = value;
                    RaisePropertyChanged(() => Section);
                }
            }
        }
        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>The service.</value>
        public Service Service
        {
            get { return _service; }
            set
            {
                if (this._service != value)
                {
                    this._service = value;
                    RaisePropertyChanged(() => Service);
                }
            }
        }

        #endregion Properties

        #region Methods (4)

        /// <summary>
        /// Determines whether the specified <see cref="PageNavigatorGalleryItem"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="PageNavigatorGalleryItem"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(PageNavigatorGalleryItem other)
        {
            // A null argument is simply unequal, so List.IndexOf and Contains can pass null
            // safely.
            if (other == null)
            {
                return false;
            }

            if (this.Region != other.Region) return false;
            // Equals is used on Language rather than != as the other fields are. It is part of the
            // category key.
            if (!this.Language.Equals(other.Language)) return false;
            if (this.Section != other.Section) return false;
            if (this.Service != other.Service) return false;

            return true;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="PageNavigatorGalleryItem"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="PageNavigatorGalleryItem"/>.
        /// </returns>
        public override string ToString()
        {
            // Returns PageTitle, which is null until a title is assigned. Display code sees the
            // first page's title for each category.
            return PageTitle;
        }

        #endregion Methods
    }
}
