namespace ICSharpCode.SharpZipLib.Checksums
{
	/// <summary>
	/// The CRC-32 step (polynomial 0xEDB88320, as zip uses) that PkzipClassic calls; the
	/// SharpZipLib package keeps its own member of this name internal.
	/// </summary>
	internal static class Crc32
	{
		static readonly uint[] table_ = CreateTable();

		static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for ( uint n = 0; n < 256; n++ ) {
				uint c = n;
				for ( int k = 0; k < 8; k++ ) {
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		/// <summary>
		/// Adds one byte to a running CRC value.
		/// </summary>
		public static uint ComputeCrc32(uint oldCrc, byte value)
		{
			return table_[(oldCrc ^ value) & 0xFF] ^ (oldCrc >> 8);
		}
	}
}
