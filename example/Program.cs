/*
 * Hosts a provider from the command line. Main creates the plug-in, calls Init and Run, hooks its
 * events and adds the nodes saved in the node file. A background thread copies standard input into
 * a blocking queue. The main thread alternates between pumping Windows Forms messages and taking
 * at most one line per 50 ms to execute, so every provider and node call stays on the main thread.
 * End of input becomes a quit command.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Calderix.Communication.Example
{
	/// <summary>
	/// A host for the USB provider: loads the node file given as the first argument, then runs the
	/// commands typed on standard input. Every call into the plug-in is made on the main thread,
	/// which pumps Windows Forms messages while a background thread reads the input.
	/// </summary>
	class Program
	{
		static IComProvider provider;
		static string nodesFile;
		/// <summary>
		/// Hands lines from the reader thread to the main thread; the collection does its own
		/// locking.
		/// </summary>
		static BlockingCollection<string> lines = new BlockingCollection<string>();

		[STAThread]
		static void Main(string[] args)
		{
			nodesFile = args.Length > 0 ? args[0] : "nodes.xml";

			provider = new Plugin();
			provider.Init();
			provider.Run();
			// These handlers are hooked before loadNodes, so nodes added from the file also reach
			// provider_NewNode and get their reply and collision handlers.
			provider.NewNode += new NodeChangedEventHandler(provider_NewNode);
			provider.ClearNode += new NodeChangedEventHandler(provider_ClearNode);
			provider.StatusChanged += new EventHandler(provider_StatusChanged);
			loadNodes();

			Thread reader = new Thread(readLines);
			reader.IsBackground = true;
			reader.Start();

			bool run = true;
			while (run)
			{
				// Pumps the message queue so that windows created on this thread get their
				// messages between commands.
				Application.DoEvents();
				string line;
				if (lines.TryTake(out line, 50))
				{
					try
					{
						// RemoveEmptyEntries lets words be separated by several spaces; a blank
						// line gives no words, which execute ignores.
						run = execute(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
					}
					catch (FormatException)
					{
						// The send parsing throws FormatException on a wrong word count, a bad
						// number or bad hex, and OverflowException on a number out of range, such
						// as 300 for a byte.
						Console.WriteLine("malformed send: send SERIAL ADDR CMD MSB LSB DATA");
					}
					catch (OverflowException)
					{
						Console.WriteLine("malformed send: send SERIAL ADDR CMD MSB LSB DATA");
					}
				}
			}
		}

		static void readLines()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				lines.Add(line);
			}
			// End of input becomes a quit command, so closing standard input still shuts the
			// provider down and ends Main.
			lines.Add("quit");
		}

		static void loadNodes()
		{
			if (File.Exists(nodesFile) == false)
			{
				Console.WriteLine(String.Format("{0} not found, no nodes yet", nodesFile));
				return;
			}

			XmlTextReader xml = new XmlTextReader(nodesFile);
			while (xml.Read())
			{
				if (xml.NodeType == XmlNodeType.Element && xml.Name == "node")
				{
					// LoadNode is called with the reader on a node element; a null result, as for
					// a malformed serial, is skipped rather than added.
					ComNodeInfo info = provider.LoadNode(xml);
					if (info != null)
					{
						provider.AddNode(info);
					}
				}
			}
			xml.Close();
		}

		static void saveNodes()
		{
			// Overwrites the node file with one node element per node, each tagged with its
			// plug-in name, in the form loadNodes reads back.
			XmlTextWriter xml = new XmlTextWriter(nodesFile, Encoding.UTF8);
			xml.Formatting = Formatting.Indented;
			xml.WriteStartElement("nodes");
			foreach (ComNode node in provider.GetNodes())
			{
				xml.WriteStartElement("node");
				xml.WriteAttributeString("plugin", node.Info.Plugin);
				node.Info.SaveXML(xml);
				xml.WriteEndElement();
			}
			xml.WriteEndElement();
			xml.Close();
			Console.WriteLine(String.Format("saved {0}", nodesFile));
		}

		/// <summary>
		/// Returns the first node whose Name equals the serial exactly, or null.
		/// </summary>
		static ComNode findNode(string serial)
		{
			foreach (ComNode node in provider.GetNodes())
			{
				if (node.Info.Name == serial)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Turns pairs of hex digits into bytes, for example "0A0B" into 0x0A, 0x0B. An odd length
		/// or a non-hex digit throws FormatException, and an empty string gives an empty array.
		/// </summary>
		static byte[] parseHex(string hex)
		{
			if (hex.Length % 2 != 0)
			{
				throw new FormatException();
			}
			byte[] data = new byte[hex.Length / 2];
			for (int i = 0; i < data.Length; ++i)
			{
				data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			}
			return data;
		}

		/// <summary>
		/// Runs one command; returns false when the host is to stop.
		/// </summary>
		static bool execute(string[] words)
		{
			if (words.Length == 0)
			{
				return true;
			}

			string command = words[0];
			ComNode node = null;
			// Commands that act on one node look it up first, so their cases below can use node
			// without a null check.
			if (command == "send" || command == "open" || command == "close" || command == "remove")
			{
				node = words.Length > 1 ? findNode(words[1]) : null;
				if (node == null)
				{
					Console.WriteLine(String.Format("no node {0}", words.Length > 1 ? words[1] : ""));
					return true;
				}
			}

			switch (command)
			{
				case "nodes":
					foreach (ComNode n in provider.GetNodes())
					{
						Console.WriteLine(String.Format("{0} \"{1}\" available {2} active {3} discovered {4}", n.Info.Name, n.Info.Description, n.Info.Available, n.Info.Active, n.Info.Discovered));
					}
					break;
				case "add":
					foreach (ComNodeInfo info in provider.CreateNodesForm())
					{
						provider.AddNode(info);
					}
					Console.WriteLine("add dialog closed");
					break;
				case "discover":
					if (words.Length == 2 && words[1] == "on")
					{
						provider.EnableDiscoverNodes();
					}
					else if (words.Length == 2 && words[1] == "off")
					{
						provider.DisableDiscoverNodes();
					}
					else
					{
						Console.WriteLine("discover on|off");
						break;
					}
					provider.QueryNodes();
					Console.WriteLine(String.Format("discovery {0}, nodes queried", words[1]));
					break;
				case "query":
					provider.QueryNodes();
					Console.WriteLine("nodes queried");
					break;
				case "arrived":
					provider.UsbDeviceArrived();
					Console.WriteLine("arrival handled");
					break;
				case "removed":
					provider.UsbDeviceRemoved();
					Console.WriteLine("removal handled");
					break;
				case "send":
					// Expects send SERIAL ADDR CMD MSB LSB DATA. For example, send AB12 5 1 0 0
					// 0A0B makes a package to device 5 with command 1, address bytes 0 and 0, and
					// data 0x0A 0x0B.
					if (words.Length != 7)
					{
						throw new FormatException();
					}
					DataPackage package = new DataPackage(int.Parse(words[2]), byte.Parse(words[3]), byte.Parse(words[4]), byte.Parse(words[5]), parseHex(words[6]));
					// Send only queues the package; the reply, if any, comes later through
					// node_Acknowledged.
					node.Send(package);
					Console.WriteLine(String.Format("package {0} queued", package.SendId));
					break;
				case "open":
					node.Open();
					Console.WriteLine(String.Format("{0} opened", node.Info.Name));
					break;
				case "close":
					node.Close();
					Console.WriteLine(String.Format("{0} closed", node.Info.Name));
					break;
				case "remove":
					provider.RemoveNode(node.Info);
					break;
				case "save":
					saveNodes();
					break;
				case "quit":
					provider.Shutdown();
					Console.WriteLine("shut down");
					return false;
				default:
					Console.WriteLine(String.Format("unknown command {0}", command));
					break;
			}
			return true;
		}

		static void provider_NewNode(object sender, NodeChangedEventArgs e)
		{
			// Each new node gets its reply and collision handlers here, since those events belong
			// to the node rather than the provider.
			e.Node.Acknowledged += new ComNodeEventHandler(node_Acknowledged);
			e.Node.Collision += new ComNodeEventHandler(node_Collision);
			Console.WriteLine(String.Format("new node {0}", e.Node.Info.Name));
		}

		static void provider_ClearNode(object sender, NodeChangedEventArgs e)
		{
			Console.WriteLine(String.Format("node {0} removed", e.Node.Info.Name));
		}

		static void provider_StatusChanged(object sender, EventArgs e)
		{
			Console.WriteLine("node status changed");
		}

		static void node_Acknowledged(object sender, ComNodeEventArgs e)
		{
			Console.WriteLine(String.Format("reply from {0}: {1} ({2} ms)", e.DeviceAddr, SystemLog.GetHexString(e.Data), e.ElapsedTime));
		}

		static void node_Collision(object sender, ComNodeEventArgs e)
		{
			Console.WriteLine(String.Format("collision at {0}", e.DeviceAddr));
		}
	}
}
