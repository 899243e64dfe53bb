/*
 * Exercises the Focuser with no Maestro running: registration through the Chooser's Profile store,
 * the setup dialog, and the members that answer without a connection. The dialog is closed once
 * SetupDialog returns, so a Windows Forms timer reads its controls and clicks OK. That timer ticks
 * on this thread's message loop while the dialog is still up.
 */
using System.Linq;
using System.Windows.Forms;
using ASCOM;
using ASCOM.MaestroFocuser;
using ASCOM.Utilities;
using Xunit;

/// <summary>
/// What the ASCOM client does without Maestro: registration, the setup dialog, identity.
/// </summary>
public class DriverTests
{
	[Fact]
	public void RegistersWithTheChooserAndUnregisters()
	{
		using (var profile = new Profile())
		{
			Focuser.RegisterASCOM(typeof(Focuser));
			Assert.Equal("Northwind focuser control via Maestro", profile.RegisteredDevices("Focuser")["ASCOM.MaestroFocuser.Focuser"]);
			Focuser.UnregisterASCOM(typeof(Focuser));
			Assert.False(profile.RegisteredDevices("Focuser").ContainsKey("ASCOM.MaestroFocuser.Focuser"));
		}
	}

	[Fact]
	public void SetupDialogShowsVersionAndLogoAndClosesWithOk()
	{
		var focuser = new Focuser();
		string version = null;
		bool logo = false;
		var timer = new Timer { Interval = 100 };
		timer.Tick += (sender, e) =>
		{
			Form form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
			// Ticks can come before the dialog has opened, and returning leaves the timer running
			// for the next try.
			if (form == null)
				return;
			timer.Stop();
			version = form.Controls["labelDriverVersion"].Text;
			logo = ((PictureBox)form.Controls["picASCOM"]).Image != null;
			((Button)form.Controls["cmdOK"]).PerformClick();
		};
		timer.Start();
		focuser.SetupDialog();	// returns once OK closed the dialog
		Assert.Equal("Driver version: " + focuser.DriverVersion, version);
		Assert.True(logo);
	}

	[Fact]
	public void IdentityAndCapabilities()
	{
		var focuser = new Focuser();
		Assert.Equal("Northwind focuser control via Maestro", focuser.Description);
		// DriverVersion must be two number groups such as 6.1, and DriverInfo must then contain "
		// - v.6.1. ".
		Assert.Matches(@"^\d+\.\d+$", focuser.DriverVersion);
		Assert.Contains(" - v." + focuser.DriverVersion + ". ", focuser.DriverInfo);
		Assert.Equal(3, focuser.InterfaceVersion);
		Assert.Equal("MaestroFocuser", focuser.Name);
		Assert.Empty(focuser.SupportedActions);
		Assert.False(focuser.TempComp);
		Assert.False(focuser.TempCompAvailable);
		// The focuser is never connected here, so unimplemented members must report themselves as
		// unimplemented before any connection check applies.
		Assert.Throws<PropertyNotImplementedException>(() => focuser.StepSize);
		Assert.Throws<PropertyNotImplementedException>(() => focuser.TempComp = true);
		Assert.Throws<MethodNotImplementedException>(() => focuser.Action("Any", ""));
		Assert.Throws<MethodNotImplementedException>(() => focuser.CommandBlind("JXxx", false));
		Assert.Throws<MethodNotImplementedException>(() => focuser.CommandBool("JXxx", false));
	}
}
