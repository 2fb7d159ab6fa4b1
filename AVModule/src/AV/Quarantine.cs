using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

using SoldeRia.SecurityShield;

namespace SoldeRia.AV
{
	/// <summary>
	/// Infected files are kept encrypted in the quarantine folder of the app folder, one file per
	/// quarantine ID, and recorded in q.dat. The records are reread whenever q.dat was changed by
	/// the other program (launcher or service). Scans leave alone the files being restored and the
	/// files under a temporary exclusion.
	/// </summary>
	public static class Quarantine
	{
		private const string QuarantineFolder = "quarantine";

		/// <summary>
		/// How long the scans of this program leave a restored file alone; the service gets its
		/// own notice of the restore.
		/// </summary>
		private static readonly TimeSpan RestoreExclusion = TimeSpan.FromMinutes(1);

		private static object m_lock = new object();
		private static MetadataManager m_metadata;
		private static List<string> m_restoring = new List<string>();
		private static Dictionary<string, DateTime> m_exclusions = new Dictionary<string, DateTime>();

		/// <summary>
		/// The records as q.dat holds them now. Callers hold m_lock.
		/// </summary>
		private static MetadataManager Metadata
		{
			get
			{
				if (m_metadata == null)
				{
					m_metadata = new MetadataManager();
				}
				m_metadata.GetAllQuarantinedFiles();
				return m_metadata;
			}
		}

		/// <summary>
		/// Encrypts the detected file into the quarantine folder, records it and removes the
		/// original. Returns null, leaving the original in place, when any step fails.
		/// </summary>
		public static QuarantinedFile AddToQuarantine(VirusDetection vd)
		{
			QuarantinedFile qf = new QuarantinedFile();
			qf.OriginalFilePath = vd.FilePath;
			qf.VirusName = vd.VirusName;
			qf.VirusID = vd.VirusID;
			qf.ID = PocketGuid.NewGuid().ToString().ToLower();
			qf.QuarantinePath = Path.Combine(FileManagement.GetAbsolutePath(QuarantineFolder), qf.ID);

			lock (m_lock)
			{
				try
				{
					EncryptorData data = FileEncryptor.Encrypt(vd.FilePath, qf.QuarantinePath);
					if (data.checksum == null || !File.Exists(qf.QuarantinePath))
					{
						return null;
					}
					qf.Checksum = data.checksum;
					File.Delete(vd.FilePath);
					Metadata.AddFileToQuarantine(ref qf);
					return qf;
				}
				catch (Exception e)
				{
					FileManagement.Log("AddToQuarantine() ex", e.Message);
					try
					{
						File.Delete(qf.QuarantinePath);
					}
					catch (Exception)
					{
					}
					return null;
				}
			}
		}

		/// <summary>
		/// Decrypts the quarantined copy back to its original path. When the checksum of the result
		/// differs from the recorded one the restored file is removed again and the record stays.
		/// </summary>
		public static bool RestoreFromQuarantine(string quarantineId)
		{
			QuarantinedFile qf = GetQuarantinedFile(quarantineId);
			if (qf == null)
			{
				return false;
			}

			lock (m_lock)
			{
				m_restoring.Add(qf.OriginalFilePath);
			}
			try
			{
				// The file comes back infected: the scans of both programs leave it alone for a while.
				AddTemporaryScanningExclusion(qf.OriginalFilePath, DateTime.Now + RestoreExclusion);
				ControllerClient.GetController().ReportVirusRestoration(qf.OriginalFilePath, qf.VirusName);

				byte[] encrypted = null;
				if (!FileManagement.ReadFile(qf.QuarantinePath, ref encrypted)
					|| !FileManagement.SaveFile(qf.OriginalFilePath, encrypted, FileMode.Create))
				{
					return false;
				}
				EncryptorData data = FileEncryptor.Decrypt(qf.OriginalFilePath);
				if (!FileEncryptor.AreChecksumsSame(data.checksum, qf.Checksum))
				{
					File.Delete(qf.OriginalFilePath);
					return false;
				}

				lock (m_lock)
				{
					File.Delete(qf.QuarantinePath);
					Metadata.RemoveFileFromQuarantine(qf.ID);
				}
				return true;
			}
			catch (Exception e)
			{
				FileManagement.Log("RestoreFromQuarantine() ex", e.Message);
				return false;
			}
			finally
			{
				lock (m_lock)
				{
					m_restoring.Remove(qf.OriginalFilePath);
				}
			}
		}

		/// <summary>
		/// Takes a quarantine ID (the copy and its record are removed) or the path of a detected
		/// file that was not quarantined (the file itself is removed).
		/// </summary>
		public static bool DeleteFromQuarantine(string id)
		{
			lock (m_lock)
			{
				MetadataManager metadata = Metadata;
				if (metadata.IsQuarantined(id))
				{
					QuarantinedFile qf = metadata.GetQuarantinedFile(id);
					if (File.Exists(qf.QuarantinePath))
					{
						File.Delete(qf.QuarantinePath);
					}
					return metadata.RemoveFileFromQuarantine(id);
				}
			}
			if (File.Exists(id))
			{
				File.Delete(id);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The record of the ID, or null when there is none.
		/// </summary>
		public static QuarantinedFile GetQuarantinedFile(string id)
		{
			lock (m_lock)
			{
				MetadataManager metadata = Metadata;
				return metadata.IsQuarantined(id) ? metadata.GetQuarantinedFile(id) : null;
			}
		}

		public static List<QuarantinedFile> GetQuarantineList()
		{
			lock (m_lock)
			{
				return Metadata.GetAllQuarantinedFiles();
			}
		}

		public static int Count
		{
			get
			{
				return GetQuarantineList().Count;
			}
		}

		/// <summary>
		/// A record whose encrypted copy is gone can never be restored, so it is dropped.
		/// </summary>
		public static void CheckMetadataItem(QuarantinedFile qf)
		{
			lock (m_lock)
			{
				if (!File.Exists(qf.QuarantinePath))
				{
					Metadata.RemoveFileFromQuarantine(qf.ID);
				}
			}
		}

		public static bool IsBeingRestored(string path)
		{
			lock (m_lock)
			{
				return m_restoring.Contains(path);
			}
		}

		/// <summary>
		/// Until the expiration the scans leave alone the file.
		/// </summary>
		public static void AddTemporaryScanningExclusion(string filename, DateTime expiration)
		{
			lock (m_lock)
			{
				m_exclusions[filename] = expiration;
			}
		}

		/// <summary>
		/// True while an exclusion that has not expired covers the path; expired ones are dropped.
		/// </summary>
		public static bool IsExcluded(string path)
		{
			lock (m_lock)
			{
				bool excluded = false;
				foreach (string name in new List<string>(m_exclusions.Keys))
				{
					if (m_exclusions[name] < DateTime.Now)
					{
						m_exclusions.Remove(name);
					}
					else if (path == name)
					{
						excluded = true;
					}
				}
				return excluded;
			}
		}

		/// <summary>
		/// The path of the running program, as the device's GetModuleFileName gives it for
		/// IntPtr.Zero; returns its length.
		/// </summary>
		public static int GetModuleFileName(IntPtr hModule, StringBuilder lpFilename, int nSize)
		{
			Assembly program = Assembly.GetEntryAssembly();
			string path = (program != null) ? program.Location
				: System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
			if (path.Length >= nSize)
			{
				path = path.Substring(0, nSize - 1);
			}
			lpFilename.Length = 0;
			lpFilename.Append(path);
			return path.Length;
		}
	}
}
