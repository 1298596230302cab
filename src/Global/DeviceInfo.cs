using UnityEngine;

// What the game tells of the device: its model, name, processor and processor frequency.
public static class DeviceInfo
{
	public static string GetDeviceModel()
	{
		return SystemInfo.deviceModel;
	}

	public static string GetDeviceName()
	{
		return SystemInfo.deviceName;
	}

	public static string GetProcessorType()
	{
		return SystemInfo.processorType;
	}

	// the processor frequency in MHz; empty when unknown
	public static string GetProcessorFrequency()
	{
		// Zero gives an empty string rather than "0".
		return SystemInfo.processorFrequency > 0 ? SystemInfo.processorFrequency.ToString() : string.Empty;
	}
}
