/*
 * Each node sends its packages strictly one at a time. Send appends to a queue under its lock and
 * pulses it. The thread that a subclass starts through startThread then takes the packages in
 * order and hands each one to the subclass's transmit. When transmit returns true, the thread
 * blocks on lockObject until the lock is pulsed or ReplyTimeout ms pass, and it logs a missed
 * reply if acknowledge has not cleared idle by then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Calderix.Communication
{
	/// <summary>
	/// A node sends the queued packages one at a time on its own thread. After each transmit the
	/// thread waits on lockObject until the reply pulses it or ReplyTimeout passes.
	/// </summary>
	public abstract class ComNode
	{
		const int ReplyTimeout = 500;

		ComNodeInfo info;
		Queue<DataPackage> queue = new Queue<DataPackage>();
		protected object lockObject = new object();
		protected volatile DataPackage currentPackage = null;
		protected Stopwatch time = new Stopwatch();
		protected volatile bool idle = false;

		public ComNode(IComProvider provider, ComNodeInfo info)
		{
			this.info = info;
		}

		public ComNodeInfo Info
		{
			get { return info; }
		}

		public event ComNodeEventHandler Acknowledged;
		public event ComNodeEventHandler Collision;

		protected void startThread()
		{
			Thread thread = new Thread(sendThreadLoop);
			thread.Name = String.Format("{0} {1} Send Thread", info.Plugin, info.Name);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Queues the package and returns at once.
		/// </summary>
		public void Send(DataPackage package)
		{
			lock (queue)
			{
				queue.Enqueue(package);
				Monitor.Pulse(queue);
			}
		}

		private void sendThreadLoop()
		{
			while (true)
			{
				DataPackage package;
				lock (queue)
				{
					while (queue.Count == 0)
					{
						Monitor.Wait(queue);
					}
					package = queue.Dequeue();
				}

				// currentPackage and idle are set before transmit, so a reply that comes back
				// while transmit is still running clears idle and the wait below is skipped.
				currentPackage = package;
				idle = true;
				time.Restart();
				if (transmit(package))
				{
					lock (lockObject)
					{
						// Checking idle under the lock catches a reply that came before the lock
						// was taken; checking it again afterwards tells a reply from the 500 ms
						// timeout.
						if (idle)
						{
							Monitor.Wait(lockObject, ReplyTimeout);
						}

						if (idle)
						{
							SystemLog.Instance.WriteLine(String.Format("{0} {1} {2} no reply from id {3}", package.SendId, info.Plugin, info.Name, package.DeviceAddr));
						}
					}
				}
				currentPackage = null;
			}
		}

		protected void acknowledge(DataPackage package, byte[] data, int elapsedTime)
		{
			lock (lockObject)
			{
				idle = false;
			}

			ComNodeEventHandler ev = Acknowledged;
			if (ev != null)
			{
				ev(this, new ComNodeEventArgs(package.DeviceAddr, package, data, elapsedTime));
			}
		}

		protected void emitCollision(int deviceAddr)
		{
			ComNodeEventHandler ev = Collision;
			if (ev != null)
			{
				ev(this, new ComNodeEventArgs(deviceAddr, null, null, 0));
			}
		}

		protected abstract bool transmit(DataPackage package);

		public abstract void Open();

		public abstract void Close();
	}
}
