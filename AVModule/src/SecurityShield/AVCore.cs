namespace SoldeRia.SecurityShield
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.Runtime.InteropServices;

	using Shared;
	using SoldeRia.AV;

	/// <summary>
	/// The background scanner behind AVModule: scans folders, files and the storage cards on worker
	/// threads with the AVWrap engine, and hands every detection to the quarantine (VirusManager)
	/// and to the server report.
	/// </summary>
	public class AVCore
	{
		// From AVWrap.dll
		//
		[DllImport("AVWrap.dll", EntryPoint="ScanFile", SetLastError=true, CharSet=CharSet.Unicode)]
		static extern int ScanFile(string message, StringBuilder returnMessage);
		[DllImport("AVWrap.dll")]
		static extern int InitializePath(string dbdir);
		[DllImport("AVWrap.dll")]
		static extern int InitializeKey(string dbkey);

		/// <summary>
		/// What InitializePath returns once the database is loaded.
		/// </summary>
		internal const int DBLoaded = 42;

		/// <summary>
		/// The engine holds one database for the whole program, so loading and scanning never
		/// overlap.
		/// </summary>
		private static object engineLock = new object();

		private bool m_dbLoaded = false;
		private VirusManager m_vm;
		private SendCommandDelegate m_comDel;
		private ManualResetEvent m_cardScans = new ManualResetEvent(true);
		private Hashtable m_scans = new Hashtable();
		private ProfileManager profman = ProfileManager.GetProfile();

		/// <summary>
		/// A scan started with feedback: its id, its callback and whether it was cancelled.
		/// </summary>
		private class ScanJob
		{
			public int id;
			public ScanEventCallback callback;
			public bool cancelled = false;
			public int total = 0;
			public int scanned = 0;
		}

		public AVCore()
		{
			m_vm = new VirusManager(FileManagement.GetAbsolutePath(@"logs\antivirus.log"));
		}

		public SendCommandDelegate CommandDelegate
		{
			set
			{
				m_comDel = value;
			}
		}

		/// <summary>
		/// Loads viruses.db into the engine. Without a database (or with a damaged one) nothing is
		/// found until the next ReinitDB.
		/// </summary>
		public void ReinitDB()
		{
			string dbPath = FileManagement.GetAbsolutePath("viruses.db");
			lock (engineLock)
			{
				m_dbLoaded = false;
				if (!File.Exists(dbPath))
				{
					return;
				}
				try
				{
					InitializeKey(Utility.GetCryptKey());
					m_dbLoaded = (InitializePath(dbPath) == DBLoaded);
				}
				catch (Exception e)
				{
					FileManagement.Log("ReinitDB", e.Message);
				}
			}
			if (!m_dbLoaded)
			{
				FileManagement.Log("ReinitDB", "The virus database could not be loaded.");
			}
		}

		public void ScanFolder(string[] paths)
		{
			StartScan(paths, null, false);
		}

		public void ScanThis(string path)
		{
			StartScan(new string[1] { path }, null, false);
		}

		/// <summary>
		/// Scans every storage card; the scan waits while card scans are paused.
		/// </summary>
		public void ScanStorageCards()
		{
			StartScan(Utility.GetStorageCardNames(), null, true);
		}

		public void PauseCardScans(bool pause)
		{
			if (pause)
			{
				m_cardScans.Reset();
			}
			else
			{
				m_cardScans.Set();
			}
		}

		public void AddTemporaryScanningExclusion(string filename, DateTime expiration)
		{
			Quarantine.AddTemporaryScanningExclusion(filename, expiration);
		}

		/// <summary>
		/// Calls back each file scanned with the percentage done, then the completion (unless the
		/// scan is cancelled first).
		/// </summary>
		public void StartScanWithFeedback(int id, string path, ScanEventCallback sec)
		{
			ScanJob job = new ScanJob();
			job.id = id;
			job.callback = sec;
			lock (m_scans)
			{
				m_scans[id] = job;
			}
			StartScan(new string[1] { path }, job, false);
		}

		public void CancelScan(int id)
		{
			lock (m_scans)
			{
				if (m_scans.ContainsKey(id))
				{
					((ScanJob)m_scans[id]).cancelled = true;
				}
			}
		}

		/// <summary>
		/// The count of the results list while one is loaded; 0 when none is (VirusManager clears
		/// its list once shown).
		/// </summary>
		public int GetActiveThreatCount()
		{
			try
			{
				return m_vm.GetActiveThreatCount();
			}
			catch (NullReferenceException)
			{
				return 0;
			}
		}

		public void ShowQuarantineUI()
		{
			m_vm.DisplayList();
		}

		#region Scanning
		private void StartScan(string[] paths, ScanJob job, bool cards)
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					Scan(paths, job, cards);
				}
				catch (Exception e)
				{
					FileManagement.Log("AVCore scan", e.Message);
				}
			});
		}

		private void Scan(string[] paths, ScanJob job, bool cards)
		{
			List<string> files = new List<string>();
			foreach (string path in paths)
			{
				ListFiles(path, files);
			}
			if (job != null)
			{
				job.total = files.Count;
			}

			foreach (string file in files)
			{
				if (cards)
				{
					m_cardScans.WaitOne();
				}
				if (job != null)
				{
					if (job.cancelled)
					{
						break;
					}
					job.scanned++;
					if (job.callback != null)
					{
						job.callback(job.id, file, false, job.scanned * 100f / job.total);
					}
				}
				ScanOne(file);
			}

			if (job != null)
			{
				lock (m_scans)
				{
					if (m_scans[job.id] == job)
					{
						m_scans.Remove(job.id);
					}
				}
				if (!job.cancelled && job.callback != null)
				{
					job.callback(job.id, string.Empty, true, 100f);
				}
			}
		}

		/// <summary>
		/// Adds the path when it is a file, else every file under the folder. Folders that can't be
		/// read and linked folders (which may loop) are skipped.
		/// </summary>
		private void ListFiles(string path, List<string> files)
		{
			if (File.Exists(path))
			{
				files.Add(path);
				return;
			}
			Queue dirs = new Queue();
			dirs.Enqueue(path);
			while (dirs.Count > 0)
			{
				string dir = (string)dirs.Dequeue();
				try
				{
					files.AddRange(Directory.GetFiles(dir));
					foreach (string sub in Directory.GetDirectories(dir))
					{
						if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) == 0)
						{
							dirs.Enqueue(sub);
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private void ScanOne(string file)
		{
			if (Quarantine.IsExcluded(file) || Quarantine.IsBeingRestored(file))
			{
				return;
			}

			StringBuilder sb = new StringBuilder(64);
			int scanResults;
			lock (engineLock)
			{
				if (!m_dbLoaded)
				{
					return;
				}
				scanResults = ScanFile(file, sb);
			}
			if (scanResults > 0)
			{
				Detected(VirusDetection.ParseVirus(file, sb.ToString()));
			}
		}

		/// <summary>
		/// Several watcher events can name one file: a file already gone (quarantined by an earlier
		/// one) is not reported again.
		/// </summary>
		private void Detected(VirusDetection vd)
		{
			lock (m_vm)
			{
				if (!File.Exists(vd.FilePath))
				{
					return;
				}
				m_vm.Add(vd, false);
			}
			profman.ReportVirus(vd);
		}
		#endregion
	}
}
