using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace SoldeRia.SecurityShield
{
    public class RSAManager
    {
        public DMEventTypes VerifySMSCommand(string sms)
        {
            // The text must be "SOLDERIA:args:sig"; anything with fewer than three colon-separated
            // parts throws FormatException.
            string[] parts = sms.Split(':');
            if (parts[0].Equals("SOLDERIA") && parts.Length > 2)
            {
                string args = parts[1];
                string sig = parts[2];
            }
            else
            {
                throw new FormatException("SMS Format Incorrect");
            }

            string publickey = "";
            RSAUtil.DecodePublicPEMKey(publickey);

            string privatekey = "";
            RSAUtil.DecodePrivatePEMKey(privatekey);

            return DMEventTypes.Empty;
        }

        internal class RSAUtil
        {
            /// <summary>
            /// Decodes a Base64 encoded X.509 public key (DER) without PEM header lines.
            /// </summary>
            /// <param name="pemStr">the string buffer which contains the key</param>
            /// <returns>RSA public key, or null if it could not be decoded</returns>
            public static RSACryptoServiceProvider DecodePublicPEMKey(string pemStr)
            {
                byte[] pemPublicKeyBytes = DecodeOpenSSLPublicKey(pemStr);
                if (pemPublicKeyBytes != null)
                    return DecodeX509PublicKeyRSASHA1((byte[])pemPublicKeyBytes.Clone());
                return null;
            }

            /// <summary>
            /// Decodes a Base64 encoded OpenSSL RSA private key (without PEM header lines)
            /// into an .NET RSACryptoServiceProvider class.
            /// This function works only on RSA private keys.
            /// </summary>
            /// <param name="pemStr">the string buffer which contains the key</param>
            /// <returns>RSA private key, or null if it could not be decoded</returns>
            public static RSACryptoServiceProvider DecodePrivatePEMKey(string pemStr)
            {
                byte[] pemPrivateKeyBytes = DecodeOpenSSLPrivateKey(pemStr);
                if (pemPrivateKeyBytes != null)
                {
                    RSACryptoServiceProvider rsaKey = DecodeRSAPrivateKey((byte[])pemPrivateKeyBytes.Clone());
                    return rsaKey;
                }
                return null;
            }

            /// <summary>
            /// Returns a Base64 encoded public key for use with OpenSSL.
            /// Currently always returns an empty string.
            /// </summary>
            /// <param name="key">The .NET RSA Key.</param>
            /// <returns>empty string</returns>
            public static string EncodePublicKey(RSACryptoServiceProvider key)
            {
                string strreturn = string.Empty;
                return strreturn;
            }
            /// <summary>
            /// Decodes the Base64 public key string.
            /// If the string is not valid Base64 "null" is returned.
            /// </summary>
            /// <param name="sb">the Base64 encoded key</param>
            /// <returns>the DER encoded key bytes</returns>
            private static byte[] DecodeOpenSSLPublicKey(string sb)
            {
                string normalString = sb.Trim();
                byte[] resultBytes;
                try
                {
                    resultBytes = Convert.FromBase64String(normalString);
                }
                catch
                {
                    return null;
                }

                return resultBytes;
            }

            /// <summary>
            /// Parses the data as ASN.1 X509 public key, supporting an RSA encoded key.
            /// Extract exponent and modulus
            /// </summary>
            /// <param name="x509key">ASN.1 encoded X509 public key data</param>
            /// <returns>RSA public key</returns>
            private static RSACryptoServiceProvider DecodeX509PublicKeyRSASHA1(byte[] x509key)
            {
                // encoded OID sequence for PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
                byte[] seqOid = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
                // encoded OID sequence for PKCS #1 sha1RSAEncryption szOID_RSA_SHA1RSA = "1.2.840.113549.1.1.5"
                byte[] seqOid2 = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x05, 0x05, 0x00 };
                List<int> seqOidIndexes = FindByteSubarray(x509key, seqOid);
                if (seqOidIndexes.Count == 0)
                    return null;
                int valueOffset = seqOidIndexes[0] + seqOid.Length;
                // Is the next part a bit string and if yes, read length
                if (x509key[valueOffset] != 0x03)
                    return null;

                // Skips the bit string tag, its length (one byte, or 0x81 nn, or 0x82 nn nn) and the
                // unused-bits byte.
                int offset = valueOffset + 3 + (x509key[valueOffset + 1] > 0x80 ? x509key[valueOffset + 1] - 0x80 : 0); // 0x03 (type is bit string), 0x81, 0x89 or 0x82, 0x01(length), then 0x00(notbits)
                // Next a sequence of the remaining data which contains Modulus (n) and Exponent (e)
                if (x509key[offset] != 0x30)
                    return null;
                // The sequence length takes one, two or three bytes in the same way.
                offset += (x509key[offset + 1] > 0x80 ? x509key[offset + 1] - 0x80 : 0);

                // Next is integer tag (coding 02), encoded length and integer data
                if (x509key[offset + 2] != 0x02)
                    return null; //maybe integer tag
                int index = offset + 3;
                byte first_byte = x509key[index];
                // Modulus length is one byte, or 0x81 nn or 0x82 nn nn for moduli of 1024 bits and
                // more.
                int modulus_length = System.Convert.ToInt16(first_byte);
                ++index;
                if (first_byte == 0x81)
                    modulus_length = x509key[index++];
                else if (first_byte == 0x82)
                {
                    modulus_length = x509key[index] * 256 + x509key[index + 1];
                    index += 2;
                }
                // Leading zero bytes of the integer are dropped and the length reduced to match,
                // because RSAParameters expects the unsigned magnitude.
                while (x509key[index] == 0x00)
                {
                    ++index;
                    --modulus_length;
                }
                byte[] modulus = new byte[modulus_length];
                Array.Copy(x509key, index, modulus, 0, modulus_length);

                index += modulus_length;
                byte exponentType = x509key[index];
                // Despite the name this is the exponent data start: index + the tag byte's value
                // (0x02) skips the tag and the length byte.
                int exponentLength = index + System.Convert.ToInt16(exponentType);
                byte exponentLengthType = x509key[index + 1];
                int exponent_length = System.Convert.ToInt16(exponentLengthType);
                byte[] exponent = new byte[exponent_length];
                Array.Copy(x509key, exponentLength, exponent, 0, exponent_length);

                RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider();
                RSAParameters rsaParams;
                rsaParams = new RSAParameters();
                rsaParams.Modulus = modulus;
                rsaParams.Exponent = exponent;
                rsaCsp.ImportParameters(rsaParams);

                return rsaCsp;
            }

            /// <summary>
            /// Decodes the Base64 encoded private key string into the
            /// ASN.1 encoded private key bytes
            /// </summary>
            /// <param name="instr">Base64 encoded private key</param>
            /// <returns>the key bytes, or null if the string is not valid Base64</returns>
            private static Byte[] DecodeOpenSSLPrivateKey(string instr)
            {

                string normalString = instr.Trim();
                byte[] resultBytes;
                try
                {
                    resultBytes = Convert.FromBase64String(normalString);
                }
                catch (FormatException)
                {
                    return null;
                }
                return resultBytes;
            }

            /// <summary>
            /// Decodes the ASN.1 encoded private RSA key
            /// </summary>
            /// <param name="privateKey">the ASN.1 encoded private RSA key</param>
            /// <returns>De-coded RSA private key</returns>
            private static RSACryptoServiceProvider DecodeRSAPrivateKey(byte[] privateKey)
            {
                byte[] MODULUS, E, D, P, Q, DP, DQ, IQ;

                // ---------  Set up stream to read the asn.1 encoded RSAPrivateKey blob  ------
                MemoryStream mem = new MemoryStream(privateKey);
                BinaryReader binr = new BinaryReader(mem, Encoding.ASCII);    //wrap Memory Stream with BinaryReader for easy reading
                byte bt = 0;
                ushort twobytes = 0;
                int elems = 0;

                RSACryptoServiceProvider rsaCsp = null;
                try
                {
                    twobytes = binr.ReadUInt16();
                    // BinaryReader is little-endian, so the bytes 30 81 arrive as 0x8130; the
                    // following one or two length bytes are then skipped.
                    if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                        binr.ReadByte(); //advance 1 byte
                    else if (twobytes == 0x8230)
                        binr.ReadInt16(); //advance 2 bytes
                    else
                        return null;

                    twobytes = binr.ReadUInt16();
                    // Expects INTEGER tag 02 with length 01 followed by a version byte of 0.
                    if (twobytes != 0x0102) //version number
                        return null;
                    bt = binr.ReadByte();
                    if (bt != 0x00)
                        return null;

                    //------  all private key components are Integer sequences ----
                    elems = GetIntegerSize(binr);
                    MODULUS = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    E = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    D = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    P = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    Q = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    DP = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    DQ = binr.ReadBytes(elems);

                    elems = GetIntegerSize(binr);
                    IQ = binr.ReadBytes(elems);

                    //Now that we have everything we need - create a key...
                    rsaCsp = new RSACryptoServiceProvider();
                    RSAParameters rsaParams;

                    rsaParams = new RSAParameters();

                    rsaParams.Modulus = MODULUS;
                    rsaParams.Exponent = E;
                    rsaParams.D = D;
                    rsaParams.P = P;
                    rsaParams.Q = Q;
                    rsaParams.DP = DP;
                    rsaParams.DQ = DQ;
                    rsaParams.InverseQ = IQ;
                    rsaCsp.ImportParameters(rsaParams);
                }
                catch
                {
                    rsaCsp = null;
                }
                finally
                {
                    binr.Close();
                    mem.Close();
                }

                return rsaCsp;
            }


            /// <summary>
            /// Just a simple substring search utility function which returns the locations of a target binary array in a source binary array.
            /// </summary>
            /// <param name="source">Source Array to search in</param>
            /// <param name="search">Target Array to be found</param>
            /// <returns>List of integers representing the index where the search-bytes start in the source-bytes array</returns>
            private static List<int> FindByteSubarray(byte[] source, byte[] search)
            {
                List<int> indexes = new List<int>();
                // Positions are checked up to source.Length - search.Length, so the inner loop
                // never reads past the end.
                for (int i = 0; i < ((source.Length - search.Length) + 1); i++)
                {
                    if (source[i] == search[0])
                    {
                        bool found = true;
                        for (int j = 1; j < search.Length; j++)
                        {
                            if (source[i + j] != search[j])
                            {
                                found = false;
                                break;
                            }
                        }
                        if (found)
                            indexes.Add(i);
                    }
                }
                return indexes;
            }
            /// <summary>
            /// Compares the contents of two binary arrays
            /// </summary>
            /// <param name="a">first array</param>
            /// <param name="b">second array</param>
            /// <returns>data content equals?</returns>
            private static bool CompareBytearrays(byte[] a, byte[] b)
            {
                if (a.Length != b.Length)
                    return false;
                int i = 0;
                foreach (byte c in a)
                {
                    if (c != b[i])
                        return false;
                    i++;
                }
                return true;
            }
            /// <summary>
            /// Opens a file and returns array of bytes
            /// </summary>
            /// <param name="filepath">file path to load</param>
            /// <returns>file contents as byte array</returns>
            private static byte[] GetFileBytes(string filepath)
            {
                if (!File.Exists(filepath))
                    return null;

                byte[] filecontent;
                Stream input = null;

                try
                {
                    input = new FileStream(filepath, FileMode.Open);

                    int filelength = (int)input.Length;
                    filecontent = new byte[filelength];

                    input.Seek(0, SeekOrigin.Begin);
                    input.Read(filecontent, 0, filelength);
                }
                finally
                {
                    if (input != null)
                    {
                        input.Close();
                    }
                }

                return filecontent;
            }

            //-------   Read the length of the following INTEGER, skipping its leading zero bytes --------
            private static int GetIntegerSize(BinaryReader binr)
            {
                byte bt = 0;
                byte lowbyte = 0x00;
                byte highbyte = 0x00;
                int count = 0;
                bt = binr.ReadByte();
                // A missing INTEGER tag yields a size of 0, after which the caller reads an empty
                // component.
                if (bt != 0x02) // expect integer
                    return 0;
                bt = binr.ReadByte();
                if (bt == 0x81)
                    count = binr.ReadByte(); // data size in next byte
                else
                    if (bt == 0x82)
                {
                    highbyte = binr.ReadByte(); // data size in next 2 bytes
                    lowbyte = binr.ReadByte();
                    // The two length bytes are big-endian; reversing them into a little-endian
                    // Int32 gives for example 01 01 -> 257.
                    byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                    count = BitConverter.ToInt32(modint, 0);
                }
                else
                {
                    count = bt;		// we already have the data size
                }

                // High-order zero padding is consumed here so the caller reads only the
                // significant bytes.
                while (binr.PeekChar() == 0x00)
                {	//remove high order zeros in data
                    binr.ReadByte();
                    count--;
                }

                return count;
            }

            private static string ToHexString(byte[] bytes)
            {
                if (bytes == null) return null;

                char[] hexDigits = {
			                      '0', '1', '2', '3', '4', '5', '6', '7',
			                      '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};
                char[] chars = new char[bytes.Length * 2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i];
                    chars[i * 2] = hexDigits[b >> 4];
                    chars[i * 2 + 1] = hexDigits[b & 0xF];
                }
                return new string(chars);
            }

            public static bool CompareByteArrays(byte[] a, byte[] b)
            {
                if (a == null)
                    return false;
                if (b == null)
                    return false;
                if (a.Length != b.Length)
                    return false;
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != b[i])
                        return false;
                }
                return true;
            }

        }
    }
}
