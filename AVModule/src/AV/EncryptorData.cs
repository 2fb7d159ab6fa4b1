/*
 * Pairs a byte array with a checksum string as one value.
 */
using SoldeRia;
using Shared;

namespace SoldeRia.AV
{
	internal struct EncryptorData
	{
		/// <summary>
		/// Struct copies share this array, since only the reference is copied.
		/// </summary>
		public byte[] data;
		public string checksum;
	}
}
