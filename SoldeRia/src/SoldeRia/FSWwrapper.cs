/*
 * Turns file-system and storage card events from an OpenNETCF FileSystemWatcher into two events of
 * its own. FileDetected carries a rooted path and whether it is a file, and StorageScanRequested
 * says that storage cards are present. Each constructor builds the watcher, then FSWSettings
 * subscribes the enabled handlers and starts raising events, covering subdirectories. Changes and
 * creations pass through OnChanged, renames through OnRenamed, and both reach ScanThis, which
 * decides between file and directory. The WatchFile and WatchCard setters resubscribe the handlers
 * at any time and record the flag that the getters return.
 */
using System;
using OpenNETCF.IO;

namespace SoldeRia
{
	/// <summary>
	/// Watches the file system and storage card arrivals and requests scans.
	/// </summary>
	public class FSWWrapper
	{
        OpenNETCF.IO.FileSystemWatcher watcher;
        private string path;
        private string filter;

        private bool m_filewatch;
        private bool m_cardwatch;

        /// <summary>
        /// Watches the folder that Utility.GetRootFolder returns, and the filter matches every
        /// name.
        /// </summary>
        public FSWWrapper(bool watchFiles, bool watchCards)
        {
            path = Utility.GetRootFolder();
            filter = @"*.*";

            watcher = new FileSystemWatcher(path, filter);
            // Must be set before FSWSettings, because EnableFileEvents subscribes and later
            // removes this same delegate instance.
            OnChangedEventHandler = new OpenNETCF.IO.FileSystemEventHandler(OnChanged);

            FSWSettings(watchFiles, watchCards);
        }

        public FSWWrapper(string path, string filter, bool watchFiles, bool watchCards)
        {
            watcher = new FileSystemWatcher(path, filter);
            OnChangedEventHandler = new FileSystemEventHandler(OnChanged);
  
            FSWSettings(watchFiles, watchCards);
        }

        // Handlers
        public event FileDetectedEventHandler FileDetected;
        public event EventHandler StorageScanRequested;

        // non-handler delegates
        OpenNETCF.IO.FileSystemEventHandler                 OnChangedEventHandler;

        protected void OnFileDetected(ScanRequestEventArgs e)
        {
            if (FileDetected != null)
                FileDetected(this, e);
        }

        protected void OnStorageScanRequested(EventArgs e)
        {
            if (StorageScanRequested != null)
                StorageScanRequested(this, e);
        }

        public bool WatchCard
        {
            get { return m_cardwatch; }
            // Goes through EnableDeviceArrivalEvents, which resubscribes the handler and stores
            // the flag that the getter returns.
            set { EnableDeviceArrivalEvents(value); }
        }

        public bool WatchFile
        {
            get { return m_filewatch; }
            set { EnableFileEvents(value); }
        }

        private void EnableFileEvents(bool enable)
        {
            // so this function can be called several times, 
            // subsequent calls will not cause this to be fired twice.
            watcher.Changed -= OnChangedEventHandler;
            watcher.Created -= OnChangedEventHandler;
            // Removing a newly built delegate still finds the old subscription, because delegates
            // with the same method and target compare equal.
            watcher.Renamed -= new OpenNETCF.IO.RenamedEventHandler(OnRenamed); 
            
            if (enable)
            {
                watcher.Changed += OnChangedEventHandler;
                watcher.Created += OnChangedEventHandler;
                watcher.Renamed += new OpenNETCF.IO.RenamedEventHandler(OnRenamed); 
            }

            m_filewatch = enable;
        }

        public void SetFileChangedEvents(bool enable)
        {
            if (!enable)
            {
                watcher.Changed -= OnChangedEventHandler;
            }
        }

        private void EnableDeviceArrivalEvents(bool enable)
        {
            watcher.DeviceArrival -= new OpenNETCF.IO.DeviceArrivalEventHandler(OnDeviceArrival);
            if (enable)
            {
                watcher.DeviceArrival += new OpenNETCF.IO.DeviceArrivalEventHandler(OnDeviceArrival);
            }

            m_cardwatch = enable;
        }
        
        private void ScanThis(string path)
        {
            // Relative paths are dropped. A rooted directory is reported with isFile false and a
            // file with true. A path that exists as neither raises nothing.
            if (!System.IO.Path.IsPathRooted(path))
                return;

            if (System.IO.Directory.Exists(path))
            {
                OnFileDetected(new ScanRequestEventArgs(path, false));
            }
            else
            {
                if (System.IO.File.Exists(path))
                {
                    OnFileDetected(new ScanRequestEventArgs(path, true));
                }
            }
        }
        private void OnChanged(object source, OpenNETCF.IO.FileSystemEventArgs e)
        {
            string path = e.FullPath;

            // we need only to scan file, directories, uses a lot of resources and unncessary.
            if (System.IO.File.Exists(path))
            {
                ScanThis(path);
                return;
            }
        }
        private void OnRenamed(object source, OpenNETCF.IO.RenamedEventArgs e)
        {
            // Unlike OnChanged, a rename is passed on even when the new path is a directory, so
            // ScanThis may report a directory here.
            string path = e.FullPath;

            // we need only to scan renamed packages...
            ScanThis(path);
        }

        private void FSWSettings(bool scanFiles, bool scanCards)
        {
            EnableFileEvents(scanFiles);
            EnableDeviceArrivalEvents(scanCards);

            watcher.IncludeSubdirectories = true;
            watcher.NotifyFilter =  NotifyFilters.CreationTime | NotifyFilters.DirectoryName | NotifyFilters.FileName |
                NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.Security | NotifyFilters.Size |
                NotifyFilters.Attributes;
            // Starts delivery only after the handlers, subdirectory coverage and notify filters
            // are in place.
            watcher.EnableRaisingEvents = true;
        }

        private void ScanStoragePaths()
        {
            string[] paths = new string[0];
            // Tries up to 8 times, 250 ms apart, so a card that is not yet listed gets about 2
            // seconds to appear. The scan is requested only if at least one card name was found.
            for( int i=0; i<8; i++ )
            {
                paths = Utility.GetStorageCardNames();
                if( paths.Length > 0 )
                    break;

                System.Threading.Thread.Sleep(250);
            }

            if( paths.Length > 0 )
                OnStorageScanRequested(new EventArgs());
        }
        private void OnDeviceArrival(object source, DeviceEventArgs e)
        {
            if (WatchCard)
                ScanStoragePaths();
        }

    }
}
