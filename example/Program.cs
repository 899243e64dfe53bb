// The start of the driver on this machine, which has no COM: it does an ASCOM client's part.
// It registers the driver as COM registration would, creates the Focuser and, for each line
// typed ("Member" or "Member value"), gets or sets that property or calls that method.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using ASCOM.DeviceInterface;
using ASCOM.MaestroFocuser;
using ASCOM.Utilities;

namespace Example
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Focuser.RegisterASCOM(typeof(Focuser));
			PrintChooser();

			var focuser = new Focuser();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(new[] { ' ' }, 2);
				if (words[0].Length == 0)
					continue;
				try
				{
					Console.WriteLine(words[0] + ": " + Run(focuser, words[0], words.Length > 1 ? words[1] : null));
				}
				catch (Exception e)
				{
					if (e is TargetInvocationException)
						e = e.InnerException;
					Console.WriteLine(words[0] + ": " + e.GetType().Name + ": " + e.Message);
				}
			}

			focuser.Dispose();
			Focuser.UnregisterASCOM(typeof(Focuser));
			PrintChooser();
		}

		static void PrintChooser()
		{
			using (var profile = new Profile())
			{
				Console.WriteLine("Chooser, Focuser drivers: " + profile.RegisteredDevices("Focuser").Count);
				foreach (var driver in profile.RegisteredDevices("Focuser"))
					Console.WriteLine("  " + driver.Key + " - " + driver.Value);
			}
		}

		static string Run(IFocuserV3 focuser, string member, string value)
		{
			PropertyInfo property = typeof(IFocuserV3).GetProperty(member);
			if (property != null)
			{
				if (value == null)
					return Show(property.GetValue(focuser));
				property.SetValue(focuser, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
				return "set to " + value;
			}

			MethodInfo method = typeof(IFocuserV3).GetMethod(member);
			if (method == null)
				return "no such member";
			// The value goes to the first parameter; the others (raw) keep their defaults.
			ParameterInfo[] parameters = method.GetParameters();
			object[] arguments = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				if (i == 0 && value != null)
					arguments[i] = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				else if (type.IsValueType)
					arguments[i] = Activator.CreateInstance(type);
			}
			object result = method.Invoke(focuser, arguments);
			return method.ReturnType == typeof(void) ? "done" : Show(result);
		}

		static string Show(object value)
		{
			if (value is ArrayList)
				return "[" + string.Join(", ", ((ArrayList)value).ToArray()) + "]";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
