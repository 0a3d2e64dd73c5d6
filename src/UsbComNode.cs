/*
 * Binds one node to one adapter. It builds an Ftdi port on the node's serial and feeds received
 * bytes to an Fdcp decoder. On an acknowledgment from the expected device, it passes the reply to
 * the base class and pulses lockObject to wake any thread waiting on that monitor. The port opens
 * or closes on each StatusChanged of the info according to Active, and a threading timer retries
 * opening every 5 seconds while the node is Active and the port is closed. A framing error during
 * a pending package is reported as a collision for that package's device address.
 */
using System;
using System.Threading;
using Timer = System.Threading.Timer;

namespace Calderix.Communication
{
	internal class UsbComNode : ComNode
	{
		UsbComNodeInfo info;
		Fdcp fdcp = new Fdcp();
		Timer reconnectTimer;
		Ftdi ftdi;
		// Lets the status handler, the reconnect timer and End decide on open or close one at a time.
		object connectLock = new object();
		bool ended = false;

		public UsbComNode(IComProvider provider, UsbComNodeInfo info)
			: base(provider, info)
		{
			this.info = info;
            this.info.Ready();
			info.StatusChanged += new EventHandler(info_StatusChanged);
			// info.Enabled decides whether the port opens right away; otherwise StatusChanged or
			// the reconnect timer opens it later.
			ftdi = new Ftdi(info.Serial, info.Enabled);
			ftdi.Received += new FtdiRxEventHandler(ftdi_Received);

			fdcp.OnAcknowledge += new FdcpAcknowledgeEventHandler(fdcp_OnAcknowledge);
			ftdi.FrameError += new EventHandler(ftdi_FrameError);

			base.startThread();
			// The first retry comes 5000 ms after construction and then every 5000 ms.
			reconnectTimer = new Timer(new TimerCallback(reconnect), null, 5000, 5000);
		}

		void ftdi_FrameError(object sender, EventArgs e)
		{
			// id stays 0 when no package is pending or reading it throws, and addresses of 0 or
			// below report nothing.
			int id = 0;
			try
			{
				DataPackage cp = currentPackage;
				if (cp != null)
				{
					id = cp.DeviceAddr;
				}
			}
			catch
			{
			}

			if (id > 0)
			{
				emitCollision(id);
			}
		}

		void info_StatusChanged(object sender, EventArgs e)
		{
			lock (connectLock)
			{
				if (info.Active)
				{
					open();
				}
				else
				{
					close();
				}
			}
		}

		private void close()
		{
			SystemLog.Instance.WriteLine(String.Format("FTDI {0} close", info.Serial));
			ftdi.Close();
		}

		private void open()
		{
			SystemLog.Instance.WriteLine(String.Format("FTDI {0} try to connect", info.Serial));
			ftdi.Open(info.Serial);
		}

		void reconnect(object state)
		{
			lock (connectLock)
			{
				// The ended check stops a callback already in flight from reopening after End,
				// because disposing the timer does not cancel a running callback.
				if (ended == false && ftdi.IsOpen == false && info.Active)
				{
					SystemLog.Instance.WriteLine(String.Format("FTDI {0} reconnect timer", info.Serial));
					open();
				}
			}
		}

		/// <summary>
		/// Called when the node is removed: stops the reconnect timer and the receive loop, detaches
		/// from info and closes the port.
		/// </summary>
		public void End()
		{
			lock (connectLock)
			{
				ended = true;
				reconnectTimer.Dispose();
				info.StatusChanged -= new EventHandler(info_StatusChanged);
				close();
			}
			// Runs outside connectLock; the receive thread stops within about 100 ms.
			ftdi.End();
		}

		void ftdi_Received(object sender, FtdiRxEventArgs e)
		{
			fdcp.Feed(e.Buffer);
		}

		void fdcp_OnAcknowledge(object sender, FdcpAcknowledgeEventArgs e)
		{
			// Read once, so the checks and the acknowledge all see the same package. Replies from
			// another address leave the decoder unreset.
			DataPackage cp = currentPackage;
			if (cp == null)
			{
				return;
			}

			if (cp.DeviceAddr != e.RemoteAddr)
			{
				return;
			}

			fdcp.Reset();

			time.Stop();
			idle = false;
			int elapsedTime = (int)time.ElapsedMilliseconds;
			SystemLog.Instance.WriteLine(String.Format("{6} {0} {1} received {2} bytes from id {3} RXDATA {4} ({5}ms)", Info.Plugin, Info.Name, e.ReceivedBytes.Length, e.RemoteAddr, SystemLog.GetHexString(e.ReceivedBytes), elapsedTime, cp.SendId));

			base.acknowledge(cp, e.ReceivedBytes, elapsedTime);

			lock (lockObject)
			{
				Monitor.Pulse(lockObject);
			}
		}

		/// <summary>
		/// Write's result is not consulted. A failed write closes the port, so the next transmit
		/// logs "not ready" and returns false.
		/// </summary>
		protected override bool transmit(DataPackage package)
		{
			if (ftdi.IsOpen)
			{

				SystemLog.Instance.WriteLine(String.Format("{7} {0} {1} sending command {2} to id {3} MSB {4} LSB {5} TXDATA {6}", Info.Plugin, Info.Name, package.Command, package.DeviceAddr, package.Addr_msb, package.Addr_lsb, SystemLog.GetHexString(package.Data), package.SendId));

				ftdi.Write(fdcp.Send(package.DeviceAddr, package.Data.Length, package.Command, package.Addr_msb, package.Addr_lsb, package.Data));
				return true;
			}
			else
			{
				SystemLog.Instance.WriteLine(String.Format("{0} {1} FTDI not ready", Info.Plugin, Info.Name));
			}

			return false;
		}

		/// <summary>
		/// Close and Open only change GlobalEnabled; the port follows through StatusChanged and the
		/// Active check.
		/// </summary>
		public override void Close()
		{
			info.GlobalEnabled = false;
		}

		public override void Open()
		{
			info.GlobalEnabled = true;
		}
	}
}
