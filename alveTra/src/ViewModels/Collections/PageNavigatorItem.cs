using System;
using obdaLor.Model.Common;
using obdaLor.Model.Common.Enums;
namespace alveTra.ViewModels.Collections
{
    /// <summary>
    /// One page of a loaded section. BuildPageNavigatorItems fills it from the section's page
    /// dictionary. Every notifying setter raises its notification only when the value changes;
    /// HighLightPhrase and xpsPage (PageNavigatorItem.Page.cs) do not notify.
    /// </summary>
    public partial class PageNavigatorItem : NotificationEntity
    {
        #region Fields (9)

        /// <summary>
        /// Defines the _eLanguage
        /// </summary>
        private Language _eLanguage;

        /// <summary>
        /// Defines the _index
        /// </summary>
        private int _index;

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

        /// <summary>
        /// Defines the _title
        /// </summary>
        private string _title;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="PageNavigatorItem"/> class.
        /// </summary>
        public PageNavigatorItem()
        {
        }

        #endregion Constructors

        #region Properties (9)

        /// <summary>
        /// Gets or sets the eLanguage.
        /// </summary>
        /// <value>The eLanguage.</value>
        public Language eLanguage
        {
            get { return _eLanguage; }
            set
            {
                if (this._eLanguage != value)
                {
                    this._eLanguage = value;
                    RaisePropertyChanged(() => eLanguage);
                }
            }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            // Must match the item's position in PageNavigatorItems. CanSkipNextPageView,
            // CanSkipPreviousPageView and the skip methods index the list by Index plus or minus
            // ViewerCount.
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    RaisePropertyChanged(() => Index);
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

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        #endregion
    }
}
