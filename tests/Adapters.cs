using Calderix.Communication;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calderix.Communication.Tests
{
	/// <summary>
	/// Plugs adapters of the driver stand-in in and out, and drives the plug-in as a host does.
	/// </summary>
	static class Adapters
	{
		static string file = Path.Combine(Path.GetTempPath(), String.Format("ftd2xx-devices-{0}.txt", Process.GetCurrentProcess().Id));

		public static void Attach(params string[] lines)
		{
			Environment.SetEnvironmentVariable("FTD2XX_DEVICES", file);
			File.WriteAllLines(file, lines);
		}

		/// <summary>
		/// Pumps messages until the condition holds or two seconds pass.
		/// </summary>
		public static bool WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (condition() == false)
			{
				if (watch.ElapsedMilliseconds > 2000)
				{
					return false;
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		public static ComNodeInfo Load(IComProvider provider, string serial)
		{
			string node = String.Format("<node plugin=\"USB\"><serial>{0}</serial></node>", serial);
			return provider.LoadNode(new XmlTextReader(new StringReader(node)));
		}

		public static ComNode AddNode(IComProvider provider, string serial)
		{
			ComNodeInfo info = Load(provider, serial);
			provider.AddNode(info);
			return provider.GetNodes().Find(n => n.Info == info);
		}

		/// <summary>
		/// Sends the packages and gives back the replies that came within the wait.
		/// </summary>
		public static List<ComNodeEventArgs> Send(ComNode node, params DataPackage[] packages)
		{
			List<ComNodeEventArgs> replies = new List<ComNodeEventArgs>();
			ComNodeEventHandler handler = new ComNodeEventHandler((sender, e) => { lock (replies) replies.Add(e); });
			node.Acknowledged += handler;
			foreach (DataPackage package in packages)
			{
				node.Send(package);
			}
			WaitFor(() => { lock (replies) return replies.Count >= packages.Length; });
			node.Acknowledged -= handler;
			return replies;
		}

		public static DataPackage Package(params byte[] data)
		{
			return new DataPackage(5, 1, 0, 0, data);
		}
	}
}
