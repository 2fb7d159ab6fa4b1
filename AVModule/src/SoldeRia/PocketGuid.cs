using System;

namespace SoldeRia
{
	/// <summary>
	/// Makes the random GUIDs the device has no API for (quarantine IDs).
	/// </summary>
	public class PocketGuid
	{
		public static Guid NewGuid()
		{
			return Guid.NewGuid();
		}
	}
}
