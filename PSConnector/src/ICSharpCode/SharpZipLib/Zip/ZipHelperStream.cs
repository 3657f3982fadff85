using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Little-endian reads and writes over a given stream, for the fragments beside this file; the
	/// SharpZipLib package keeps its own helper of this name internal.
	/// </summary>
	internal class ZipHelperStream : Stream
	{
		readonly Stream stream_;

		public ZipHelperStream(Stream stream)
		{
			stream_ = stream;
			IsStreamOwner = true;
		}

		/// <summary>
		/// When set, disposing this helper also disposes the given stream.
		/// </summary>
		public bool IsStreamOwner { get; set; }

		public override bool CanRead => stream_.CanRead;
		public override bool CanSeek => stream_.CanSeek;
		public override bool CanWrite => stream_.CanWrite;
		public override long Length => stream_.Length;

		public override long Position {
			get => stream_.Position;
			set => stream_.Position = value;
		}

		public override void Flush() => stream_.Flush();
		public override long Seek(long offset, SeekOrigin origin) => stream_.Seek(offset, origin);
		public override void SetLength(long value) => stream_.SetLength(value);
		public override int Read(byte[] buffer, int offset, int count) => stream_.Read(buffer, offset, count);
		public override void Write(byte[] buffer, int offset, int count) => stream_.Write(buffer, offset, count);

		/// <summary>
		/// Reads two bytes, low byte first; throws at the end of the stream.
		/// </summary>
		public int ReadLEShort()
		{
			int low = stream_.ReadByte();
			int high = stream_.ReadByte();
			if ( low < 0 || high < 0 ) {
				throw new EndOfStreamException();
			}
			return low | (high << 8);
		}

		public int ReadLEInt() => ReadLEShort() | (ReadLEShort() << 16);

		public long ReadLELong() => (uint)ReadLEInt() | ((long)ReadLEInt() << 32);

		public void WriteLEShort(int value)
		{
			stream_.WriteByte((byte)(value & 0xff));
			stream_.WriteByte((byte)((value >> 8) & 0xff));
		}

		public void WriteLEInt(int value)
		{
			WriteLEShort(value);
			WriteLEShort(value >> 16);
		}

		public void WriteLELong(long value)
		{
			WriteLEInt((int)value);
			WriteLEInt((int)(value >> 32));
		}

		protected override void Dispose(bool disposing)
		{
			if ( disposing && IsStreamOwner ) {
				stream_.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
