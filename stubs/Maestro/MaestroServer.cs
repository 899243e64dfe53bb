// Stand-in for the Maestro program, which commands the focuser controller and cannot be had here.
// It listens on this machine, publishes its port in the Maestro host port file and answers the
// driver's query and command packets from a simulated focuser.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Maestro;
using Maestro.ASCOM_CommonMembers;
using SocketCom;

namespace MaestroStandIn
{
	public class MaestroServer : IDisposable
	{
		public const int CountsPerSecond = 50000;	// speed of the simulated motor

		public int MotorStepRatio = 100;
		public double Temperature = 20.0;
		public bool MotorEnabled = true;
		public int SocketServerInterfaceVersion = 1000000;

		readonly object focuserLock = new object();
		double position, target;	// motor counts
		DateTime lastUpdate = DateTime.Now;
		Socket listener;

		public void Start()
		{
			IPAddress address = SocketUtil.GetLocalIP_Address();
			listener = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			listener.Bind(new IPEndPoint(address, 0));
			listener.Listen(5);
			Port = ((IPEndPoint)listener.LocalEndPoint).Port;
			Directory.CreateDirectory(Path.GetDirectoryName(CommonMembers.HostPortFile));
			File.WriteAllText(CommonMembers.HostPortFile, Port.ToString());
			new Thread(AcceptClients) { IsBackground = true }.Start();
		}

		public int Port { get; private set; }

		public void Dispose()
		{
			File.Delete(CommonMembers.HostPortFile);
			listener.Close();
		}

		void AcceptClients()
		{
			try
			{
				while (true)
				{
					Socket client = listener.Accept();
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception) { }	// the listener was closed
		}

		void Serve(Socket client)
		{
			try
			{
				while (true)
				{
					ushort length, seq;
					byte[] request = SocketUtil.GetPacketAndParseHeader(client, out length, out seq, EnumDevices.Focuser);
					SocketUtil.SocketSend(client, Answer(request, seq));
				}
			}
			catch (Exception) { }	// the driver disconnected
			client.Close();
		}

		byte[] Answer(byte[] request, ushort seq)
		{
			lock (focuserLock)
			{
				UpdatePosition();
				if (request[3] == (byte)PacketTypes.QueryPacket)
					return AnswerQuery((StatusType)request[19], BitConverter.ToUInt16(request, 20), seq);
				if (request[3] != (byte)PacketTypes.CommandPacket)
					return Nack("Unknown packet type " + request[3], seq);

				string command = Encoding.UTF8.GetString(request, 19, Array.IndexOf(request, (byte)0, 19) - 19);
				if (command == "JXxx")
					target = position;
				else if (command.StartsWith("JFgo0x") && command.Length == 14)
					target = Convert.ToInt32(command.Substring(4), 16);
				else
					return Nack("Unknown command " + command, seq);

				byte[] reply = Packet(19, '@', seq);
				reply[18] = 0x8F;	// ack without reply
				return reply;
			}
		}

		byte[] AnswerQuery(StatusType type, ushort id, ushort seq)
		{
			byte[] value = null;
			if (type == StatusType.ST_int)
			{
				switch (id)
				{
					case (ushort)EnumRotatorStatusID_int.SocketServerInterfaceVersion: value = BitConverter.GetBytes(SocketServerInterfaceVersion); break;
					case (ushort)EnumFocuserStatusID_int.Position: value = BitConverter.GetBytes((int)position); break;
					case (ushort)EnumFocuserStatusID_int.MotorStepRatio: value = BitConverter.GetBytes(MotorStepRatio); break;
					case (ushort)EnumFocuserStatusID_int.MoveMode: value = BitConverter.GetBytes(position != target ? 1 : 0); break;
				}
			}
			else if (type == StatusType.ST_bool && id == (ushort)EnumFocuserStatusID_bool.MotorEnabled)
				value = BitConverter.GetBytes(MotorEnabled);
			else if (type == StatusType.ST_double && id == (ushort)EnumFocuserStatusID_double.Temperature)
				value = BitConverter.GetBytes(Temperature);

			if (value == null)
				return Nack("Unknown status " + type + " " + id, seq);

			byte[] reply = Packet((ushort)(18 + value.Length), '>', seq);
			value.CopyTo(reply, 18);
			return reply;
		}

		byte[] Packet(ushort length, char type, ushort seq)
		{
			byte[] packet = SocketUtil.BuildPacketAndInitHeader(length, (PacketTypes)type, 0, seq, EnumDevices.Focuser);
			packet[17] = 0xCC;	// TYPE_INTERFACE
			return packet;
		}

		static byte[] Nack(string text, ushort seq)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			byte[] packet = SocketUtil.BuildPacketAndInitHeader((ushort)Math.Max(19, 15 + bytes.Length + 1), (PacketTypes)0x63, 0, seq, EnumDevices.Focuser);
			bytes.CopyTo(packet, 15);	// zero-terminated text from byte 15
			return packet;
		}

		/// <summary>
		/// Moves the simulated focuser toward its target for the time passed since the last update.
		/// </summary>
		void UpdatePosition()
		{
			DateTime now = DateTime.Now;
			double step = (now - lastUpdate).TotalSeconds * CountsPerSecond;
			lastUpdate = now;
			if (Math.Abs(target - position) <= step)
				position = target;
			else
				position += Math.Sign(target - position) * step;
		}
	}
}
