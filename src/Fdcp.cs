using System;
using System.Collections.Generic;

namespace Calderix.Communication
{
	/// <summary>
	/// Frames of the Calderix-Net bus, the same both ways: 0x02, address, length, command, msb,
	/// lsb, the data bytes, then the XOR of every byte from the address to the last data byte.
	/// </summary>
	public class Fdcp
	{
		const byte Start = 0x02;
		const int HeaderLength = 6;

		List<byte> received = new List<byte>();

		public event FdcpAcknowledgeEventHandler OnAcknowledge;

		private static byte checksum(byte[] frame, int length)
		{
			byte check = 0;
			for (int i = 1; i < HeaderLength + length; ++i)
			{
				check ^= frame[i];
			}
			return check;
		}

		public byte[] Send(int deviceAddr, int length, byte command, byte addrMsb, byte addrLsb, byte[] data)
		{
			byte[] frame = new byte[HeaderLength + length + 1];
			frame[0] = Start;
			frame[1] = (byte)deviceAddr;
			frame[2] = (byte)length;
			frame[3] = command;
			frame[4] = addrMsb;
			frame[5] = addrLsb;
			Array.Copy(data, 0, frame, HeaderLength, length);
			frame[HeaderLength + length] = checksum(frame, length);
			return frame;
		}

		/// <summary>
		/// Takes received bytes as they come and raises OnAcknowledge for every good frame. A frame
		/// whose check byte is wrong is dropped, and the search goes on after its start byte.
		/// </summary>
		public void Feed(byte[] bytes)
		{
			received.AddRange(bytes);
			while (true)
			{
				int start = received.IndexOf(Start);
				if (start < 0)
				{
					received.Clear();
					return;
				}
				received.RemoveRange(0, start);

				if (received.Count < 3 || received.Count < HeaderLength + received[2] + 1)
				{
					return;
				}

				int length = received[2];
				byte[] frame = received.GetRange(0, HeaderLength + length + 1).ToArray();
				if (frame[HeaderLength + length] != checksum(frame, length))
				{
					received.RemoveAt(0);
					continue;
				}

				received.RemoveRange(0, frame.Length);
				byte[] data = new byte[length];
				Array.Copy(frame, HeaderLength, data, 0, length);

				FdcpAcknowledgeEventHandler ev = OnAcknowledge;
				if (ev != null)
				{
					ev(this, new FdcpAcknowledgeEventArgs(frame[1], data));
				}
			}
		}

		/// <summary>
		/// Drops what has been received and not yet handed on as a frame.
		/// </summary>
		public void Reset()
		{
			received.Clear();
		}
	}
}
