/*
 * Exposes a native USB connection, addressed by its connection id, as a read/write Stream that
 * cannot seek. Read and Write copy data through 512-byte buffers held inside the object and pinned
 * with fixed, so each native read or write moves at most one packet. Write splits longer input
 * into packets under a lock. Flags record the first and second successful reads and the first
 * three written packets. Close closes the base stream and then the native connection.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ixledex.CashRegisterComm
{
	public unsafe class UsbStream : Stream
	{
		public const int PacketLength = 512;
		private string connectionId;
		/// <summary>
		/// A fixed buffer keeps the packet bytes inline in the struct, so they can be pinned and
		/// handed to the native library as an IntPtr.
		/// </summary>
		public struct MyBuffer
		{
			public fixed byte Buffer[PacketLength];
		}
		
		public MyBuffer MyReadBuffer = new MyBuffer();
		public MyBuffer MyWriteBuffer = new MyBuffer();
		private object lockObject = new object();
		/// <summary>
		/// Set after the first read that returns data; CanReadTwiceFromUsb is set after the second.
		/// </summary>
		internal bool CanReadFromUsb { get; private set; }
		internal bool CanReadTwiceFromUsb { get; private set; }

		/// <summary>
		/// The first, second and third packets written set these three flags in turn.
		/// </summary>
		internal bool CanWriteToUsb { get; private set; }
		internal bool CanWriteTwiceToUsb { get; private set; }
		internal bool CanWriteThreeTimesToUsb { get; private set; }

		public UsbStream(string connectionId)
		{
			this.connectionId = connectionId;
		}

		#region Overrides of Stream

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override bool CanTimeout
		{
			get
			{
				return false;
			}
		}

		public override long Position
		{
			get;
			set;
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override void Close()
		{
			base.Close();
			AeeCommUsbLib.close(this.connectionId);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			fixed (byte* nativeBytes = this.MyReadBuffer.Buffer)
			{
				IntPtr ptr = new IntPtr(nativeBytes);
				// At most one packet is read per call: a request for 1000 bytes reads up to 512
				// and returns the count actually copied. Zero or negative native results return 0.
				int toRead = Math.Min(count, PacketLength);
				int numRead = AeeCommUsbLib.read(this.connectionId, ptr, toRead);
				if (numRead <= 0)
				{
					return 0;
				}
				Marshal.Copy(ptr, buffer, offset, numRead);
				Console.WriteLine("Read {0}", numRead);
				
				if (CanReadFromUsb)
				{
					CanReadTwiceFromUsb = true;
				}
				CanReadFromUsb = true;
				return numRead;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			lock (lockObject)
			{
				fixed (byte* nativeBytes = this.MyWriteBuffer.Buffer)
				{
					// Input is sent in packet-sized pieces, so 1200 bytes go out as 512, 512 and
					// 176.
					for (int position = offset; position < offset + count; position += PacketLength)
					{
						IntPtr ptr = new IntPtr(nativeBytes);
						if (offset + count - position < 0)
						{
							break;
						}
						int length = Math.Min(offset + count - position, PacketLength);

						Marshal.Copy(buffer, position, ptr, length);
						int numWritten = 0;
						AeeCommUsbLib.write(this.connectionId, ptr, length, ref numWritten);

						Console.WriteLine("Wrote {0}", numWritten);
						if (CanWriteTwiceToUsb)
						{
							CanWriteThreeTimesToUsb = true;
						}
						if (CanWriteToUsb)
						{
							CanWriteTwiceToUsb = true;
						}
						CanWriteToUsb = true;

					}
				}
			}

		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Nothing is buffered between calls, so there is nothing to flush.
		/// </summary>
		public override void Flush()
		{
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();

		}
		#endregion

	}
}
