/*
 * Carries the address byte and the data bytes of one checked frame from Fdcp.Feed to its
 * OnAcknowledge handlers.
 */
using System;

namespace Calderix.Communication
{
	public delegate void FdcpAcknowledgeEventHandler(object sender, FdcpAcknowledgeEventArgs e);

	public class FdcpAcknowledgeEventArgs : EventArgs
	{
		int remoteAddr;
		byte[] receivedBytes;

		public FdcpAcknowledgeEventArgs(int remoteAddr, byte[] receivedBytes)
		{
			this.remoteAddr = remoteAddr;
			this.receivedBytes = receivedBytes;
		}

		public int RemoteAddr
		{
			get { return remoteAddr; }
		}

		public byte[] ReceivedBytes
		{
			get { return receivedBytes; }
		}
	}
}
