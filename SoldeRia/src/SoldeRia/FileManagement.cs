using System;
using System.IO;
using System.Text;

namespace SoldeRia
{
	/// <summary>
	/// Reads and writes the data files of the app folder.
	/// </summary>
	public class FileManagement
	{
		/// <summary>
		/// Roots a relative path at the app folder. Where the exact name is missing, a file whose
		/// name differs only in case is taken.
		/// </summary>
		public static string GetAbsolutePath(string path)
		{
			string full = path.Replace('\\', '/');
			if (!Path.IsPathRooted(full))
			{
				full = Path.Combine(Utility.GetAppDir(), full);
			}
			string dir = Path.GetDirectoryName(full);
			if (!File.Exists(full) && !Directory.Exists(full) && Directory.Exists(dir))
			{
				foreach (string candidate in Directory.GetFileSystemEntries(dir))
				{
					if (string.Equals(Path.GetFileName(candidate), Path.GetFileName(full), StringComparison.OrdinalIgnoreCase))
					{
						return candidate;
					}
				}
			}
			return full;
		}

		public static bool ReadFile(string path, ref StringBuilder content)
		{
			byte[] data = null;
			if (!ReadFile(path, ref data))
			{
				return false;
			}
			content.Append(Encoding.UTF8.GetString(data));
			return true;
		}

		public static bool ReadFile(string path, ref byte[] content)
		{
			try
			{
				content = File.ReadAllBytes(GetAbsolutePath(path));
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool SaveFile(string path, string content, FileMode mode)
		{
			return SaveFile(path, Encoding.UTF8.GetBytes(content), mode);
		}

		public static bool SaveFile(string path, byte[] content, FileMode mode)
		{
			try
			{
				string full = GetAbsolutePath(path);
				Directory.CreateDirectory(Path.GetDirectoryName(full));
				using (FileStream fs = new FileStream(full, mode, FileAccess.Write))
				{
					fs.Write(content, 0, content.Length);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Appends a dated line to logs/error.log; returns 1 when it was written, else 0.
		/// </summary>
		public static int Log(string title, string message)
		{
			string line = string.Format("{0}\t{1}\t{2}\r\n", DateTime.Now.ToString("yyyy-MM-dd HH:mm"), title, message);
			return SaveFile(@"logs\error.log", line, FileMode.Append) ? 1 : 0;
		}
	}
}
