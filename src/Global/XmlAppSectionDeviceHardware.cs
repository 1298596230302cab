using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// See <see cref="XmlHardwareDevice"/> for more info
/// Device info is looked up through the engine model string name.
/// Those strings can be retrieved with SystemInfo.deviceModel.
/// </summary>
[XmlType("AppSectionDeviceHardware")]
public class XmlAppSectionDeviceHardware : XmlSection
{
	[XmlArray]
	public XmlHardwareDevice[] Devices;

	public XmlHardwareDevice GetDevice(string model)
	{
		// Both sides are lowercased with the current culture, so the match ignores case. The first
		// match wins, and null is returned when no device has the model.
		model = model.ToLower();
		return Devices.Where(x => x.Model.ToLower().Equals(model)).FirstOrDefault();
	}
}

/// <summary>
/// The model string references to SystemInfo.deviceModel revealing the hw model of the device.
/// </summary>
[XmlType("Device")]
public class XmlHardwareDevice
{
	[XmlAttribute]
	public string Model;

	[XmlAttribute]
	public float Diagonal;
}
