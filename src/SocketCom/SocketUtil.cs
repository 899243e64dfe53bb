/*
 * Builds, checksums, sends and checks the packets that SocketClient exchanges with Maestro over
 * TCP. BuildPacketAndInitHeader fills the header, and the caller then fills the body. SocketSend
 * writes the checksum just before sending, so it must come after the body is complete.
 * GetPacketAndParseHeader reads one reply and throws SocketComException with a fixed HResult when
 * any header check fails.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SocketCom
{
	public static class SocketUtil
	{
		public static IPAddress GetLocalIP_Address()
		{
			return Dns.GetHostEntry("localhost").AddressList[0];
		}

		public static byte[] BuildPacketAndInitHeader(ushort length, PacketTypes type, uint passcode, ushort seq_num, Maestro.EnumDevices device)
		{
			var packet = new byte[length];

			// The length is stored as its bitwise complement: a 22-byte packet (0x0016) holds
			// 0xFFE9. Bytes 4-5 stay zero until SocketSend writes the checksum there.
			BitConverter.GetBytes((ushort)(~length)).CopyTo(packet, 0);	// length
			packet[2] = 3;							// protocol version
			packet[3] = (byte)type;					// message type
			BitConverter.GetBytes(passcode).CopyTo(packet, 6);
			BitConverter.GetBytes(seq_num).CopyTo(packet, 10);
			packet[12] = (byte)device;				// hardware id

			return packet;
		}

		//Only for receiving
		public static byte[] GetPacketAndParseHeader(Socket receive_socket, out ushort packet_len, out ushort seq_num, Maestro.EnumDevices expected_device)
		{
			var packet = new byte[512];
			// The byte count from this single Receive into a 512-byte buffer is taken as the
			// packet length, and the header must confirm it.
			packet_len = (ushort)receive_socket.Receive(packet); //Now it is fully received packet

			// A zero-byte receive means the peer closed the connection.
			if (packet_len == 0)
				throw new SocketComException(-1879004670);

			if (packet[2] != 3)
				throw new SocketComException(-1879004668);

			ushort len;
			try
			{
				len = (ushort)~BitConverter.ToUInt16(packet, 0);
			}
			catch
			{
				throw new SocketComException(-1879004667);
			}
			// For example, 22 bytes received requires the complemented header field to decode to
			// 22.
			if (packet_len != len)
				throw new SocketComException(-1879004667);

			if (packet_len < 19)
				throw new SocketComException(-1879004666);

			ushort checksumFromPacket;
			try
			{
				checksumFromPacket = BitConverter.ToUInt16(packet, 4);
			}
			catch
			{
				throw new SocketComException(-1879004665);
			}
			// The sum covers the whole 512-byte buffer, but the unused tail is zero, so it equals
			// the sum over the received bytes.
			if (packetChecksum(packet) != checksumFromPacket)
				throw new SocketComException(-1879004665);

			// The sequence number goes back to the caller, which matches it against the number it
			// sent.
			seq_num = BitConverter.ToUInt16(packet, 10);

			if (packet[12] != (byte)expected_device)
				throw new SocketComException(-1879004663);

			//remove buffer overhead

			byte[] new_packet = new byte[len];
			Array.Copy(packet, new_packet, len);

			return new_packet;
		}

		public static void SocketSend(Socket sender_socket, byte[] output_packet)
		{
			//Calculate CRC and send
			BitConverter.GetBytes(packetChecksum(output_packet)).CopyTo(output_packet, 4);
			// Bytes 4-5 are skipped by packetChecksum, so writing the checksum there does not
			// change the sum.
			if (sender_socket.Send(output_packet) != output_packet.Length)
				throw new SocketComException(-1879004671);
		}

		/// <summary>
		/// Adds every byte except bytes 4 and 5, wrapping at 16 bits. For example, bytes
		/// 1,2,3,4,9,9,5 give 1+2+3+4+5 = 15.
		/// </summary>
		public static ushort packetChecksum(byte[] packet)
		{
			ushort checksum = 0;
			for (int i = 0; i < 4; i++)
				checksum += packet[i];
			for (int i = 6; i < packet.Length; i++)
				checksum += packet[i];

			return checksum;
		}

		public static string ConvertNumToATCL_Hex(int num)
		{
			// Always gives eight uppercase hex digits, so 255 becomes 0x000000FF.
			return "0x" + num.ToString("X8");
		}
	}

	public class SocketComException : Exception
	{
		public SocketComException( int socket_HResult ) : base()
		{
			HResult = socket_HResult;
		}
	}

	public static class SocketErrorStrings
	{
		public static string[] ErrorStrings = new string[]
			{ "Sent packet short on bytes",
			  "",
			  "",
			  "Unsupported protocol version",
			  "Packet length mismatch",
			  "Truncated packet",
			  "Packet checksum error",
			  "Packet has invalid passcode",
			  "Packet from unexpected device",
			  "Command string too long",
			  "No command mnemonic found",
			  "Packet has unknown type",
			  "QueryPacketUnknownStatusType",
			  "QueryPacketUnknownIntStatusID",
			  "QueryPacketUnknownBoolStatusID",
			  "QueryPacketUnknownStringStatusID",
			  "QueryPacketUnknownDoubleStatusID",
			  "",
			  "Maestro host port file error",
			  "Packet sequencing error",
			  "Maestro not connected to hardware",
			  "String field missing null",
			  "Non-parsable characters in reply",
			  "QueryReplyPacketExpected",
			  "QueryReplyPacketWrongLenInt",
			  "QueryReplyPacketWrongLenBool",
			  "QueryReplyPacketZeroStringVal",
			  "QueryReplyPacketWrongLenDouble",
			  "CommandReplyPacketExpected",
			  "CommandReplyPacketBadATCL_ReplyTerm",
			  "NACK packet received: "
			};
	}
}
