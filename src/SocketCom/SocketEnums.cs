/*
 * Numeric codes of the socket protocol: request packet types, the value type of a queried status,
 * and status IDs grouped by device and value type. An ID alone is ambiguous, because 0 names the
 * focuser's MotorEnabled, its Temperature and the rotator's SocketServerInterfaceVersion, so a
 * status is identified only by its ID together with its StatusType.
 */
namespace SocketCom
{
	/// <summary>
	/// Request packet types; they differ from the reply types '>' (query), '@' (command) and 0x63 (NACK).
	/// </summary>
	public enum PacketTypes : byte { CommandPacket = (byte)'!', QueryPacket = (byte)'?' }

	/// <summary>
	/// These have no explicit values, so they are 0 to 3 in this order.
	/// </summary>
	public enum StatusType : byte { ST_int, ST_bool, ST_string, ST_double }

	public enum EnumTelescopeStatusID_int : ushort { }
	public enum EnumTelescopeStatusID_bool : ushort { }
	public enum EnumTelescopeStatusID_string : ushort { }
	public enum EnumTelescopeStatusID_double : ushort { }
	public enum EnumDomeStatusID_int : ushort { }
	public enum EnumDomeStatusID_bool : ushort { }
	public enum EnumDomeStatusID_double : ushort { }
	public enum EnumRotatorStatusID_int : ushort { SocketServerInterfaceVersion = 0 }
	public enum EnumRotatorStatusID_bool : ushort { }
	public enum EnumRotatorStatusID_double : ushort { }
	public enum EnumFocuserStatusID_int : ushort { Position = 1, MotorStepRatio = 2, MoveMode = 3 }
	public enum EnumFocuserStatusID_bool : ushort { MotorEnabled = 0 }
	public enum EnumFocuserStatusID_double : ushort { Temperature = 0 }
}
