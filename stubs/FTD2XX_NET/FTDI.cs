// Stand-in for FTDI's D2XX .NET wrapper (class FTDI), the ftd2xx driver behind it and the USB
// adapters, with only the members that the plug-in calls. The attached adapters are the lines
// "serial;description" (optionally ";collision") of the file named by the environment variable
// FTD2XX_DEVICES, read again at every GetDeviceList, OpenBySerialNumber, Write and Read. Every
// adapter is a loopback: the bytes written come back to be read. A collision adapter answers
// every write with a framing error instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace FTD2XX_NET
{
	public class FTDI
	{
		public enum FT_STATUS { FT_OK, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR, FT_OTHER_ERROR }

		public class FT_EVENTS
		{
			public const uint FT_EVENT_RXCHAR = 0x01;
			public const uint FT_EVENT_LINE_STATUS = 0x04;
		}

		public class FT_LINE_STATUS
		{
			public const byte FT_OE = 0x02;
			public const byte FT_PE = 0x04;
			public const byte FT_FE = 0x08;
			public const byte FT_BI = 0x10;
		}

		public enum FT_PURGE { FT_PURGE_RX = 1 }
		public enum FT_DATA_BITS { FT_DATA_BITS_8 = 8 }
		public enum FT_STOP_BITS { FT_STOP_BITS_1 = 0 }
		public enum FT_PARITY { FT_PARITY_NONE = 0 }
		public enum FT_FLOW_CONTROL { FT_FLOW_NONE = 0 }

		public class FT_DEVICE_INFO_NODE
		{
			public string SerialNumber;
			public string Description;
		}

		// Which FTDI object holds each adapter open, for all objects of the process.
		static Dictionary<string, FTDI> openAdapters = new Dictionary<string, FTDI>();
		static object lockObject = new object();

		string serial;
		List<byte> rxBuffer = new List<byte>();
		uint eventMask;
		uint events;
		byte lineStatus;
		EventWaitHandle eventHandle;

		private static List<string[]> readDevices()
		{
			List<string[]> devices = new List<string[]>();
			string path = Environment.GetEnvironmentVariable("FTD2XX_DEVICES");
			if (path != null && File.Exists(path))
			{
				foreach (string line in File.ReadAllLines(path))
				{
					string[] fields = line.Trim().Split(';');
					if (fields.Length >= 2 && fields[0] != "")
					{
						devices.Add(fields);
					}
				}
			}
			return devices;
		}

		private static string[] findDevice(string serial)
		{
			foreach (string[] device in readDevices())
			{
				if (device[0] == serial)
				{
					return device;
				}
			}
			return null;
		}

		private FT_STATUS openStatus()
		{
			return serial != null ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
		}

		private void raiseEvent(uint ev)
		{
			if ((eventMask & ev) != 0)
			{
				events |= ev;
				eventHandle.Set();
			}
		}

		public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
		{
			List<string[]> devices = readDevices();
			for (int i = 0; i < devices.Count && i < devicelist.Length; ++i)
			{
				devicelist[i] = new FT_DEVICE_INFO_NODE();
				devicelist[i].SerialNumber = devices[i][0];
				devicelist[i].Description = devices[i][1];
			}
			return FT_STATUS.FT_OK;
		}

		public FT_STATUS OpenBySerialNumber(string serialnumber)
		{
			lock (lockObject)
			{
				if (findDevice(serialnumber) == null)
				{
					return FT_STATUS.FT_DEVICE_NOT_FOUND;
				}
				if (openAdapters.ContainsKey(serialnumber))
				{
					return FT_STATUS.FT_DEVICE_NOT_OPENED;
				}
				openAdapters[serialnumber] = this;
				serial = serialnumber;
				rxBuffer.Clear();
				events = 0;
				lineStatus = 0;
				return FT_STATUS.FT_OK;
			}
		}

		public FT_STATUS Close()
		{
			lock (lockObject)
			{
				if (serial == null)
				{
					return FT_STATUS.FT_DEVICE_NOT_OPENED;
				}
				openAdapters.Remove(serial);
				serial = null;
				return FT_STATUS.FT_OK;
			}
		}

		public bool IsOpen
		{
			get { return serial != null; }
		}

		/// <summary>
		/// The setting is ignored: this call and the four setters after it only report whether this
		/// object holds an adapter open, whereas the real wrapper passes the setting on to the
		/// adapter.
		/// </summary>
		public FT_STATUS SetDataCharacteristics(FT_DATA_BITS dataBits, FT_STOP_BITS stopBits, FT_PARITY parity)
		{
			return openStatus();
		}

		public FT_STATUS SetBaudRate(uint baudRate)
		{
			return openStatus();
		}

		public FT_STATUS SetFlowControl(FT_FLOW_CONTROL flowControl, byte xon, byte xoff)
		{
			return openStatus();
		}

		public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
		{
			return openStatus();
		}

		public FT_STATUS SetLatency(byte latency)
		{
			return openStatus();
		}

		public FT_STATUS SetEventNotification(uint eventMask, EventWaitHandle eventHandle)
		{
			lock (lockObject)
			{
				this.eventMask = eventMask;
				this.eventHandle = eventHandle;
				return openStatus();
			}
		}

		public FT_STATUS GetEventType(ref uint eventType)
		{
			lock (lockObject)
			{
				eventType = events;
				events = 0;
				return openStatus();
			}
		}

		public FT_STATUS GetLineStatus(ref byte lineStatus)
		{
			lock (lockObject)
			{
				lineStatus = this.lineStatus;
				this.lineStatus = 0;
				return openStatus();
			}
		}

		public FT_STATUS Purge(FT_PURGE purgeMask)
		{
			lock (lockObject)
			{
				if (purgeMask == FT_PURGE.FT_PURGE_RX)
				{
					rxBuffer.Clear();
				}
				return openStatus();
			}
		}

		public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
		{
			lock (lockObject)
			{
				rxQueue = (uint)rxBuffer.Count;
				return openStatus();
			}
		}

		/// <summary>
		/// Returns at once with only the bytes already buffered, which may be fewer than asked or
		/// none, whereas the real Read waits until the requested count arrives or the read timeout
		/// passes.
		/// </summary>
		public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
		{
			lock (lockObject)
			{
				if (serial == null)
				{
					return FT_STATUS.FT_DEVICE_NOT_OPENED;
				}
				if (findDevice(serial) == null)
				{
					return FT_STATUS.FT_IO_ERROR;
				}
				int count = Math.Min(rxBuffer.Count, (int)numBytesToRead);
				rxBuffer.CopyTo(0, dataBuffer, 0, count);
				rxBuffer.RemoveRange(0, count);
				numBytesRead = (uint)count;
				return FT_STATUS.FT_OK;
			}
		}

		public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
		{
			lock (lockObject)
			{
				if (serial == null)
				{
					return FT_STATUS.FT_DEVICE_NOT_OPENED;
				}
				string[] device = findDevice(serial);
				if (device == null)
				{
					return FT_STATUS.FT_IO_ERROR;
				}
				if (device.Length > 2 && device[2] == "collision")
				{
					lineStatus = FT_LINE_STATUS.FT_FE;
					raiseEvent(FT_EVENTS.FT_EVENT_LINE_STATUS);
				}
				else
				{
					for (int i = 0; i < numBytesToWrite; ++i)
					{
						rxBuffer.Add(dataBuffer[i]);
					}
					raiseEvent(FT_EVENTS.FT_EVENT_RXCHAR);
				}
				numBytesWritten = (uint)numBytesToWrite;
				return FT_STATUS.FT_OK;
			}
		}
	}
}
