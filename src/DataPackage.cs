using System.Threading;

namespace Calderix.Communication
{
	/// <summary>
	/// One command to a bus device. SendId numbers the packages in the order they are made.
	/// </summary>
	public class DataPackage
	{
		static int lastSendId = 0;

		public int DeviceAddr;
		public byte Command;
		public byte Addr_msb;
		public byte Addr_lsb;
		public byte[] Data;
		public int SendId;

		public DataPackage(int deviceAddr, byte command, byte addrMsb, byte addrLsb, byte[] data)
		{
			DeviceAddr = deviceAddr;
			Command = command;
			Addr_msb = addrMsb;
			Addr_lsb = addrLsb;
			Data = data;
			SendId = Interlocked.Increment(ref lastSendId);
		}
	}
}
