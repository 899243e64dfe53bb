using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ASCOM;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using Maestro;
using Maestro.ASCOM_CommonMembers;
using SocketCom;

namespace ASCOM.MaestroFocuser
{
	[Guid("b0a8a9be-50e1-4cd9-9b39-89838ae9c10b")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Focuser : IFocuserV3
	{
		// Driver ID and descriptive string that shows in the Chooser
		private const string driverID = "ASCOM.MaestroFocuser.Focuser";
		private const string driverName = "MaestroFocuser";
		private const string driverDescription = "Northwind focuser control via Maestro";
		private const int interfaceVersion = 3;
		private const string notConnectedString = "Not connected to Maestro or Maestro is not connected to the focuser controller.";

		private string driverVersion;

		private SocketClient socketClient;

		private int minSocketServerInterfaceVersion = 1000000;	// start off major version 1

		private const long clockTicksPerMillisecond = TimeSpan.TicksPerMillisecond;
		int dynamicStatusLatency = 1500;	// time in milliseconds to latch out the shared status update problem
		long isMovingLatchTimeout = 0;		// time in ClockTicks after which move latching RW is cleared :
											//  -- value 0 means ignore latching (clear latch and get status on every query)
											//  -- value greater than DateTime.Now.Ticks means use latched response for IsMoving
											//  -- value less than DateTime.Now.Ticks clears the latch and gets status on every query
		bool isMovingWas = false;			// remembers the state of move mode as of the last non-latched update, to
											// capture the beginning transition of moving; and also the end transition,
											// because the end transitions adds time to the latching timeout

		/// <summary>
		/// Constructor - Must be public for COM registration!
		/// </summary>
		public Focuser()
		{
			ReadProfile();										// Read device configuration from the ASCOM Profile store

			System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			// Only Major.Minor is reported, formatted culture-independently.
			driverVersion = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", v.Major, v.Minor);

			socketClient = new SocketClient();
			CommonMembers.InitCommon(socketClient, EnumDevices.Focuser);
		}


		//
		// PUBLIC COM INTERFACE IFocuserV3 IMPLEMENTATION
		//

		#region IFocuserV3 Implementation

		public void Dispose()
		{
			if (CommonMembers.IsConnected)
				Connected = false;
		}

		/// <summary>
		/// Returns the connected state.  Can underlie the implementation of Connected if no
		/// special action is expected on connect/disconnect because Connected explicitly reports 
		/// on what this member underlies.
		/// </summary>
		public bool Connected
		{
			get { return CommonMembers.IsConnected; }
			set
			{
				CommonMembers.CommonConnectedSet(value);
				if (CommonMembers.IsConnected) {
					// The version check needs the live link, so it runs after the connection is
					// made. Versions are encoded as Major*1,000,000 + Minor*10,000 + Build*100 +
					// Revision.
					if (socketClient.QueryStatus_int(EnumRotatorStatusID_int.SocketServerInterfaceVersion) < minSocketServerInterfaceVersion) {
						// not connecting because Maestro is too old a version, disconnect and throw an exception
						Connected = false;
						throw new DriverException("SocketServerInterfaceVersion is less than minSocketServerInterfaceVersion");
					}
				}
			}
		}

		public void SetupDialog()
		{
			using (SetupDialogForm F = new SetupDialogForm(DriverVersion))
			{
				// The setup form's OK button carries DialogResult.OK, so closing through it leads
				// to WriteProfile.
				if (F.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					WriteProfile();
			}
		}

		public string Action(string actionName, string actionParameters)
		{
			throw new MethodNotImplementedException("Action()");
		}

		public void CommandBlind(string command, bool raw)
		{
			throw new MethodNotImplementedException("CommandBlind()");
		}

		public bool CommandBool(string command, bool raw)
		{
			throw new MethodNotImplementedException("CommandBool()");
		}

		public string CommandString(string command, bool raw)
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			// The command must be non-empty, and a command starting with 'B' must be at least four
			// characters for Substring. Unmatched B commands fall through to the common handler.
			if (command[0] == 'B')	// B commands implement housekeeping functions specific to the driver
			{
				switch (command.Substring(0, 4))
				{
					case "BGdl":	// get dynamic status latency time
						return dynamicStatusLatency.ToString();
					case "BSdl":	// set dynamic status latency time
						int newLatency;
						// Only 500 to 4999 ms is accepted, for example "BSdl2000". Unparsable or
						// out-of-range values are ignored and still return an empty string.
						if (int.TryParse(command.Substring(4), out newLatency)
							&& newLatency >= 500 && newLatency < 5000)
							dynamicStatusLatency = newLatency;
						return string.Empty;
				}
			}

			return CommonMembers.CommonCommandString(command);
		}

		public string Description
		{
			get { return driverDescription; }
		}

		public string DriverInfo
		{
			get
			{
				return "ASCOM driver: Northwind focuser control via Maestro - v."
					+ DriverVersion  + ". Copyright Northwind Optics Co.";
			}
		}

		public string DriverVersion
		{
			get { return driverVersion; }
		}

		public short InterfaceVersion
		{
			// set by the driver wizard
			get { return Convert.ToInt16(interfaceVersion); }
		}

		public string Name
		{
			get { return driverName; }
		}

		public ArrayList SupportedActions
		{
			// Empty because Action always throws.
			get { return new ArrayList(); }
		}

		public bool Absolute
		{
			get {
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				return true;
			}
		}

		/// <summary>
		/// Reports moving from the moment a move is sent until some time after the server stops
		/// reporting it. The last queried state is kept in isMovingWas, and isMovingLatchTimeout
		/// holds a deadline in DateTime ticks.
		/// </summary>
		public bool IsMoving
		{
			get {
				bool isMoving = false;
				if (!CommonMembers.IsConnected)
				{
					isMovingWas = false;
					throw new NotConnectedException(notConnectedString);
				}

				try {
					// check if we are still in the latching timeout period following a move command
					if (isMovingLatchTimeout > DateTime.Now.Ticks)
						return true;	// latched time still active, return latched state (moving)

					if (socketClient.QueryStatus_int(EnumFocuserStatusID_int.MoveMode) != 0)
						isMoving = true;
				} catch (Exception e) {
					// After a query failure the previous state is forgotten, so a stop seen after
					// recovery does not restart the latch.
					isMovingWas = false;	// prepare to latch when connection recovers
					CommonMembers.SocketsExceptionHandler(e, "IsMoving");
				}

				// On the moving-to-stopped transition, true is reported once more and a new latch
				// window starts. Stopped is reported only on the first query after that window
				// ends.
				if (isMoving == false && isMovingWas == true)
				{
					// need to initiate latching sequence
					isMovingLatchTimeout = DateTime.Now.Ticks + dynamicStatusLatency * clockTicksPerMillisecond;
					isMovingWas = false;	// prime pump for next time around
					return true;	// no state to return here
				}

				// HERE when: did not need latch to be set (have recent results from Maestra about Moving state)
				// OR have just returned status
				isMovingWas = isMoving;
				return isMoving;
			}
		}

		public bool Link
		{
			get { return Connected; } // Direct function to the connected method, the Link method is just here for backwards compatibility
			set { Connected = value; } // Direct function to the connected method, the Link method is just here for backwards compatibility
		}

		public int MaxIncrement
		{
			get { return MaxStep; }
		}

		public int MaxStep
		{
			// The limit is chosen so that MaxStep * MotorStepRatio never overflows an int.
			// Example: a ratio of 100 gives 21,474,836. A ratio of 0 throws DivideByZeroException.
			get { return Int32.MaxValue / socketClient.QueryStatus_int(EnumFocuserStatusID_int.MotorStepRatio); }
		}

		public int Position
		{
			get {
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					// The server reports motor counts, and these are divided by the step ratio and
					// rounded. Math.Round rounds halves to even, so 12,345 / 100 = 123.45 gives
					// 123 and 250 / 100 = 2.5 gives 2.
					return (int)Math.Round((double)socketClient.QueryStatus_int(EnumFocuserStatusID_int.Position)
							/ socketClient.QueryStatus_int(EnumFocuserStatusID_int.MotorStepRatio));
				} catch (Exception e) {
					CommonMembers.SocketsExceptionHandler(e, "Position");
				}

				// Reached only when the exception handler returns instead of throwing.
				return (0);
			}
		}

		public double StepSize
		{
			// optional method, need to throw ENOTIMPL
			get { throw new PropertyNotImplementedException("StepSize"); }
		}

		public bool TempComp
		{
			get {
				return (false);
			}
			set {
				throw new PropertyNotImplementedException("TempComp");
			}
		}

		public bool TempCompAvailable
		{
			get {
				return (false);
			}
		}

		public double Temperature
		{
			get {
				if (!CommonMembers.IsConnected)
					throw new NotConnectedException(notConnectedString);

				try
				{
					return socketClient.QueryStatus_double(EnumFocuserStatusID_double.Temperature);
				} catch (Exception e) {
					CommonMembers.SocketsExceptionHandler(e, "Temperature");
				}

				return (0.0);
			}
		}


		public void Halt()
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);

			try
			{
				CommonMembers.SendATCL_Command("JXxx");		// stop motor movements (focuser only honors this command)
			} catch (Exception e) {
				CommonMembers.SocketsExceptionHandler(e, "Halt");
			}
		}

		public void Move(int position)
		{
			if (!CommonMembers.IsConnected)
				throw new NotConnectedException(notConnectedString);
			// This query and the MaxStep query run outside the try block, so their socket errors
			// reach the caller directly.
			if (!socketClient.QueryStatus_bool(EnumFocuserStatusID_bool.MotorEnabled))
				throw new InvalidOperationException("Move not allowed when motor drive in fault or disabled");

			if (position < 0 || position > MaxStep)
				throw new InvalidValueException("Move was > MaxStep or < 0");

			try {
				// Positions are scaled from focuser steps to motor counts. The product fits in an
				// int because position is at most MaxStep. Example: 1000 * 100 = 100000, sent as
				// "JFgo0x000186A0".
				string maestroPosition = SocketUtil.ConvertNumToATCL_Hex(position * socketClient.QueryStatus_int(EnumFocuserStatusID_int.MotorStepRatio));
				CommonMembers.SendATCL_Command("JFgo" + maestroPosition);
				// The latch starts only after the move command was sent without an exception.
				// IsMoving then reports true for the whole latency window, whatever the server
				// status says.
				isMovingLatchTimeout = DateTime.Now.Ticks + dynamicStatusLatency * clockTicksPerMillisecond;
			} catch (Exception e) {
				CommonMembers.SocketsExceptionHandler(e, "Move");
			}
		}

		#endregion


		/// <summary>
		/// This function registers the driver with the ASCOM Chooser and
		/// is called automatically whenever this class is registered for COM Interop.
		/// </summary>
		/// <param name="bRegister">TRUE if the driver is being registered, FALSE if the driver is being unregistered.</param>
		/// <remarks>This method typically runs in two distinct situations:
		/// <list type="numbered">
		/// <item>
		/// In Visual Studio, when the project is successfully built.
		/// For this to work correctly, the <em>option to $("Automatically register for COM Interop")</em> option must be enabled in the project settings.
		/// </item>
		/// <item>During setup, when the installer registers the assembly for COM Interop.</item>
		/// </list>
		/// This technique should mean that it is never necessary to manually register a driver with the ASCOM Chooser.
		/// </remarks>
		private static void RegUnregASCOM(bool bRegister)
		{
			using (Profile P = new Profile())
			{
				P.DeviceType = "Focuser";		// Requires Focuser 1.1 or later
				if (bRegister)
					P.Register(driverID, driverDescription);
				else
					P.Unregister(driverID);
			}
		}

		/// <summary>
		/// This function registers the driver with the ASCOM Chooser and
		/// is called automatically whenever this class is registered for
		/// ASCOM Interop.
		/// </summary>
		/// <remarks>This method typically runs in two distinct situations:
		/// <list type="numbered">
		/// <item>
		/// In Visual Studio, when the project is successfully built.
		/// For this to work correctly, the <em>option to $("Automatically register for COM Interop")</em>
		/// option must be enabled in the project settings.
		/// </item>
		/// <item>During setup, when the installer registers the assembly for COM Interop.</item>
		/// </list>
		/// This technique should mean that it is never necessary to manually register a driver with the ASCOM Chooser.
		/// </remarks>
		/// <param name="t">The type.</param>
		[ComRegisterFunction]
		public static void RegisterASCOM(Type t)
		{
			RegUnregASCOM(true);
		}

		/// <summary>
		/// This function unregisters the driver from the ASCOM Chooser and is called automatically
		/// whenever this class is unregistered from ASCOM Interop.
		/// </summary>
		/// <remarks>This method typically runs in two distinct situations:
		/// <list type="numbered">
		/// <item>
		/// In Visual Studio, when the project is cleaned or prior to rebuilding.
		/// For this to work correctly, the <em>option to $("Automatically register for ASCOM Interop")</em>
		/// option must be enabled in the project settings.
		/// </item>
		/// <item>During uninstall, when the installer unregisters the assembly from ASCOM Interop.</item>
		/// </list>
		/// This method should not normally need to be called manually.
		/// </remarks>
		/// <param name="t">The type.</param>
		[ComUnregisterFunction]
		public static void UnregisterASCOM(Type t)
		{
			RegUnregASCOM(false);
		}

		/// <summary>
		/// Reads the device configuration from the ASCOM Profile store.
		/// </summary>
		internal void ReadProfile()
		{
			using (Profile driverProfile = new Profile())
			{
				driverProfile.DeviceType = "Focuser";					// Requires Focuser v1.1
			}
		}

		/// <summary>
		/// Writes the device configuration to the ASCOM  Profile store.
		/// </summary>
		internal void WriteProfile()
		{
			using (Profile driverProfile = new Profile())
			{
				driverProfile.DeviceType = "Focuser";
			}
		}
	}
}
