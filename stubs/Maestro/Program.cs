// Stand-in for the Maestro program: starts the simulated focuser's socket server until Ctrl+C.
// Options: --ratio N (MotorStepRatio), --temperature T, --motor-disabled, --interface-version N.
using System;
using System.Globalization;
using System.Threading;

namespace MaestroStandIn
{
	static class Program
	{
		static int Main(string[] args)
		{
			var server = new MaestroServer();
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--ratio": server.MotorStepRatio = int.Parse(args[++i]); break;
					case "--temperature": server.Temperature = double.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--motor-disabled": server.MotorEnabled = false; break;
					case "--interface-version": server.SocketServerInterfaceVersion = int.Parse(args[++i]); break;
					default:
						Console.Error.WriteLine("Unknown option " + args[i]);
						return 2;
				}
			}

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			server.Start();
			Console.WriteLine("Maestro stand-in listening on port " + server.Port + "; Ctrl+C stops it.");
			stop.WaitOne();
			server.Dispose();
			return 0;
		}
	}
}
