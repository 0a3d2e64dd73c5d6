using Calderix.Communication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Calderix.Communication.Tests
{
	public class NodeTests
	{
		[Fact]
		public void LoadNodeReadsTheSerialAndSaveXmlWritesIt()
		{
			Adapters.Attach();
			Plugin plugin = new Plugin();
			ComNodeInfo info = Adapters.Load(plugin, "AB12");
			Assert.Equal("AB12", info.Name);

			plugin.AddNode(info);
			StringWriter text = new StringWriter();
			XmlTextWriter xml = new XmlTextWriter(text);
			plugin.GetNodes()[0].Info.SaveXML(xml);
			xml.Flush();
			// SaveXML writes only the serial element; the node element and its plugin attribute
			// come from the host.
			Assert.Equal("<serial>AB12</serial>", text.ToString());

			// A serial of two dashes and one of 32 characters are both rejected, and LoadNode
			// gives null for each.
			Assert.Null(Adapters.Load(plugin, "--"));
			Assert.Null(Adapters.Load(plugin, new string('A', 32)));
		}

		[Fact]
		public void AddNodeKeepsOneNodePerSerialAndOpensAttachedAdapters()
		{
			Adapters.Attach("ADD1;FT232R USB UART");
			Plugin plugin = new Plugin();
			int newNodes = 0;
			plugin.NewNode += new NodeChangedEventHandler((sender, e) => ++newNodes);

			ComNode node = Adapters.AddNode(plugin, "ADD1");
			// A second AddNode for the same serial must raise no NewNode and add no node.
			Adapters.AddNode(plugin, "ADD1");
			Assert.Equal(1, newNodes);
			Assert.Single(plugin.GetNodes());
			Assert.True(node.Info.Available);
			Assert.True(node.Info.Active);
			Assert.Single(Adapters.Send(node, Adapters.Package(1)));

			// A serial with no adapter attached still becomes a node, only not Available.
			ComNode missing = Adapters.AddNode(plugin, "ADD2");
			Assert.False(missing.Info.Available);
			Assert.False(missing.Info.Active);
		}

		[Fact]
		public void AdaptersLeavingAndComingBackCloseAndReopenThePort()
		{
			Adapters.Attach("AV1;FT232R USB UART");
			Plugin plugin = new Plugin();
			ComNode node = Adapters.AddNode(plugin, "AV1");
			int statusChanges = 0;
			plugin.StatusChanged += new EventHandler((sender, e) => ++statusChanges);

			Adapters.Attach();
			// UsbDeviceRemoved is expected to notice the emptied list and to raise StatusChanged
			// exactly once.
			plugin.UsbDeviceRemoved();
			Assert.False(node.Info.Available);
			Assert.Equal(1, statusChanges);

			// Back in the list but not yet queried: the closed port stays closed.
			Adapters.Attach("AV1;FT232R USB UART");
			Assert.Empty(Adapters.Send(node, Adapters.Package(1)));
			plugin.QueryNodes();
			Assert.True(node.Info.Available);
			Assert.Single(Adapters.Send(node, Adapters.Package(2)));

			// An arrival rescans on the timer, so an adapter that shows up a moment later is found.
			Adapters.Attach();
			// A plain query must also notice that the adapter has gone.
			plugin.QueryNodes();
			Assert.False(node.Info.Available);
			plugin.UsbDeviceArrived();
			Adapters.Attach("AV1;FT232R USB UART");
			Assert.True(Adapters.WaitFor(() => node.Info.Available));
		}

		[Fact]
		public void DiscoveryAddsCalderixNetAdaptersOnlyWhileEnabled()
		{
			Adapters.Attach("DSC1;Calderix-Net USB", "DSC2;FT232R USB UART");
			Plugin plugin = new Plugin();
			plugin.EnableDiscoverNodes();
			plugin.QueryNodes();
			// The second query must not add DSC1 again, and DSC2, whose description is not
			// Calderix-Net USB, must stay out.
			plugin.QueryNodes();
			List<ComNode> nodes = plugin.GetNodes();
			Assert.Single(nodes);
			Assert.Equal("DSC1", nodes[0].Info.Name);
			Assert.True(nodes[0].Info.Discovered);
			Assert.True(nodes[0].Info.Enabled);

			plugin.DisableDiscoverNodes();
			Adapters.Attach("DSC1;Calderix-Net USB", "DSC2;FT232R USB UART", "DSC3;Calderix-Net USB");
			// With discovery off, the newly listed DSC3 must not be added.
			plugin.QueryNodes();
			Assert.Single(plugin.GetNodes());
		}

		[Fact]
		public void RemoveNodeRaisesClearNodeBeforeTheNodeLeavesAndReleasesTheAdapter()
		{
			Adapters.Attach("RM1;FT232R USB UART");
			Plugin plugin = new Plugin();
			ComNode node = Adapters.AddNode(plugin, "RM1");
			bool heldDuringClear = false;
			plugin.ClearNode += new NodeChangedEventHandler((sender, e) => heldDuringClear = e.Node == node && plugin.GetNodes().Contains(node));
			int statusChanges = 0;
			plugin.StatusChanged += new EventHandler((sender, e) => ++statusChanges);

			plugin.RemoveNode(node.Info);
			Assert.True(heldDuringClear);
			Assert.Empty(plugin.GetNodes());

			// The removed node neither reports nor reopens its port, so a new node for the serial
			// gets the adapter.
			node.Info.Enabled = true;
			Assert.Equal(0, statusChanges);
			Assert.Single(Adapters.Send(Adapters.AddNode(plugin, "RM1"), Adapters.Package(1)));
		}

		[Fact]
		public void TheAddDialogListsAdaptersAndChecksTheIdentifier()
		{
			NewUsbNodeForm form = new NewUsbNodeForm(new List<FtdiAdapterInfo> { new FtdiAdapterInfo("Calderix-Net USB", "CN1"), new FtdiAdapterInfo("FT232R USB UART", "FT2") });
			ComboBox comboBox = (ComboBox)form.Controls["comboBox"];
			Button buttonOk = (Button)form.Controls["buttonOk"];
			Assert.Equal(2, comboBox.Items.Count);

			comboBox.SelectedIndex = 1;
			Assert.Equal("FT232R USB UART", form.Description);
			Assert.Equal("FT2", form.Identifier);
			Assert.True(buttonOk.Enabled);

			// Typed text replaces the selection; "--" is rejected here as in LoadNode, so
			// Identifier is null and OK is disabled.
			comboBox.Text = "--";
			Assert.Null(form.Identifier);
			Assert.False(buttonOk.Enabled);

			// A typed identifier need not be one of the listed adapters.
			comboBox.Text = "X1";
			Assert.Equal("X1", form.Identifier);
		}
	}
}
