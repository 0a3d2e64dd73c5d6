/*
 * Holds the settings for one USB adapter node, using the serial as the node name and saving it as
 * a "serial" XML element. StatusChanged fires when availability or GlobalEnabled actually change,
 * and on every Enabled assignment. UsbComNode reacts by opening or closing the port, and Plugin
 * forwards it to the host.
 */
using System;
using System.Xml;

namespace Calderix.Communication
{
	internal class UsbComNodeInfo : ComNodeInfo
	{
		public event EventHandler StatusChanged;

		public UsbComNodeInfo(string serial)
			: base("USB")
		{
			name = serial;
		}

		public UsbComNodeInfo(string serial, string description)
			: base("USB")
		{
			name = serial;
            Description = description;
		}

		public string Serial
		{
			get 
			{ 
				return name;
			}
		}

		public void SetAvailable(bool available)
		{
			// Unchanged values raise nothing, so repeated refreshes stay quiet.
			if (this.available != available)
			{
				this.available = available;

				if (StatusChanged != null)
				{
					StatusChanged(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Equality is by serial alone, compared case-sensitively.
		/// </summary>
		public override bool IsEqualNode(ComNodeInfo comNodeInfo)
		{
			UsbComNodeInfo info = comNodeInfo as UsbComNodeInfo;
			if (info == null)
			{
				return false;
			}

			if (this.Serial == info.Serial)
			{
				return true;
			}

			return false;
		}

		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			// Unlike SetAvailable and GlobalEnabled, this raises StatusChanged even when the value
			// does not change.
			set
			{
				base.Enabled = value;
				if (StatusChanged != null)
				{
					StatusChanged(this, new EventArgs());
				}
			}
		}

		public virtual bool GlobalEnabled
		{
			get
			{
				return globalEnabled;
			}
			set
			{
				if (globalEnabled != value)
				{
					globalEnabled = value;

					if (StatusChanged != null)
					{
						StatusChanged(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Clears the base waiting flag; UsbComNode calls this when it is constructed.
		/// </summary>
		public void Ready()
		{
			waiting = false;
		}

		public override void SaveXML(XmlTextWriter xml)
		{
			xml.WriteStartElement("serial");
			xml.WriteString(Serial);
			xml.WriteEndElement();
		}
	}
}
