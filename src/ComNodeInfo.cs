/*
 * Holds a provider's record of one node: its plug-in name, name and description, and the flags
 * that Active combines. Subclasses can set the protected flags and supply IsEqualNode and SaveXML.
 */
using System;
using System.Xml;

namespace Calderix.Communication
{
	/// <summary>
	/// What a provider knows of one node. The node works only while it is Active.
	/// </summary>
	public abstract class ComNodeInfo
	{
		string plugin;
		string description;
		bool discovered = false;
		bool enabled = true;
		protected string name;
		protected bool available = false;
		protected bool globalEnabled = true;
		protected bool waiting = true;

		public ComNodeInfo(string plugin)
		{
			this.plugin = plugin;
		}

		public string Plugin
		{
			get { return plugin; }
		}

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public bool Discovered
		{
			get { return discovered; }
			set { discovered = value; }
		}

		public virtual bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool Available
		{
			get { return available; }
		}

		public bool Active
		{
			// All four conditions must hold, so an info still at its defaults (available false,
			// waiting true) is not Active. Enabled is read through the virtual property, so an
			// override takes part.
			get { return available && Enabled && globalEnabled && !waiting; }
		}

		public abstract bool IsEqualNode(ComNodeInfo comNodeInfo);

		public abstract void SaveXML(XmlTextWriter xml);
	}
}
