/*
 * Dialog for choosing an adapter serial, either typed or picked from the enumerated list, together
 * with a description. OK is enabled only while the trimmed text passes the identifier check, and
 * picking a listed adapter copies its description into the text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Calderix.Communication
{
	public partial class NewUsbNodeForm : Form
	{
		string identifier;

		public NewUsbNodeForm(List<FtdiAdapterInfo> ftdiList)
		{
			InitializeComponent();

			comboBox.Items.AddRange(ftdiList.ToArray());
		}

		public string Identifier
		{
			get { return identifier; }
		}

		public string Description
		{
			get { return textBoxDescription.Text; }
		}

		private void comboBox_TextChanged(object sender, EventArgs e)
		{
			string text = comboBox.Text.Trim();
			// The pattern is unanchored, so one letter or digit anywhere is enough. For example, "
			// ab-1 " trims to "ab-1" and passes, while text of 32 or more characters fails.
			if (Regex.IsMatch(text ,"[a-zA-Z0-9]") && text.Length < 32)
			{
				identifier = text;
				buttonOk.Enabled = true;
			}
			else
			{
				identifier = null;
				buttonOk.Enabled = false;
			}
		}

		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			FtdiAdapterInfo info = comboBox.SelectedItem as FtdiAdapterInfo;
			if (info != null)
			{
				textBoxDescription.Text = info.Description;
			}
		}
	}
}
