/*
 * Encrypts and decrypts files with Triple DES and computes MD5 hex checksums for comparing file
 * contents. Encrypt hashes the plaintext before encrypting it, and Decrypt hashes the recovered
 * bytes, so both record the checksum of the plaintext and those values can be compared with
 * AreChecksumsSame or CheckChecksum. Both methods run the bytes through Transform with the one
 * shared provider, key and IV, and report failures by logging instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

using Shared;

namespace SoldeRia.AV
{	
	internal class FileEncryptor
	{
		private static Encoding enc = Encoding.UTF8;

		// Declare CryptoServiceProvider object
		private static TripleDESCryptoServiceProvider crypto = new TripleDESCryptoServiceProvider();

		// Initialize symmetric key and initialization vector
		private static byte[] iv = Convert.FromBase64String("SVZfUExBQ0U=");
		private static byte[] key = Convert.FromBase64String("S0VZX1BMQUNFSE9MREVSXzI0QllURVMh");

        /// <summary>
        /// Reads the file, decrypts it and writes the plaintext back over the same path. If the
        /// read reports failure, the fresh EncryptorData is returned untouched.
        /// </summary>
        public static EncryptorData Decrypt(String filepath)
		{
			EncryptorData data;
			data = new EncryptorData();
			try 
			{
				byte[] fileEncrypted = null;
				if(FileManagement.ReadFile(filepath, ref fileEncrypted))
				{
					try 
					{
						// Each call builds a new decryptor from the shared key and IV, so calls do
						// not share transform state.
						data.data = Transform(fileEncrypted, crypto.CreateDecryptor(key, iv));
						data.checksum = GenerateChecksum(data.data);
						if(!FileManagement.SaveFile(filepath, data.data, FileMode.Create))
						{
							throw new Exception("Could not save encrypted file.");
						}
					}
					catch (Exception e) 
					{
						FileManagement.Log("Decrypt() ex",e.Message);
						// Data not updated; the null checksum tells the caller
						data.checksum = null;
					}
					// Reached after a successful decrypt and after a failed one; the caller tells
					// them apart by the checksum.
					return data;
				}
			}
			catch(Exception e)
			{
				FileManagement.Log("Decrypt() ex",e.Message);
				
			}
			return data;
		}

		// Returns the checksums computed
		public static EncryptorData Encrypt(string source, string destination)
		{
			EncryptorData data;
			data = new EncryptorData();
			try 
			{
				byte[] rawData = null;
				if(FileManagement.ReadFile(source, ref rawData))
				{
					// Hashed before encryption, so the value matches what Decrypt later computes
					// on the decrypted bytes.
					data.checksum = GenerateChecksum(rawData);

					data.data = Transform(rawData, crypto.CreateEncryptor(key, iv));
					if(!FileManagement.SaveFile(destination, data.data, FileMode.Create))
					{
						throw new Exception("Could not save encrypted file.");
					}
				}
			}
			catch(Exception e)
			{
				FileManagement.Log("Encrypt() ex", e.Message);
			}
			return data;
		}

		// Performs the encryption
		private static byte[] Transform(byte[] input,ICryptoTransform CryptoTransform)
		{
			// Create the necessary streams
			MemoryStream memStream = new MemoryStream();
			CryptoStream stream = new CryptoStream(memStream , CryptoTransform, CryptoStreamMode.Write);
			// Transform the bytes as requested
			stream.Write(input, 0, input.Length);
			// Writes out the last padded block; without this call the output would lack its final
			// block.
			stream.FlushFinalBlock();
			// Read the memory stream and convert it back into byte array
			memStream.Position = 0;
			byte[] result = memStream.ToArray();
			// Close and release the streams
			memStream.Close();
			stream.Close();
			// Hand back the encrypted buffer
			return result;
		}

		/// <summary>
		/// Returns false only when the file does not exist. Any other read failure throws out of
		/// GenerateChecksum and is not caught here.
		/// </summary>
		public static bool CheckChecksum(String checksum, String filename)
		{
			String fileChecksumValue = String.Empty;
			try 
			{
				fileChecksumValue = GenerateChecksum(filename);
			}
			catch (FileNotFoundException e) 
			{
				return false;
			}
			// Case-insensitive, so an uppercase hex checksum matches the lowercase one
			// GenerateChecksum produces.
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;
			return 0 == comparer.Compare(fileChecksumValue, checksum);
		}

		public static bool AreChecksumsSame(string checksum1, string checksum2)
		{
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;
			return 0 == comparer.Compare(checksum1,checksum2);
		}

		// Computes the MD5 checksum of the data as a hex string
		private static string GenerateChecksum(byte[] data)
		{
			MD5 chkSum = MD5.Create();
			byte[] computedMD5 = chkSum.ComputeHash(data);
			StringBuilder code = new StringBuilder();
			// Each of the 16 MD5 bytes becomes two lowercase hex digits ("x2" turns 0x0A into
			// "0a"), giving a 32-character string.
			for (int i = 0; i < computedMD5.Length; i++)
				code.Append(computedMD5[i].ToString("x2"));
			return code.ToString();


		}
		public static string GenerateChecksum(String filename)
		{
			// Compute MD5 checksum for a filename
			byte[] data = null;
			// A failed read throws FileNotFoundException if the file is absent and a plain
			// Exception otherwise, which lets CheckChecksum tell the two cases apart.
			bool readSuccess = FileManagement.ReadFile(filename, ref data);
			if (!readSuccess) {
				if (!File.Exists(filename)) {
					throw new FileNotFoundException(String.Format("File '{0}' not found. Checksum could not be generated.", filename));
				}
				throw new Exception(String.Format("GenerateChecksum() could not read from file '{0}'", filename));
			}
			return GenerateChecksum(data);
		}
	}
}
