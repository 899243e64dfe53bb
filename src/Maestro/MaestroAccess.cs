namespace Maestro
{
	#region Common Definitions
    /// <summary>
    /// Hardware IDs sent in byte 12 of each packet; each value is the device's index in EnumDeviceNames.
    /// </summary>
    public enum EnumDevices { Focuser = 5 }
    public struct EnumPolarityNames
    {
        public static string[] Name = { "Positive", "Negative" };
    }
    public struct EnumDeviceNames
    {
        /// <summary>
        /// Index 0 is empty, so the names start at index 1.
        /// </summary>
        public static string[] Name = { "", "Maestro", "Telescope", "Dome", "Rotator", "Focuser", "FilterWheel" };
    }
    public struct EnumUnitFormatNames
    {
        public static string[] Name = { "Imperial", "Metric" };
    }
	#endregion
}
