// Stand-in for the ASCOM Platform (the host that loads ASCOM drivers), which cannot be had here.
// It holds only the types and members that the MaestroFocuser driver uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ASCOM
{
	public class DriverException : Exception
	{
		public DriverException(string message) : base(message) { }
	}

	public class NotConnectedException : DriverException
	{
		public NotConnectedException(string message) : base(message) { }
	}

	public class InvalidValueException : DriverException
	{
		public InvalidValueException(string message) : base(message) { }
	}

	public class MethodNotImplementedException : DriverException
	{
		public MethodNotImplementedException(string method) : base(method + " is not implemented") { }
	}

	public class PropertyNotImplementedException : DriverException
	{
		public PropertyNotImplementedException(string property) : base(property + " is not implemented") { }
	}
}

namespace ASCOM.DeviceInterface
{
	public interface IFocuserV3
	{
		void Dispose();
		bool Connected { get; set; }
		string Description { get; }
		string DriverInfo { get; }
		string DriverVersion { get; }
		short InterfaceVersion { get; }
		string Name { get; }
		ArrayList SupportedActions { get; }
		void SetupDialog();
		string Action(string actionName, string actionParameters);
		void CommandBlind(string command, bool raw);
		bool CommandBool(string command, bool raw);
		string CommandString(string command, bool raw);
		bool Absolute { get; }
		bool IsMoving { get; }
		bool Link { get; set; }
		int MaxIncrement { get; }
		int MaxStep { get; }
		int Position { get; }
		double StepSize { get; }
		bool TempComp { get; set; }
		bool TempCompAvailable { get; }
		double Temperature { get; }
		void Halt();
		void Move(int position);
	}
}

namespace ASCOM.Utilities
{
	/// <summary>
	/// The Chooser's store of registered drivers, kept for the life of the process.
	/// </summary>
	public class Profile : IDisposable
	{
		static readonly Dictionary<string, Dictionary<string, string>> registered = new Dictionary<string, Dictionary<string, string>>();

		public string DeviceType { get; set; }

		public void Register(string driverID, string descriptiveName)
		{
			RegisteredDevices(DeviceType)[driverID] = descriptiveName;
		}

		public void Unregister(string driverID)
		{
			RegisteredDevices(DeviceType).Remove(driverID);
		}

		/// <summary>Driver IDs and descriptions registered for a device type.</summary>
		public IDictionary<string, string> RegisteredDevices(string deviceType)
		{
			lock (registered)
			{
				if (!registered.ContainsKey(deviceType))
					registered[deviceType] = new Dictionary<string, string>();
				return registered[deviceType];
			}
		}

		public void Dispose() { }
	}
}
