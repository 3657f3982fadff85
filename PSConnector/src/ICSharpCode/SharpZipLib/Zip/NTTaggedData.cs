using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// A zip extra data NT tagged values.
	/// </summary>
	public class NTTaggedData : ITaggedData
	{
		/// <summary>
		/// Defaults are file time 0, expressed in local time.
		/// </summary>
		DateTime _lastAccessTime = DateTime.FromFileTime(0);
		DateTime _lastModificationTime = DateTime.FromFileTime(0);
		DateTime _createTime = DateTime.FromFileTime(0);

		/// <summary>
		/// Get the ID for this tagged data value.
		/// </summary>
		public short TagID => 10;

        /// <summary>
        /// Set the data from the raw values provided.
        /// </summary>
        /// <param name="data">The raw data to extract values from.</param>
        /// <param name="index">The index to start extracting values from.</param>
        /// <param name="count">The number of bytes available.</param>
        public void SetData(byte[] data, int index, int count)
		{
			// Layout is 4 reserved bytes, then records of tag, length and data. Only tag 1 with at
			// least 24 bytes is read, as three 8-byte file times: modification, access, creation.
			// A shorter tag 1 stops parsing and keeps the defaults. Other tags are skipped by
			// their length.
			using ( MemoryStream ms = new MemoryStream(data, index, count, false) ) {
				using ( ZipHelperStream zhs = new ZipHelperStream(ms) ) {

					// reserved
					zhs.ReadLEInt();

					while( zhs.Position < zhs.Length ) {
						int ntfsTag = zhs.ReadLEShort();
						int ntfsLength = zhs.ReadLEShort();
						if ( ntfsTag == 1 ) {
							if ( ntfsLength < 24 ) {
								break;
							}
							long lastModUtc = zhs.ReadLELong();
							// FromFileTime converts the stored UTC value to local time and throws
							// for a negative or out-of-range value. That exception is not caught
							// here, and times already read stay set.
							_lastModificationTime = DateTime.FromFileTime(lastModUtc);

							long lastAccUtc = zhs.ReadLELong();
							_lastAccessTime = DateTime.FromFileTime(lastAccUtc);

							long createUtc = zhs.ReadLELong();
							_createTime = DateTime.FromFileTime(createUtc);

							break;
						}
						zhs.Seek(ntfsLength, SeekOrigin.Current);
					}
				}
			}
		}//end SetData()

        /// <summary>
        /// Get the binary data representing this instance.
        /// </summary>
        /// <returns>The raw binary data representing this instance.</returns>
        public byte[] GetData()
		{
			using ( MemoryStream ms = new MemoryStream() ) {
				using ( ZipHelperStream zhs = new ZipHelperStream(ms) ) {
					// Leaves disposal of ms to its own using block.
					zhs.IsStreamOwner = false;

					// Output is always 32 bytes: 4 reserved, 2 tag, 2 length and 3 x 8 bytes of
					// times, in the order SetData reads them.
					zhs.WriteLEInt(0);
					// Reserved
					zhs.WriteLEShort(1);
					// Tag
					zhs.WriteLEShort(24);
					// Length = 3 x 8.

					zhs.WriteLELong(LastModificationTime.ToFileTime());
					zhs.WriteLELong(LastAccessTime.ToFileTime());
					zhs.WriteLELong(CreateTime.ToFileTime());

					return ms.ToArray();
				}
			}
		}//end GetData()

        /// <summary>
        /// Test a <see cref="DateTime"/> value to see if is valid and can be represented here.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>Returns true if the value is valid and can be represented; false if not.</returns>
        /// <remarks>
        /// NTFS filetimes are 64-bit unsigned integers, stored in Intel
        /// (least significant byte first) byte order. They determine the
        /// number of 1.0E-07 seconds (1/10th microseconds!) past WinNT "epoch",
        /// which is "01-Jan-1601 00:00:00 UTC". 28 May 60056 is the upper limit
        /// </remarks>
        public static bool IsValidValue(DateTime value)
		{
			bool result = true;
			try {
				// Fails for values before the start of the file-time range.
				value.ToFileTimeUtc();
			} catch {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Get/set the <see cref="DateTime">last modification time</see>.
		/// </summary>
		public DateTime LastModificationTime {
			get => _lastModificationTime;

            set {
				// Throws before assignment, so an invalid value leaves the field unchanged.
				if ( !IsValidValue(value) ) {
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				_lastModificationTime = value;
			}
		}

        /// <summary>
        ///	Get/set the <see cref="DateTime">create time</see>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        ///	The value is not representable in NTFS date format.
        /// </exception>
        /// <seealso cref="IsValidValue"/>
        public DateTime CreateTime {
			get => _createTime;

            set {
				if ( !IsValidValue(value) ) {
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				_createTime = value;
			}
		}

		/// <summary>
		/// Get/set the <see cref="DateTime">last access time</see>.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The value is not representable in NTFS date format.
		/// </exception>
		/// <seealso cref="IsValidValue"/>
		public DateTime LastAccessTime {
			get => _lastAccessTime;

            set {
				if ( !IsValidValue(value) ) {
					throw new ArgumentOutOfRangeException(nameof(value));
				}
				_lastAccessTime = value;
			}
		}
	}
}
