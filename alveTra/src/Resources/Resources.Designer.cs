namespace alveTra.Resources
{
    using System.Drawing;
    using System.IO;
    using System.Resources;

    /// <summary>
    /// The Reader's images, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        /// <summary>
        /// The resource manager of this class's images, made on first use.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                    resourceMan = new ResourceManager("alveTra.Resources.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The Reader's tray icon; the resx keeps the icon file's bytes, so a new icon is made
        /// from them on each read.
        /// </summary>
        internal static Icon welderiareader
        {
            get { return new Icon(new MemoryStream((byte[])ResourceManager.GetObject("welderiareader"))); }
        }
    }
}
