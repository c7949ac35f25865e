namespace alveTra.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The Reader's own strings, read from Resources.resx in the culture given to Culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// The resource manager of this class's strings, made on first use.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                    resourceMan = new ResourceManager("alveTra.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The culture the strings are read in; the current UI culture when null.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Notification after a keyword search that found nothing.
        /// </summary>
        internal static string KEYWORD_SEARCH_NORESULTS
        {
            get { return ResourceManager.GetString("KEYWORD_SEARCH_NORESULTS", resourceCulture); }
        }

        /// <summary>
        /// The entry of the connection list that chooses no machine.
        /// </summary>
        internal static string MachineConnectNone
        {
            get { return ResourceManager.GetString("MachineConnectNone", resourceCulture); }
        }
    }
}
