/*
 * Checks SocketUtil's framing over a real loopback TCP pair. A header built by
 * BuildPacketAndInitHeader is parsed back unchanged, and each corrupted header makes
 * GetPacketAndParseHeader throw its own SocketComException HResult. Also checks how CommonMembers
 * turns errors into DriverException messages.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ASCOM;
using Maestro;
using Maestro.ASCOM_CommonMembers;
using SocketCom;
using Xunit;

public class SocketUtilTests
{
	/// <summary>
	/// Binding to port 0 lets the OS choose a free port. The listener can close once its one
	/// connection is accepted. Element 0 sends and element 1 receives.
	/// </summary>
	static Socket[] ConnectedPair()
	{
		var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		listener.Listen(1);
		var sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		sender.Connect(listener.LocalEndPoint);
		var receiver = listener.Accept();
		listener.Close();
		return new[] { sender, receiver };
	}

	[Fact]
	public void HeaderIsReadBackByTheReceiver()
	{
		Socket[] pair = ConnectedPair();
		byte[] packet = SocketUtil.BuildPacketAndInitHeader(22, PacketTypes.QueryPacket, 7, 513, EnumDevices.Focuser);
		// A payload byte that is set after building still passes the receiver's checks.
		packet[21] = 9;
		Assert.Equal(0xFFE9, BitConverter.ToUInt16(packet, 0));	// the complement of 22
		SocketUtil.SocketSend(pair[0], packet);

		ushort length, seq;
		byte[] received = SocketUtil.GetPacketAndParseHeader(pair[1], out length, out seq, EnumDevices.Focuser);
		Assert.Equal(22, length);
		Assert.Equal(513, seq);
		Assert.Equal(packet, received);
	}

	[Theory]
	[InlineData(22, 2, 4, -1879004668)]		// protocol version other than 3
	[InlineData(22, 0, 0xEA, -1879004667)]	// the length field says 21 bytes
	[InlineData(18, 3, 0, -1879004666)]		// shorter than the 19-byte header
	[InlineData(22, 5, 0xFF, -1879004665)]	// checksum changed after it was computed
	[InlineData(22, 12, 4, -1879004663)]	// from another device
	public void ReceiverRejectsBadHeaders(int length, int offset, byte value, int hresult)
	{
		Socket[] pair = ConnectedPair();
		byte[] packet = SocketUtil.BuildPacketAndInitHeader((ushort)length, PacketTypes.QueryPacket, 0, 1, EnumDevices.Focuser);
		packet[offset] = value;
		// The checksum is recomputed over the altered packet, so each row fails only on its own
		// fault. For the row at offset 5, the write below then overwrites the fresh checksum.
		BitConverter.GetBytes(SocketUtil.packetChecksum(packet)).CopyTo(packet, 4);
		packet[offset] = value;	// again, for the checksum's own byte
		pair[0].Send(packet);

		ushort received, seq;
		var error = Assert.Throws<SocketComException>(() => SocketUtil.GetPacketAndParseHeader(pair[1], out received, out seq, EnumDevices.Focuser));
		Assert.Equal(hresult, error.HResult);
	}

	[Fact]
	public void ErrorsBecomeDriverExceptionsNamingCallerAndError()
	{
		// -1879004665 + 1879004671 = 6, so the handler reads ErrorStrings[6].
		Assert.Equal("Move: Packet checksum error", Assert.Throws<DriverException>(
			() => CommonMembers.SocketsExceptionHandler(new SocketComException(-1879004665), "Move")).Message);
		// Any exception that is not a SocketComException keeps its own message.
		Assert.Equal("Halt: Connection reset", Assert.Throws<DriverException>(
			() => CommonMembers.SocketsExceptionHandler(new Exception("Connection reset"), "Halt")).Message);
	}
}
