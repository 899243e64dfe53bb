using System;
using System.IO;
using ASCOM;
using SocketCom;

namespace Maestro.ASCOM_CommonMembers
{
	/// <summary>
	/// Joins an ASCOM driver to Maestro's socket server: the connection, ATCL commands and the
	/// translation of socket errors into ASCOM exceptions.
	/// </summary>
	public static class CommonMembers
	{
		/// <summary>
		/// Maestro writes the port of its socket server into this text file.
		/// </summary>
		public static readonly string HostPortFile = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Maestro", "HostPort.txt");

		static SocketClient socketClient;
		static EnumDevices hardwareDevice;

		internal static void InitCommon(SocketClient client, EnumDevices device)
		{
			socketClient = client;
			hardwareDevice = device;
		}

		public static bool IsConnected
		{
			get { return socketClient != null && socketClient.ClientSender != null && socketClient.ClientSender.Connected; }
		}

		public static void CommonConnectedSet(bool value)
		{
			if (value == IsConnected)
				return;

			try
			{
				if (value)
				{
					socketClient.CreateSocketEndPoint(ReadHostPort(), SocketUtil.GetLocalIP_Address());
					socketClient.CreateAndConnectToSenderSocket(hardwareDevice);
				}
				else
					socketClient.DisconnectAndCloseSenderSocket();
			}
			catch (Exception e)
			{
				SocketsExceptionHandler(e, "Connected");
			}
		}

		static int ReadHostPort()
		{
			try
			{
				return int.Parse(File.ReadAllText(HostPortFile).Trim());
			}
			catch
			{
				throw new SocketComException(-1879004653);	// Maestro host port file error
			}
		}

		/// <summary>
		/// Sends an ATCL command and returns Maestro's reply text.
		/// </summary>
		public static string SendATCL_Command(string command)
		{
			string reply;
			if (socketClient.SubmitATCL_Command(command, null, out reply) == 0xA8)
				throw new SocketComException(-1879004662);	// Command string too long
			return reply;
		}

		public static string CommonCommandString(string command)
		{
			try
			{
				return SendATCL_Command(command);
			}
			catch (Exception e)
			{
				SocketsExceptionHandler(e, "CommandString");
			}
			return null;
		}

		/// <summary>
		/// Throws a DriverException that names the caller and the error.
		/// </summary>
		public static void SocketsExceptionHandler(Exception e, string caller)
		{
			string message = e.Message;
			if (e is SocketComException)
			{
				message = SocketErrorStrings.ErrorStrings[e.HResult + 1879004671];
				if (e.HResult == -1879004641)	// NACK: append Maestro's text
					message += socketClient.NACK_Message;
			}
			throw new DriverException(caller + ": " + message);
		}
	}
}
