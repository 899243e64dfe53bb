using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

namespace SocketCom
{
	class SocketClient
	{
		public Socket ClientSender;
		public string NACK_Message;

		IPAddress ipAddress;
		IPEndPoint networkEndPoint;
		
		Maestro.EnumDevices hardwareDevice;

		static readonly object _lockObject = new object();
		ushort _ATCP_SequenceNum = 0;
		#region Public Keywords
		public Maestro.EnumDevices HardwareDevice
		{
			get { return hardwareDevice; }
		}
		public void CreateSocketEndPoint(int port, IPAddress _ipAddress)
		{
			ipAddress = _ipAddress;
			networkEndPoint = new IPEndPoint(ipAddress, port);
		}
		public void CreateAndConnectToSenderSocket(Maestro.EnumDevices _hardwareDevice)
		{
			hardwareDevice = _hardwareDevice;
			ClientSender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			// Receive and Send throw SocketException if nothing completes within one second.
			ClientSender.ReceiveTimeout = 1000; //Set receive timeout 1 sec
			ClientSender.SendTimeout = 1000; //Set send timeout 1 sec
			ClientSender.Connect(networkEndPoint);
		}
		public void DisconnectAndCloseSenderSocket()
		{
			if (ClientSender != null)
			{
			if (ClientSender.Connected)	// Shutdown throws on a socket whose Connect failed
				ClientSender.Shutdown(System.Net.Sockets.SocketShutdown.Both);
			ClientSender.Close();
		}
		}
		public uint serverPasscode { get; set; } //Check what passcode changes do to your connection
		#endregion

        #region Query Status
        /// <summary>
		/// Queries "Int" type status.
		/// </summary>
		/// <param name="status_ID">
		/// <table border="1">
		/// <tr><th colspan="0">Possible enum value for rotator integer statuses:</th></tr>
		/// <tr><td> EnumRotatorStatusID_int.SocketServerInterfaceVersion</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_int.RotatorBoardNumber</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_int.SWRevisionNumber</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_int.TrackTimeout</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_int.MotorStepRatio</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_int.Position</td></tr>
		/// </table>
		/// </param>
		/// <remarks>
		/// <para>
		/// Rotator Status Command. This function return "old" status from last query from
		/// Telescope application. Note: Positive numeric value is true in C#.
		/// </para>
		/// <para>
		/// <u>Socket Server Interface Version</u>
		/// The socket server interface version (Major.Minor.Build.Revision) can be represented by single number in the
		/// format Major*1,000,000 + Minor*10,000 + Build*100+Revision e.g. 1,000,000 for version 1.0.0.0 or 1,020,301 for version 1.2.3.1
		/// </para>
		/// <para>
		/// <u>Current Parked Telescope ID</u>
		/// Return a integer value between 0 - 255
		/// </para>
		/// <para>
		/// <u>Rotator Board Number</u>
		/// A serial number integer value between 100 - 65535 uniquely identifying the particular device.
		/// </para>
		/// <para>
		/// <u>SW Revision Number</u>
		/// Firmware version SW Revision/10.0. eg. 101 = 10.1
		/// </para>
		/// <para>
		/// <u>Track Timeout</u>
		/// The Track Timeout (in seconds) represents the period of time in which the Maestro software must communicate
		/// with the device (telescopes, dome or focuser) to ensure it remains powered on. Once Track Timeout seconds has
		/// passed, the device will switch off its power. Track Timeout ranges from 2-65535s.
		/// </para>
		/// <para>
		/// <u> Motor Step Ratio</u>
		/// The total number of motor steps in one complete motor revolution….
		/// ...This should be used as a divisor across position, setposition and slewposition.
		/// </para>
		/// <para>
		/// <u>Position</u>
		/// Present position of rotator ( in degrees). This is a counts/motor step ratio
		/// </para>
		/// <para><u>Dome Board Number</u></para>
		/// A serial number integer value between 100 - 65535 uniquely identifying the particular device.
		/// </remarks>
		/// <returns>an integer</returns>
		public int QueryStatus_int(EnumTelescopeStatusID_int status_ID)
		{
			return CommonQueryStatus_int((ushort)status_ID);
		}
		public int QueryStatus_int(EnumDomeStatusID_int status_ID)
		{
			return CommonQueryStatus_int((ushort)status_ID);
		}
		public int QueryStatus_int(EnumFocuserStatusID_int status_ID)
		{
			return CommonQueryStatus_int((ushort)status_ID);
		}
		public int QueryStatus_int(EnumRotatorStatusID_int status_ID)
		{
			return CommonQueryStatus_int((ushort)status_ID);
		}
		public  int CommonQueryStatus_int(ushort status_ID)
		{
			byte[] status_bytes = queryPacketHandler(StatusType.ST_int, status_ID);
			return BitConverter.ToInt32(status_bytes, 0);
		}
        /// <summary>
		/// Queries "Bool" type statuses
		/// </summary>
		/// <param name="status_ID">
		/// <table border="1">
		/// <tr><th colspan="0">Possible enum value for rotator boolean statuses:</th></tr>
		/// <tr><td> EnumRotatorStatusID_bool.RotatorFWVersionSupportsFullId</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_bool.RotatorHWHasTemperatureSensor</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_bool.MotorEnabled</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td> EnumRotatorStatusID_bool.BootMode</td></tr>
		/// <tr><td align="center">OR..</td></tr>
		/// <tr><td>EnumRotatorStatusID_bool.LimitStatus</td></tr>
		/// </table>
		/// </param>
		/// <returns>a boolean</returns>
		public bool QueryStatus_bool(EnumTelescopeStatusID_bool status_ID)
		{
			return CommonQueryStatus_bool((ushort)status_ID);
		}
		public bool QueryStatus_bool(EnumDomeStatusID_bool status_ID)
		{
			return CommonQueryStatus_bool((ushort)status_ID);
		}
		public bool QueryStatus_bool(EnumFocuserStatusID_bool status_ID)
		{
			return CommonQueryStatus_bool((ushort)status_ID);
		}
		public bool QueryStatus_bool(EnumRotatorStatusID_bool status_ID)
		{
			return CommonQueryStatus_bool((ushort)status_ID);
		}
		public bool CommonQueryStatus_bool(ushort status_ID)
		{
			byte[] status_bytes = queryPacketHandler(StatusType.ST_bool, status_ID);
				// Any nonzero first byte reads as true.
				return BitConverter.ToBoolean(status_bytes, 0);
		}
		/// <summary>
		/// Queries "String" type status.
		/// </summary>
		/// <returns>a string</returns>
		public string QueryStatus_string(EnumTelescopeStatusID_string status_ID)
		{
			return CommonQueryStatus_string((ushort)status_ID);
		}
		public string CommonQueryStatus_string(ushort status_ID)
		{
			byte[] status_bytes = queryPacketHandler(StatusType.ST_string, status_ID);
			return System.Text.Encoding.UTF8.GetString(status_bytes);
		}
		/// <summary>
		/// Queries "Double" type statuses
		/// </summary>
		/// <returns>a <see langword="double"/></returns>
		public double QueryStatus_double(EnumTelescopeStatusID_double status_ID)
		{
			return CommonQueryStatus_double((ushort)status_ID);
		}
		public double QueryStatus_double(EnumDomeStatusID_double status_ID)
		{
				return CommonQueryStatus_double((ushort)status_ID);
		}
		public double QueryStatus_double(EnumFocuserStatusID_double status_ID)
		{
			return CommonQueryStatus_double((ushort)status_ID);
		}
		public double QueryStatus_double(EnumRotatorStatusID_double status_ID)
		{
			return CommonQueryStatus_double((ushort)status_ID);
		}
		public double CommonQueryStatus_double(ushort status_ID)
		{
			byte[] status_bytes = queryPacketHandler(StatusType.ST_double, status_ID);
			return BitConverter.ToDouble(status_bytes, 0);
		}
        #endregion

		public byte SubmitATCL_Command(string command, byte[] payload, out string reply)
		{
			//Creates a message that will be sent to the server

			reply = String.Empty;

			// Command packet layout: a 19-byte header, a 50-byte null-terminated command field at
			// offsets 19 to 68, a 2-byte payload size at 69, and the payload from offset 71.
			Debug.Assert(3 + 2 + 8 + 6 + 50 + 2 == 71); //Header, maxUserString, payloadSize

			ushort payloadSize;
			if (payload == null)
				payloadSize = 0;
			else
				payloadSize = (ushort)payload.Length;

			ushort packetLen = (ushort)(71 + payloadSize);
			ushort seq_num;
			ushort seq_num_RX;
			byte[] output_packet;

			// The sequence number is taken before the length check, so a rejected command still
			// uses one. The ushort counter wraps from 65535 to 0.
			seq_num = _ATCP_SequenceNum++;
			output_packet = SocketUtil.BuildPacketAndInitHeader(packetLen, PacketTypes.CommandPacket, this.serverPasscode, seq_num, hardwareDevice); //Return an initalized PacketBase containing our message
			// At most 49 characters, leaving room for the terminator in the 50-byte field. Longer
			// commands return 0xA8 without sending anything.
			if (command.Length > 49)
				return 0xA8;

			System.Text.Encoding.UTF8.GetBytes(command).CopyTo(output_packet, 19);

			output_packet[19 + command.Length] = 0; //Null term according to SM-UM-132

			System.BitConverter.GetBytes(payloadSize).CopyTo(output_packet, 69);
			if (payloadSize != 0)
				payload.CopyTo(output_packet, 71);

			byte[] input_packet;
			// Send and receive stay under one lock so each reply pairs with its own request. The
			// lock object is static and shared by every SocketClient.
			lock (_lockObject)
			{
				//synchronous
				SocketUtil.SocketSend(ClientSender, output_packet);
				input_packet = SocketUtil.GetPacketAndParseHeader(ClientSender, out packetLen, out seq_num_RX, hardwareDevice);
			}

			// The NACK check runs first, so a rejection stores the server's message in
			// NACK_Message before any other check can throw.
			checkForNACK(input_packet);

			if (seq_num_RX != seq_num)
				throw new SocketComException(-1879004652);

			if (input_packet[3] != (byte)'@')
				throw new SocketComException(-1879004643);

			if (input_packet[17] != 0xCC) //TYPE_INTERFACE
				throw new SocketComException(-1879004651);

			var replyType = input_packet[18];

			if (replyType == (byte)';') // new ack with reply
			{
				if( input_packet[packetLen - 1] != 0 ) // must be 0 terminated
					throw new SocketComException(-1879004650);

				// The reply text runs from offset 19 to just before the terminating zero. Example:
				// a packetLen of 25 gives 5 characters at offsets 19 to 23.
				reply = System.Text.Encoding.UTF8.GetString(input_packet, 19, packetLen - 19 - 1);
			} 
			else if (replyType == 0x8F || replyType == 0xA5) // ack without reply
				reply = "";
			else
				throw new SocketComException(-1879004642);

			// Every reply character must be printable ASCII, 32 to 126.
			foreach( var c in reply )
				if( c<32 || c>126 ) // all reply characters must be printable
					throw new SocketComException(-1879004649);

			return replyType;
		}
		byte[] queryPacketHandler(StatusType status_type, ushort status_ID)
		{
			byte[] output_packet;

			// 22 bytes: a 19-byte header, the status type at offset 19, and the status ID at
			// offsets 20 to 21 in host byte order.
			ushort packetLen = (19 + 1 + 2);	// header, status type, status ID
			ushort seq_num;
			seq_num = _ATCP_SequenceNum++;
			output_packet = SocketUtil.BuildPacketAndInitHeader(packetLen, PacketTypes.QueryPacket, this.serverPasscode, seq_num, hardwareDevice); //Return an initalized PacketBase containing our message

			output_packet[19] = ((byte)status_type); //statustype
			System.BitConverter.GetBytes(status_ID).CopyTo(output_packet, 20);

			byte[] input_packet;
			ushort seq_num_RX;
			lock (_lockObject)
			{
				SocketUtil.SocketSend(ClientSender, output_packet);

				input_packet = SocketUtil.GetPacketAndParseHeader(ClientSender, out packetLen, out seq_num_RX, hardwareDevice);
			}

			checkForNACK(input_packet);

			if (seq_num_RX != seq_num)
				throw new SocketComException(-1879004652);

			if (input_packet[3] != (byte)'>')
				throw new SocketComException(-1879004648);

			if (input_packet[17] != 0xCC) //TYPE_INTERFACE
				throw new SocketComException(-1879004651);

			// The status value starts at offset 18 of the reply. Example: an int reply of 22 bytes
			// gives statusLen 4.
			int statusLen = packetLen - 18;

			// There is no default case, so other status types pass without a length check.
			switch (status_type)
			{
				case StatusType.ST_int:
					if (statusLen != 4)
						throw new SocketComException(-1879004647);
					break;
				case StatusType.ST_bool:
					if (statusLen != 1)
						throw new SocketComException(-1879004646);
					break;
				case StatusType.ST_string:
					if (statusLen == 0)
						throw new SocketComException(-1879004645);
					break;
				case StatusType.ST_double:
					if (statusLen != 8)
						throw new SocketComException(-1879004644);
					break;
			}

			//return just the status values
			byte[] temp_bytes = new byte[statusLen];
			Array.Copy(input_packet, 18, temp_bytes, 0, statusLen);
			return temp_bytes;
		}

		void checkForNACK(byte[] input_packet)
		{
			if (input_packet[3] == 0x63 )
			{
				// It is a NACK packet!!!!
				int strLen;
				// The NACK text starts at offset 15 and ends at the first zero byte.
				int i = 15;//15 is where the string starts

				//Find the null termination to determine string length
				for (strLen = 0 ; input_packet[i] != 0 ; i++, strLen++);

				// Create string
				this.NACK_Message = System.Text.Encoding.UTF8.GetString(input_packet, 15, strLen);
				
				throw new SocketComException(-1879004641); // *** NACK WAS RECEIVED ***
			}
		}
	}
}
