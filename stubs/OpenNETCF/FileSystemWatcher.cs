// Stand-in for the OpenNETCF library: IO.FileSystemWatcher and its event types, handing on to
// System.IO.FileSystemWatcher. Storage cards are plain folders here, so DeviceArrival never fires.
using System;
using System.IO;

namespace OpenNETCF.IO
{
    public delegate void FileSystemEventHandler(object sender, FileSystemEventArgs e);
    public delegate void RenamedEventHandler(object sender, RenamedEventArgs e);
    public delegate void DeviceArrivalEventHandler(object sender, DeviceEventArgs e);

    [Flags]
    public enum NotifyFilters
    {
        FileName = System.IO.NotifyFilters.FileName,
        DirectoryName = System.IO.NotifyFilters.DirectoryName,
        Attributes = System.IO.NotifyFilters.Attributes,
        Size = System.IO.NotifyFilters.Size,
        LastWrite = System.IO.NotifyFilters.LastWrite,
        LastAccess = System.IO.NotifyFilters.LastAccess,
        CreationTime = System.IO.NotifyFilters.CreationTime,
        Security = System.IO.NotifyFilters.Security
    }

    public class FileSystemEventArgs : EventArgs
    {
        private WatcherChangeTypes changeType;
        private string name;
        private string fullPath;

        internal FileSystemEventArgs(System.IO.FileSystemEventArgs e)
        {
            changeType = e.ChangeType;
            name = e.Name;
            fullPath = e.FullPath;
        }

        public WatcherChangeTypes ChangeType
        {
            get { return changeType; }
        }

        public string Name
        {
            get { return name; }
        }

        public string FullPath
        {
            get { return fullPath; }
        }
    }

    public class RenamedEventArgs : FileSystemEventArgs
    {
        private string oldName;
        private string oldFullPath;

        internal RenamedEventArgs(System.IO.RenamedEventArgs e) : base(e)
        {
            oldName = e.OldName;
            oldFullPath = e.OldFullPath;
        }

        public string OldName
        {
            get { return oldName; }
        }

        public string OldFullPath
        {
            get { return oldFullPath; }
        }
    }

    public class DeviceEventArgs : EventArgs
    {
    }

    public class FileSystemWatcher
    {
        private System.IO.FileSystemWatcher watcher;

        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Created;
        public event RenamedEventHandler Renamed;
        /// <summary>
        /// Declared here but never raised, unlike OpenNETCF, which raises it when a storage device
        /// is mounted.
        /// </summary>
        public event DeviceArrivalEventHandler DeviceArrival;

        public FileSystemWatcher(string path, string filter)
        {
            watcher = new System.IO.FileSystemWatcher(path, filter);
            watcher.Changed += delegate(object sender, System.IO.FileSystemEventArgs e)
            {
                FileSystemEventHandler handler = Changed;
                if (handler != null)
                    handler(this, new FileSystemEventArgs(e));
            };
            watcher.Created += delegate(object sender, System.IO.FileSystemEventArgs e)
            {
                FileSystemEventHandler handler = Created;
                if (handler != null)
                    handler(this, new FileSystemEventArgs(e));
            };
            watcher.Renamed += delegate(object sender, System.IO.RenamedEventArgs e)
            {
                RenamedEventHandler handler = Renamed;
                if (handler != null)
                    handler(this, new RenamedEventArgs(e));
            };
        }

        public bool IncludeSubdirectories
        {
            get { return watcher.IncludeSubdirectories; }
            set { watcher.IncludeSubdirectories = value; }
        }

        public NotifyFilters NotifyFilter
        {
            get { return (NotifyFilters)watcher.NotifyFilter; }
            set { watcher.NotifyFilter = (System.IO.NotifyFilters)value; }
        }

        public bool EnableRaisingEvents
        {
            get { return watcher.EnableRaisingEvents; }
            set { watcher.EnableRaisingEvents = value; }
        }
    }
}
