/*
 * Shows a fixed-size dialog that displays the driver version given by the caller. OK closes it,
 * and clicking the ASCOM logo tries to open the ASCOM website in a browser, showing a message box
 * when that launch fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ASCOM;
using Maestro;
using Maestro.ASCOM_CommonMembers;

namespace ASCOM.MaestroFocuser
{
    [ComVisibleAttribute(false)]
    public partial class SetupDialogForm : Form
    {
        public SetupDialogForm(string driver_version)
        {
            // InitializeComponent creates labelDriverVersion, so it must run before the label text
            // is set.
            InitializeComponent();

			labelDriverVersion.Text = "Driver version: " + driver_version;
        }

        private void cmdOK_Click(object sender, EventArgs e) // OK button event handler
        {
			// The designer gives cmdOK a DialogResult of OK, so ShowDialog returns OK after this
			// Close and the caller then writes the profile.
			Close();
        }

		private void BrowseToAscom(object sender, EventArgs e) // Click on ASCOM logo event handler
        {
			try
			{
				System.Diagnostics.Process.Start("http://ascom-standards.org/");
			}
			catch (System.ComponentModel.Win32Exception noBrowser)
			{
				// Only this one Win32 error code shows a message; any other Win32Exception is
				// silently ignored.
				if (noBrowser.ErrorCode == -2147467259)
					MessageBox.Show(noBrowser.Message);
			}
			catch (System.Exception other)
			{
				MessageBox.Show(other.Message);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
    }
}
