/*
 * Hands the added or removed node to NewNode and ClearNode handlers.
 */
using System;

namespace Calderix.Communication
{
	public delegate void NodeChangedEventHandler(object sender, NodeChangedEventArgs e);

	public class NodeChangedEventArgs : EventArgs
	{
		ComNode node;

		public NodeChangedEventArgs(ComNode node)
		{
			this.node = node;
		}

		public ComNode Node
		{
			get { return node; }
		}
	}
}
