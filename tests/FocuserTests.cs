/*
 * Drives the Focuser against a MaestroServer in the same process, with a fresh pair for each test.
 * Connect must come first in any test that needs Maestro, because Start writes the port file the
 * driver reads before Connected is set. Dispose closes the server only when Port is non-zero, that
 * is, only after Start bound a port, because an unstarted server has no listener to close.
 */
using System;
using System.Threading;
using ASCOM;
using ASCOM.MaestroFocuser;
using MaestroStandIn;
using Xunit;

// The driver keeps one connection per process and the stand-in publishes one port file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the ASCOM client does with the focuser, through the driver against the Maestro stand-in.
/// </summary>
public class FocuserTests : IDisposable
{
	readonly MaestroServer maestro = new MaestroServer();
	readonly Focuser focuser = new Focuser();

	Focuser Connect()
	{
		maestro.Start();
		focuser.Connected = true;
		return focuser;
	}

	public void Dispose()
	{
		focuser.Dispose();
		if (maestro.Port != 0)
			maestro.Dispose();
	}

	[Fact]
	public void ConnectsAndDisconnects()
	{
		Assert.True(Connect().Connected);
		Assert.True(focuser.Absolute);
		// Link is set and Connected is read back, so the two share one connection state.
		focuser.Link = false;
		Assert.False(focuser.Link);
		focuser.Link = true;
		Assert.True(focuser.Connected);
		focuser.Dispose();
		Assert.False(focuser.Connected);
	}

	[Fact]
	public void RefusesMaestroBelowInterfaceVersion1()
	{
		maestro.SocketServerInterfaceVersion = 999999;
		Assert.Throws<DriverException>(() => Connect());
		Assert.False(focuser.Connected);
	}

	[Fact]
	public void ConnectingWithoutMaestroSaysWhy()
	{
		// Maestro was never started, so no port file exists and ReadHostPort's failure reaches the
		// caller through SocketsExceptionHandler.
		var error = Assert.Throws<DriverException>(() => focuser.Connected = true);
		Assert.Equal("Connected: Maestro host port file error", error.Message);
		Assert.False(focuser.Connected);
	}

	[Fact]
	public void PositionIsCountsOverRatioRounded()
	{
		Connect().Move(5);		// 500 counts at the stand-in's ratio of 100
		// At 50000 counts per second, the 500 counts take 10 ms, so the move has finished after
		// 200 ms.
		Thread.Sleep(200);
		Assert.Equal(5, focuser.Position);
		maestro.MotorStepRatio = 200;	// 2.5 rounds to even
		Assert.Equal(2, focuser.Position);
		maestro.MotorStepRatio = 3;		// 166.67
		Assert.Equal(167, focuser.Position);
	}

	[Fact]
	public void MoveReachesTheTarget()
	{
		Connect();
		// At ratio 100, int.MaxValue / 100 = 21474836, and its 2147483600 counts still fit an int.
		Assert.Equal(int.MaxValue / 100, focuser.MaxStep);
		Assert.Equal(focuser.MaxStep, focuser.MaxIncrement);
		focuser.Move(100);	// "JFgo0x00002710"
		Thread.Sleep(500);
		Assert.Equal(100, focuser.Position);
	}

	[Fact]
	public void MoveIsRefusedOutOfRangeOrWithTheMotorDisabled()
	{
		Connect();
		Assert.Throws<InvalidValueException>(() => focuser.Move(-1));
		Assert.Throws<InvalidValueException>(() => focuser.Move(focuser.MaxStep + 1));
		maestro.MotorEnabled = false;
		Assert.Throws<InvalidOperationException>(() => focuser.Move(10));
	}

	[Fact]
	public void IsMovingLatchesAroundTheMoveAndHaltStopsIt()
	{
		// This sets to 500 the value that BGdl reads back, and each 700 ms sleep below is longer
		// than that.
		Connect().CommandString("BSdl500", false);
		focuser.Move(10000);	// 20 s at the stand-in's speed
		Assert.True(focuser.IsMoving);		// latched by the move
		Thread.Sleep(700);
		Assert.True(focuser.IsMoving);		// Maestro's MoveMode
		focuser.Halt();
		Assert.True(focuser.IsMoving);		// latched by the stop
		Thread.Sleep(700);
		Assert.False(focuser.IsMoving);
		// Halt stopped the motor between start and target, so the position is neither 0 nor 10000.
		Assert.InRange(focuser.Position, 1, 9999);
	}

	[Fact]
	public void TemperatureIsMaestros()
	{
		maestro.Temperature = -3.25;
		// -3.25 is exact in binary, so exact equality holds if the driver passes the double
		// through unchanged.
		Assert.Equal(-3.25, Connect().Temperature);
	}

	[Fact]
	public void CommandStringKeepsHouseOrAsksMaestro()
	{
		Connect();
		// Set commands reply with an empty string, and BGdl reads back the last accepted value,
		// 2000, not the ignored 100.
		Assert.Equal("", focuser.CommandString("BSdl2000", false));
		Assert.Equal("", focuser.CommandString("BSdl100", false));	// out of range, ignored
		Assert.Equal("2000", focuser.CommandString("BGdl", false));
		Assert.Equal("", focuser.CommandString("JXxx", false));
		Assert.Equal("CommandString: NACK packet received: Unknown command QQxx",
			Assert.Throws<DriverException>(() => focuser.CommandString("QQxx", false)).Message);
		Assert.Equal("CommandString: Command string too long",
			Assert.Throws<DriverException>(() => focuser.CommandString(new string('J', 50), false)).Message);
	}

	[Fact]
	public void MembersNeedingMaestroThrowWhenNotConnected()
	{
		// Even BGdl, which reads a value held by the driver, needs a connection.
		Assert.Throws<NotConnectedException>(() => focuser.Position);
		Assert.Throws<NotConnectedException>(() => focuser.IsMoving);
		Assert.Throws<NotConnectedException>(() => focuser.Temperature);
		Assert.Throws<NotConnectedException>(() => focuser.Absolute);
		Assert.Throws<NotConnectedException>(() => focuser.Move(1));
		Assert.Throws<NotConnectedException>(() => focuser.Halt());
		Assert.Throws<NotConnectedException>(() => focuser.CommandString("BGdl", false));
	}
}
