using UnityEngine;

// What the game tells of the device: its model, name, processor and processor frequency.
public static class DeviceInfo
{
	public static string b()
	{
		return SystemInfo.deviceModel;
	}

	public static string C()
	{
		return SystemInfo.deviceName;
	}

	public static string A()
	{
		return SystemInfo.processorType;
	}

	// the processor frequency in MHz; empty when unknown
	public static string a()
	{
		return SystemInfo.processorFrequency > 0 ? SystemInfo.processorFrequency.ToString() : string.Empty;
	}
}
