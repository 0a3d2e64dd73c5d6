/*
 * Supplies USB nodes to the host. It keeps a locked list of UsbComNode objects identified by
 * serial and keeps each node's availability in step with the adapters that FtdiEnumeration finds.
 * Nodes come from the selection dialog, from saved XML, or, while discovery is enabled, from
 * adapters whose description contains "Calderix-Net". A USB arrival refreshes at once and then
 * starts a one-second timer that refreshes five more times, so an adapter that enumerates a few
 * seconds after the event is still seen. NewNode, ClearNode and StatusChanged report list and
 * status changes to the host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace Calderix.Communication
{
	public class Plugin : IComProvider
	{
		private List<ComNode> nodes = new List<ComNode>();
		FtdiEnumeration enumeration = new FtdiEnumeration();
		/// <summary>
		/// Refreshes left in the timed sequence; startTimer and each further arrival set it back to
		/// 5.
		/// </summary>
		int refreshCounter = 0;
		/// <summary>
		/// Non-null while the timed sequence runs; during that time QueryNodes skips its own
		/// refresh.
		/// </summary>
		Timer timer = null;
		bool discoverNodes = false;

		public Plugin()
		{
		}

		public bool Init()
		{
			return true;
		}

		public void Run()
		{
		}

		private void startTimer()
		{
			if (timer == null)
			{
				// This is the Windows Forms timer, so ticks run on the creating thread's message
				// loop.
				timer = new Timer();
				timer.Interval = 1000;
				timer.Tick += new EventHandler(Timer_Tick);
				refreshCounter = 5;
				timer.Start();
			}
		}

		/// <summary>
		/// Trace: the counter runs 5, 4, 3, 2, 1 with a refresh on each tick; the sixth tick
		/// detaches the handler and stops the timer.
		/// </summary>
		void Timer_Tick(object sender, EventArgs e)
		{
			if (refreshCounter > 0)
			{
				--refreshCounter;
				refreshFtdiList();
			}
			else
			{
				Timer t = sender as Timer;
				if (t != null)
				{
					t.Tick -= Timer_Tick;
					t.Stop();
					timer = null;
				}
			}
		}

		public void QueryNodes()
		{
			if (timer == null)
			{
				refreshFtdiList();
			}
		}

		public void EnableDiscoverNodes()
		{
			discoverNodes = true;
		}

		public void DisableDiscoverNodes()
		{
			discoverNodes = false;
		}

		/// <summary>
		/// A second arrival during the sequence only restarts the count and does not refresh
		/// immediately.
		/// </summary>
		public void UsbDeviceArrived()
		{
			if (timer == null)
			{
				refreshFtdiList();
				startTimer();
			}
			else
			{
				refreshCounter = 5;
			}
		}

		public void UsbDeviceRemoved()
		{
			refreshFtdiList();
		}

		/// <summary>
		/// Returns an empty list when the dialog is cancelled or the adapter list is null; the
		/// dialog is disposed in both cases.
		/// </summary>
		public List<ComNodeInfo> CreateNodesForm()
		{
			List<ComNodeInfo> newNodes = new List<ComNodeInfo>();

			List<FtdiAdapterInfo> adapters = enumeration.GetFtdiAdapterList();
			if (adapters != null)
			{
				NewUsbNodeForm form = new NewUsbNodeForm(adapters);
				if (form.ShowDialog() == DialogResult.OK)
				{
					newNodes.Add(new UsbComNodeInfo(form.Identifier, form.Description));
				}
				form.Dispose();
			}

			return newNodes;
		}

		public void AddNode(ComNodeInfo comNodeInfo)
		{
			addNode(comNodeInfo, true);
		}

		/// <summary>
		/// Discovery passes false here because its adapters come from the current list. A node
		/// whose serial is already present is silently ignored.
		/// </summary>
		private void addNode(ComNodeInfo comNodeInfo, bool checkIfAvailable)
		{
			UsbComNodeInfo newInfo = comNodeInfo as UsbComNodeInfo;
			ComNode newNode = null;
			if (newInfo != null)
			{
				bool exists = false;

				lock (nodes)
				{
					foreach (UsbComNode node in nodes)
					{
						UsbComNodeInfo info = node.Info as UsbComNodeInfo;
						if (info != null && info.Serial == newInfo.Serial)
						{
							exists = true;
						}
					}

					if (exists == false)
					{
						if (checkIfAvailable)
						{
							newInfo.SetAvailable(enumeration.IsAvailable(newInfo.Serial));
						}
						else
						{
							newInfo.SetAvailable(true);
						}

						newNode = new UsbComNode(this, newInfo);
						newInfo.StatusChanged += new EventHandler(usbComNodeInfo_StatusChanged);
						nodes.Add(newNode);
					}
				}
			}

			// NewNode is raised outside the lock, so handlers may call GetNodes.
			if (newNode != null && NewNode != null)
			{
				NewNode(this, new NodeChangedEventArgs(newNode));
			}
		}

		void usbComNodeInfo_StatusChanged(object sender, EventArgs e)
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, new EventArgs());
			}
		}

		private void refreshFtdiList()
		{
			// A null list leaves every node's availability unchanged instead of marking all nodes
			// gone.
			List<FtdiAdapterInfo> adapters = enumeration.GetFtdiAdapterList();
			if (adapters == null)
			{
				return;
			}

			lock (nodes)
			{
				foreach (UsbComNode node in nodes)
				{
					UsbComNodeInfo usbComNodeInfo = node.Info as UsbComNodeInfo;
					if (usbComNodeInfo != null)
					{
						bool available = false;

						foreach (FtdiAdapterInfo adapter in adapters)
						{
							if (usbComNodeInfo.Serial == adapter.Serial)
							{
								available = true;
							}
						}

						usbComNodeInfo.SetAvailable(available);
					}
				}
			}

			// Repeated refreshes cannot add duplicates, because addNode skips serials that already
			// exist.
			if (discoverNodes)
			{
				foreach (FtdiAdapterInfo adapter in adapters)
				{
					if (adapter.Description.Contains("Calderix-Net"))
					{
						UsbComNodeInfo comNodeInfo = new UsbComNodeInfo(adapter.Serial, adapter.Description);
						comNodeInfo.Discovered = true;
						comNodeInfo.Enabled = true;
						addNode(comNodeInfo, false);
					}
				}
			}
		}

		/// <summary>
		/// Reads until the closing "node" element. The last "serial" text that passes the same
		/// check as the dialog wins, and the result is null when there is none.
		/// </summary>
		public ComNodeInfo LoadNode(XmlTextReader xml)
		{
			UsbComNodeInfo info = null;
			string serial = null;
			string lastElement = "";
			while (xml.Read())
			{
				if (xml.NodeType == XmlNodeType.Element)
				{
					lastElement = xml.Name;
				}
				else if (xml.NodeType == XmlNodeType.Text)
				{
					try
					{
						if (lastElement == "serial" )
						{
							if (System.Text.RegularExpressions.Regex.IsMatch(xml.Value, "[a-zA-Z0-9]") && xml.Value.Length < 32)
							{
								serial = xml.Value;
							}
						}
					}
					catch
					{
						serial = null;
					}
				}
				else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "node")
				{
					break;
				}
			}

			if (serial != null)
			{
				info = new UsbComNodeInfo(serial);
			}

			return info;
		}

		public List<ComNode> GetNodes()
		{
			lock (nodes)
			{
				// Returns a copy, so callers can iterate it without holding the lock.
				return new List<ComNode>(nodes);
			}
		}

		public event NodeChangedEventHandler NewNode;
		public event NodeChangedEventHandler ClearNode;
		public event EventHandler StatusChanged;

		/// <summary>
		/// Nodes are matched by info reference, not by serial. ClearNode fires before removal, and
		/// End runs after the node has left the list.
		/// </summary>
		public void RemoveNode(ComNodeInfo comNodeInfo)
		{
			UsbComNode usbNode = null;

			lock (nodes)
			{
				foreach (UsbComNode u in nodes)
				{
					if (u.Info == comNodeInfo)
					{
						usbNode = u;
					}
				}
			}

			if (usbNode != null)
			{
				if (ClearNode != null)
				{
					ClearNode(this, new NodeChangedEventArgs(usbNode));
				}

				lock (nodes)
				{
					nodes.Remove(usbNode);
				}

				((UsbComNodeInfo)usbNode.Info).StatusChanged -= new EventHandler(usbComNodeInfo_StatusChanged);
				usbNode.End();
			}
		}

		public void Shutdown() { }
	}
}
