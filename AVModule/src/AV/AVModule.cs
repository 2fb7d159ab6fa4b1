/*
 * Puts an antivirus core and a file-system watcher behind the module interface. The constructor
 * builds the core, routes the core's commands through SendCommand, reloads the signature database,
 * and then creates the watcher. The watcher's events call back into ScanFile, ScanDirectory or
 * ScanStorageCards. Most other members pass straight through to the core. The watch switches live
 * on the watcher, and the quarantine count comes from the static Quarantine class.
 */
namespace SoldeRia.AV
{
    using System;

    using Shared;
    using SoldeRia.SecurityShield;

    /// <summary>
    /// Summary description for AVModule.
    /// </summary>
    public class AVModule : IAVModule, ICommandPasser
	{
        SecurityShield.AVCore core;
        bool scanCards = false;
        bool scanFiles = false;
        FSWWrapper m_fsw;
        SendCommandDelegate m_comDel;

        public AVModule()
		{
            core = new SecurityShield.AVCore();
            // The core is handed SendCommand rather than m_comDel, because m_comDel is only
            // assigned later through CommandDelegate; this indirection lets a delegate set after
            // construction still receive the core's commands.
            core.CommandDelegate = new SendCommandDelegate( SendCommand );
            core.ReinitDB();

            // Both fields are still false here, so the watcher starts with file and card watching
            // off. The ScanFiles and ScanCards properties change the watcher, never these fields.
            m_fsw = new FSWWrapper( scanFiles, scanCards );
            m_fsw.FileDetected += new FileDetectedEventHandler( m_fsw_ScanRequested );
            m_fsw.StorageScanRequested += new EventHandler( m_fsw_StorageScanRequested );
		}

        void m_fsw_StorageScanRequested( object sender, EventArgs e )
        {
            this.ScanStorageCards();
        }

        /// <summary>
        /// A detected path is scanned as a single file when IsFile is set, otherwise as a whole
        /// folder.
        /// </summary>
        void m_fsw_ScanRequested( object sender, ScanRequestEventArgs e )
        {
            if ( e.IsFile )
            {
                ScanFile( e.Path );
            }
            else
            {
                ScanDirectory( e.Path );
            }
        }

        #region IAVModule Members

        public void ReinitDB()
        {
            core.ReinitDB();
        }
        public void ScanDirectory( string path )
        {
            // The core's folder scan takes a list of folders, so the one path is wrapped in a
            // one-element array.
            core.ScanFolder( new string[1] { path } );
        }
        public void ScanFile( string path )
        {
            core.ScanThis( path );
        }
        public bool ScanFiles
        {
            set
            {
                m_fsw.WatchFile = value;
            }
            get
            {
                return m_fsw.WatchFile; 
            }
        }
        public bool ScanCards
        {
            set
            {
                m_fsw.WatchCard = value;
            }
            get
            {
                return m_fsw.WatchCard;
            }
        }
        /// <summary>
        /// This property is write-only. Assigning null stops forwarding, since SendCommand then
        /// drops every command.
        /// </summary>
        public SendCommandDelegate CommandDelegate
        {
            set
            {
                m_comDel = value;
            }
        }
        void SendCommand( ExtensionAPI.Commands command )
        {
            // Commands the core raises before a delegate has been assigned are discarded, not
            // queued.
            if ( m_comDel != null )
            {
                m_comDel( command );
            }
        }


        #endregion

        public void PauseCardScans( bool pause )
        {
            core.PauseCardScans( pause );
        }
        public void ScanStorageCards()
        {
            core.ScanStorageCards();
        }

        #region IAVModule Members


        public string Name
        {
            get 
            {
                // The name is looked up on every read rather than stored.
                return Xlation.Instance.Get( "XLantivirus" );
            }
        }

        #endregion

        #region IAVModule Members


        public void AddTemporaryScanningExclusion( string filename, DateTime expiration )
        {
            core.AddTemporaryScanningExclusion( filename, expiration );
        }

        #endregion

        #region IAVModule Members
        public void StartScan( int id, string path, ScanEventCallback sec )
        {
             // The id passed here is the key that CancelScan later uses to stop this particular
             // scan.
             core.StartScanWithFeedback( id, path, sec );
        }

        public void CancelScan( int id )
        {
            core.CancelScan( id );
        }
        #endregion



        #region IAVModule Members


        public int GetActiveThreatVirusCount()
        {
            return core.GetActiveThreatCount();
        }

        public int GetQuarantineVirusCount()
        {
            // This count comes from the static Quarantine class, not from the core, unlike the
            // active threat count above.
            return SoldeRia.AV.Quarantine.Count;
        }
        
        #endregion

        #region IAVModule Members


        public void ShowQuarantineUI()
        {
            core.ShowQuarantineUI();
        }

        #endregion
    }
}
