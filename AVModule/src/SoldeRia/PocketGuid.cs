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

// Namespaces that files of this part name in their using directives, with no types of their own.
namespace Core
{
}

namespace MIC
{
}
