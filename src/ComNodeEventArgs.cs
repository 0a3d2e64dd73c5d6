/*
 * Carries one bus-node event to ComNodeEventHandler subscribers; every value is fixed by the
 * constructor and exposed only through read-only properties.
 */
using System;

namespace Calderix.Communication
{
	public delegate void ComNodeEventHandler(object sender, ComNodeEventArgs e);

	/// <summary>
	/// A reply to a package (Package, Data, ElapsedTime) or a collision (DeviceAddr alone).
	/// </summary>
	public class ComNodeEventArgs : EventArgs
	{
		int deviceAddr;
		DataPackage package;
		byte[] data;
		int elapsedTime;

		public ComNodeEventArgs(int deviceAddr, DataPackage package, byte[] data, int elapsedTime)
		{
			this.deviceAddr = deviceAddr;
			this.package = package;
			// Stores the caller's array reference rather than a copy, so later changes to that
			// array show through Data.
			this.data = data;
			this.elapsedTime = elapsedTime;
		}

		public int DeviceAddr
		{
			get { return deviceAddr; }
		}

		public DataPackage Package
		{
			get { return package; }
		}

		public byte[] Data
		{
			get { return data; }
		}

		public int ElapsedTime
		{
			get { return elapsedTime; }
		}
	}
}
