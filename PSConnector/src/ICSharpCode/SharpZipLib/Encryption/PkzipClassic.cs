using System;
using System.Security.Cryptography;

using ICSharpCode.SharpZipLib.Checksums;

namespace ICSharpCode.SharpZipLib.Encryption
{
	/// <summary>
	/// PKZIP ClassicXOR Encryption.
	/// </summary>
	/// <remarks>
	/// Code based on the ficticious 'strong' encryption described in 
	/// http://www.winzip.com/wz54.htm#E4
	/// </remarks>
	/// <example>
	/// <code>
	/// ZipEntry entry = myInputStream.GetNextEntry();
	///if (entry.IsCrypted == true) {
	///   myInputStream.Password = "Secret";
	///}
	/// </code>
	/// </example>
	public abstract class PkzipClassic : SymmetricAlgorithm
	{
		/// <summary>
		/// Generates new encryption keys based on given seed
		/// </summary>
		/// <param name="seed">The seed</param>
		/// <returns>New keys</returns>
		static public byte[] GenerateKeys(byte[] seed)
		{
			// A null or empty seed is rejected, since the keys would otherwise stay at their fixed
			// starting values.
			if ( seed == null ) {
				throw new ArgumentNullException("seed");
			}
			
			if ( seed.Length == 0 ) {
				throw new ArgumentException("Length is zero", "seed");
			}
			
			// Fixed starting keys, so the same seed always yields the same 12 bytes.
			uint[] newKeys = {
				0x12345678, 
				0x23456789, 
				0x34567890
			};
			
			int index = 0;
			while ( index < seed.Length ) {
				// Order matters: key 1 takes the low byte of the just-updated key 0, and key 2
				// takes the top byte of the just-updated key 1.
				newKeys[0] = Crc32.ComputeCrc32(newKeys[0], seed[index]);
				newKeys[1] = newKeys[1] + ( byte )newKeys[0];
				// In an unchecked context this uint arithmetic wraps modulo 2^32.
				newKeys[1] = newKeys[1] * 134775813 + 1;
				newKeys[2] = Crc32.ComputeCrc32(newKeys[2], ( byte )( newKeys[1] >> 24 ));
				index += 1;
			}
			
			// Each key is stored little-endian, and keys 0, 1 and 2 fill bytes 0-3, 4-7 and 8-11.
			// Example: 0x12345678 becomes 78 56 34 12.
			byte[] result = new byte[12];
			
			result[0] = ( byte )(newKeys[0] & 0xff);
			result[1] = ( byte )((newKeys[0] >> 8) & 0xff);
			result[2] = ( byte )((newKeys[0] >> 16) & 0xff);
			result[3] = ( byte )((newKeys[0] >> 24) & 0xff);
			result[4] = ( byte )(newKeys[1] & 0xff);
			result[5] = ( byte )((newKeys[1] >> 8) & 0xff);
			result[6] = ( byte )((newKeys[1] >> 16) & 0xff);
			result[7] = ( byte )((newKeys[1] >> 24) & 0xff);
			result[8] = ( byte )(newKeys[2] & 0xff);
			result[9] = ( byte )((newKeys[2] >> 8) & 0xff);
			result[10] = ( byte )((newKeys[2] >> 16) & 0xff);
			result[11] = ( byte )((newKeys[2] >> 24) & 0xff);
			
			return result;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		protected PkzipClassic()
		{ }
	}
}
