using System;

namespace SoldeRia
{
	/// <summary>
	/// Carries the path of a file or directory that should be scanned.
	/// </summary>
	public class ScanRequestEventArgs : EventArgs
	{
		/// <summary>
		/// Immutable after construction; only getters are exposed.
		/// </summary>
		private string m_path;
		private bool m_isFile;

		public ScanRequestEventArgs(string path, bool isFile)
		{
			m_path = path;
			// True for a single file, false for a directory to scan recursively.
			m_isFile = isFile;
		}

		public string Path
		{
			get { return m_path; }
		}

		public bool IsFile
		{
			get { return m_isFile; }
		}
	}
}
