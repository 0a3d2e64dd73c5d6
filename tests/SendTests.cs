using Calderix.Communication;
using System;
using System.Collections.Generic;
using Xunit;

namespace Calderix.Communication.Tests
{
	public class SendTests
	{
		[Fact]
		public void SendIsAcknowledgedWithTheReplyInOrder()
		{
			Adapters.Attach("SND1;FT232R USB UART");
			Plugin plugin = new Plugin();
			ComNode node = Adapters.AddNode(plugin, "SND1");

			DataPackage package = Adapters.Package(1, 2, 3);
			List<ComNodeEventArgs> replies = Adapters.Send(node, package);
			Assert.Single(replies);
			Assert.Same(package, replies[0].Package);
			// Loopback means the reply carries the sent data back, and the reply names the very
			// package it answers.
			Assert.Equal(new byte[] { 1, 2, 3 }, replies[0].Data);

			DataPackage first = Adapters.Package(4);
			DataPackage second = Adapters.Package(5);
			replies = Adapters.Send(node, first, second);
			Assert.Equal(2, replies.Count);
			Assert.Same(first, replies[0].Package);
			// The replies come back in the order sent, since the node thread sends the next
			// package only after the previous one's wait ends.
			Assert.Same(second, replies[1].Package);
		}

		[Fact]
		public void SendWaitsForThePortToOpen()
		{
			Adapters.Attach();
			Plugin plugin = new Plugin();
			ComNode node = Adapters.AddNode(plugin, "NP1");
			// With no adapter the port stays closed, so the package gets no reply within the
			// two-second wait.
			Assert.Empty(Adapters.Send(node, Adapters.Package(1)));

			Adapters.Attach("NP1;FT232R USB UART");
			plugin.QueryNodes();
			Assert.Single(Adapters.Send(node, Adapters.Package(2)));
		}

		[Fact]
		public void FramingErrorReportsACollisionWithTheDevice()
		{
			Adapters.Attach("COL1;FT232R USB UART;collision");
			Plugin plugin = new Plugin();
			ComNode node = Adapters.AddNode(plugin, "COL1");
			int collided = 0;
			node.Collision += new ComNodeEventHandler((sender, e) => collided = e.DeviceAddr);

			node.Send(new DataPackage(7, 1, 0, 0, new byte[] { 1 }));
			// The collision adapter answers with a framing error, which must raise Collision with
			// the package's device address, 7.
			Assert.True(Adapters.WaitFor(() => collided == 7));
		}

		[Fact]
		public void CloseAndOpenTurnTheNodeOffAndOn()
		{
			Adapters.Attach("OC1;FT232R USB UART");
			Plugin plugin = new Plugin();
			ComNode node = Adapters.AddNode(plugin, "OC1");

			node.Close();
			Assert.False(node.Info.Active);
			Assert.Empty(Adapters.Send(node, Adapters.Package(1)));
			node.Open();
			Assert.Single(Adapters.Send(node, Adapters.Package(2)));
		}

		[Fact]
		public void FdcpFramesAndFindsFramesInReceivedBytes()
		{
			Fdcp fdcp = new Fdcp();
			byte[] frame = fdcp.Send(5, 3, 0x10, 0x20, 0x30, new byte[] { 0x0A, 0x0B, 0x0C });
			// The check byte is the XOR of bytes 1 to 8: 5, 3, 0x10, 0x20, 0x30, 0x0A, 0x0B and
			// 0x0C give 0x0B.
			Assert.Equal(new byte[] { 0x02, 5, 3, 0x10, 0x20, 0x30, 0x0A, 0x0B, 0x0C, 5 ^ 3 ^ 0x10 ^ 0x20 ^ 0x30 ^ 0x0A ^ 0x0B ^ 0x0C }, frame);

			// The handler resets the parser, as UsbComNode does on a reply. The stray 0x02 starts a
			// false frame that fails its check, and the search goes on from the byte after it.
			List<FdcpAcknowledgeEventArgs> frames = new List<FdcpAcknowledgeEventArgs>();
			fdcp.OnAcknowledge += new FdcpAcknowledgeEventHandler((sender, e) => { frames.Add(e); fdcp.Reset(); });
			fdcp.Feed(new byte[] { 0x02, 0x00, 0x02, 5, 3, 0x10 });
			// The 0x02 at index 2 is read as the false frame's length, so the first Feed waits for
			// 9 bytes. After the second Feed, those bytes' check computes 0x04 against 0x0A, one
			// byte is dropped, and the real frame passes with check 0x0B.
			fdcp.Feed(new byte[] { 0x20, 0x30, 0x0A, 0x0B, 0x0C, frame[9] });
			Assert.Single(frames);
			Assert.Equal(5, frames[0].RemoteAddr);
			Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, frames[0].ReceivedBytes);

			byte[] bad = (byte[])frame.Clone();
			bad[9] ^= 0xFF;
			byte[] badThenGood = new byte[20];
			bad.CopyTo(badThenGood, 0);
			frame.CopyTo(badThenGood, 10);
			// The corrupted frame fails its check and holds no other 0x02, so the search lands on
			// the good frame at index 10 and the count reaches two.
			fdcp.Feed(badThenGood);
			Assert.Equal(2, frames.Count);
		}
	}
}
