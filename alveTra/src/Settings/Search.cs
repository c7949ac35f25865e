using System.Configuration;

namespace alveTra.Settings
{
    /// <summary>
    /// The Reader's keyword search settings, kept per user. The program reloads, upgrades, saves
    /// and resets them with the other settings; no key of its own is read or written yet.
    /// </summary>
    public sealed class Search : ApplicationSettingsBase
    {
        private static readonly Search _default = (Search)Synchronized(new Search());

        public static Search Default
        {
            get { return _default; }
        }
    }
}
