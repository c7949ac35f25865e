using Microsoft.Win32;
using System;
using System.Deployment.Application;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
namespace obdaLor
{
    /// <summary>
    /// Reads entry-assembly metadata and compares the running version with the one in a published
    /// ClickOnce manifest, raising events with the outcome.
    /// </summary>
    public class DeploymentManager
    {
        private readonly string _clickOnceManifestUriString = null;
        private readonly string _currentVersionUriString = null;
        private readonly InPlaceHostingManager _hostingManager;

        public static string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length == 1)
                {        // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return an empty string
                return string.Empty;
            }
        }

        public static string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public static string AssemblyCompany
        {
            get
            {                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public static string AssemblyProduct
        {
            get
            {                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public static string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public static string AssemblyTrademark
        {
            get
            {
                // Get all Trademark attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
                // If there aren't any Trademark attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a Trademark attribute, return its value
                return ((AssemblyTrademarkAttribute)attributes[0]).Trademark;
            }
        }

        public static string AssemblyVersionString
        {
            get
            {
                // The compiler keeps the assembly version in the assembly's name, not as a custom attribute
                Version version = Assembly.GetEntryAssembly().GetName().Version;
                // If there isn't any version, return an empty string
                if (version == null)
                    return string.Empty;
                // If there is a version, return its value
                return version.ToString();
            }
        }

        public static string AssemblyFileVersion
        {
            get
            {
                // Get all File Version attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                // If there aren't any File Version attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a File Version attribute, return its value
                return ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        public static string AssemblyInformationalVersion
        {
            get
            {
                // Get all Informational Version attributes on this assembly
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
                // If there aren't any Informational Version attributes, return an empty string
                if (attributes.Length == 0)
                    return string.Empty;
                // If there is a Informational Version attribute, return its value
                return ((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion;
            }
        }

        public DeploymentManager(string clickOnceManifestUriString, string currentVersionUriString)
        {
            _clickOnceManifestUriString = clickOnceManifestUriString;
            _currentVersionUriString = currentVersionUriString;
            // The second argument, false, makes the hosting manager treat the target as an
            // application that is not browser-hosted. The Uri constructor throws here if the
            // manifest address is null or malformed.
            _hostingManager = new InPlaceHostingManager(new Uri(_clickOnceManifestUriString), false);
            // The handler is attached once in the constructor, so repeated calls to
            // UpdateCheckAsync each raise GetManifestCompleted on the same instance.
            _hostingManager.GetManifestCompleted += new EventHandler<GetManifestCompletedEventArgs>(GetManifestCompleted);
        }
        public void UpdateCheckAsync()
        {
            // Returns at once. The result arrives through GetManifestCompleted, possibly on
            // another thread, so subscribers must marshal to the UI thread themselves.
            _hostingManager.GetManifestAsync();
        }
        private void UpdateCheckProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// This handler is never attached to any event here, so update checks only go through
        /// GetManifestCompleted.
        /// </summary>
        private void UpdateCheckCompleted(object sender, CheckForUpdateCompletedEventArgs e)
        {
            if (e.UpdateAvailable)
            {
                var args = new UpdateAvailableEventArgs();
                args.Version = e.AvailableVersion;
                // The event carries the configured current-version address rather than the
                // manifest address.
                args.UriString = _currentVersionUriString;
                RaiseOnUpdateAvailableEvent(args);
            }
        }
        private void GetManifestCompleted(object sender, GetManifestCompletedEventArgs e)
        {

            // Subscribers to OnGetManifest are notified before the version comparison, and are
            // notified even when the manifest could not be read; they must inspect the event args
            // themselves.
            RaiseOnGetManifestEvent(e);

            // Any failure while reading the manifest or parsing its version is swallowed, so a
            // malformed or unreachable manifest never reports an update and never surfaces an
            // error to the caller.
            try
            {
                var last = AssemblyVersion(e.ApplicationManifest);
                // The comparison uses the entry assembly's AssemblyVersion, so the published
                // manifest version must track that number, not the file or informational version.
                var current = Assembly.GetEntryAssembly().GetName().Version;
                // Version's comparison operators treat a null operand as smaller, so a manifest
                // without a readable version gives false here and no update is signalled.
                var isNewerAvailable = last > current;
                if (isNewerAvailable)
                {
                    var args = new UpdateAvailableEventArgs();
                    args.Version = last;
                    args.UriString = _currentVersionUriString;
                    RaiseOnUpdateAvailableEvent(args);
                }
            }
            catch
            {
            }
        }
        private static Version AssemblyVersion(XmlReader appManifest)
        {
            // The manifest reader is null when the download failed, so this throws and the caller
            // catches it.
            if (null == appManifest)
                throw new ArgumentNullException("appManifest");

            // The root must be the asm.v1 "assembly" element and the entry point must sit in the
            // asm.v2 namespace; an element in any other namespace is treated as absent and the
            // method returns null.
            var manifest = XDocument.Load(appManifest).Element("{urn:schemas-microsoft-com:asm.v1}assembly");

            if (null != manifest)
            {
                var entryPoint = manifest.Element("{urn:schemas-microsoft-com:asm.v2}entryPoint");
                if (null != entryPoint)
                {
                    var assemblyIdentity = entryPoint.Element("{urn:schemas-microsoft-com:asm.v2}assemblyIdentity");
                    if (null != assemblyIdentity)
                    {
                        var version = assemblyIdentity.Attribute("version");
                        // An empty version attribute is treated like a missing one. A non-empty
                        // value that is not in dotted numeric form, such as "1.2.x", makes the
                        // Version constructor throw, which the caller swallows.
                        if (null != version && String.Empty != version.Value)
                            return new Version(version.Value);
                    }
                }
            }
            return null;
        }
        public class UpdateAvailableEventArgs
        {
            public Version Version { get; set; }
            public string UriString { get; set; }
        }
        public class DownloadUpdateCompletedEventArgs
        {
            public bool Cancelled { get; set; }
            public Exception Error { get; set; }
            public string Filename { get; set; }
        }
        public delegate void DownloadUpdateCompletedEventHandler(object sender, DownloadUpdateCompletedEventArgs e);
        /// <summary>
        /// Nothing raises this event, so its subscribers are never called.
        /// </summary>
        private DownloadUpdateCompletedEventHandler DownloadUpdateCompletedEvent;
        public event DownloadUpdateCompletedEventHandler OnDownloadUpdateCompleted
        {
            add
            {
                // Lock-free subscribe: the combined delegate is stored only if the field still
                // holds the value it was built from; otherwise the loop retries with the newer
                // value, so concurrent adds are never lost.
                DownloadUpdateCompletedEventHandler handler;
                DownloadUpdateCompletedEventHandler current = DownloadUpdateCompletedEvent;
                do
                {
                    handler = current;
                    current = Interlocked.CompareExchange(
                        ref DownloadUpdateCompletedEvent,
                        (DownloadUpdateCompletedEventHandler)Delegate.Combine(handler, value),
                        handler);
                }
                while (current != handler);
            }
            remove
            {
                DownloadUpdateCompletedEventHandler handler;
                DownloadUpdateCompletedEventHandler current = DownloadUpdateCompletedEvent;
                do
                {
                    handler = current;
                    current = Interlocked.CompareExchange(
                        ref DownloadUpdateCompletedEvent,
                        (DownloadUpdateCompletedEventHandler)Delegate.Remove(handler, value),
                        handler);
                }
                while (current != handler);
            }
        }
        private void RaiseOnDownloadUpdateCompletedEvent(DownloadUpdateCompletedEventArgs args)
        {
            // The field is copied once so that a concurrent unsubscribe that sets it to null
            // cannot cause a null call between the check and the invoke.
            DownloadUpdateCompletedEventHandler handler = DownloadUpdateCompletedEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        public delegate void GetManifestEventHandler(object sender, GetManifestCompletedEventArgs e);
        private GetManifestEventHandler GetManifestEvent;
        public event GetManifestEventHandler OnGetManifest
        {

            add
            {
                GetManifestEventHandler handler;
                GetManifestEventHandler current = GetManifestEvent;
                do
                {
                    handler = current;
                    current = Interlocked.CompareExchange(
                        ref GetManifestEvent,
                        (GetManifestEventHandler)Delegate.Combine(handler, value),
                        handler);
                }
                while (current != handler);
            }
            remove
            {
                GetManifestEventHandler handler;
                GetManifestEventHandler current = GetManifestEvent;
                do
                {
                    handler = current;
                    current = Interlocked.CompareExchange(
                        ref GetManifestEvent,
                        (GetManifestEventHandler)Delegate.Remove(handler, value),
                        handler);
                }
                while (current != handler);
            }
        }
        private void RaiseOnGetManifestEvent(GetManifestCompletedEventArgs args)
        {
            GetManifestEventHandler handler = GetManifestEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        public delegate void UpdateAvailableEventHandler(object sender, UpdateAvailableEventArgs e);
        private UpdateAvailableEventHandler UpdateAvailableEvent;
        public event UpdateAvailableEventHandler OnUpdateAvailable
        {
            add
            {
                UpdateAvailableEventHandler handler;
                UpdateAvailableEventHandler current = UpdateAvailableEvent;
                do
                {
                    handler = current;
                    current = Interlocked.CompareExchange(
                        ref UpdateAvailableEvent,
                        (UpdateAvailableEventHandler)Delegate.Combine(handler, value),
                        handler);
                }
                while (current != handler);
            }
            remove
            {
                UpdateAvailableEventHandler handler;
                UpdateAvailableEventHandler current = UpdateAvailableEvent;
                do
                {
                    handler = current;
                    current = Interlocked.CompareExchange(
                        ref UpdateAvailableEvent,
                        (UpdateAvailableEventHandler)Delegate.Remove(handler, value),
                        handler);
                }
                while (current != handler);
            }
        }
        private void RaiseOnUpdateAvailableEvent(UpdateAvailableEventArgs args)
        {
            UpdateAvailableEventHandler handler = UpdateAvailableEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
