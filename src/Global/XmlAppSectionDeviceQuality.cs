using System;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Global quality specifier for any device that is supported by this app.
/// All devices must be covered in an ideal scenario as you might need to perform actions such as:
/// DoActions based on different quality settings, set screen resolutions, hide or show features based on quality values.
/// If a device is not specified in any list, then it will be considered as the minimum quality that has been specified.
/// </summary>
[XmlType("AppSectionDeviceQuality")]
public class XmlAppSectionDeviceQuality : XmlSection
{
	//Single devices definitions have highest priority over the Specs collection
	[XmlArray]
	public XmlAppQualityByDevice[] Devices;

	//Spec/Hardware definition have high priority over generic quality definition
	//User for unspecified mobile devices (most android and a lot of other devices)
	[XmlArray]
	public XmlAppQualityBySpecs[] Specs;

	public XmlAppQuality GetQualityByDevice(string model)
	{
		// Models are compared without regard to case. Null when no device matches.
		model = model.ToLower();
		return Devices.Where(x => x.Model.ToLower().Equals(model)).Select(x => x.Quality).FirstOrDefault();
	}

	public XmlAppQuality GetQualityBySpecs(string cpu, int cpufreq, int width, int height)
	{
		// Pixel counts are compared: a 1280x720 spec (921,600) fits a 1920x1080 display
		// (2,073,600).
		int displayRes = width * height;
		XmlAppQuality p = null;
		foreach (var spec in Specs)
		{
			int specDisplayRes = spec.Width * spec.Height;

			//Try to match first CPU architecture (if any)
			if (!string.IsNullOrEmpty(spec.Cpu) && spec.Cpu.Equals(cpu) && specDisplayRes <= displayRes)
            {
                // Among specs with the same CPU name (case-sensitive) and no more pixels than the
                // display, the lowest Level wins.
                if (p == null || spec.Quality.Level < p.Level)
                {
                    p = spec.Quality;
                }
            }

			//Fallback on spec matched by CPU frequency instead (less accurate)
			else if (spec.CpuFreq > 0 && cpufreq > 0)
			{
				// Also reached by a spec whose CPU name did not match. Among specs with a
				// frequency strictly below the device's, the highest Level wins. A zero frequency
				// on either side skips the spec.
				if (spec.CpuFreq < cpufreq)
				{
					if (p == null || spec.Quality.Level > p.Level)
					{
						p = spec.Quality;
					}
				}
			}
		}
		// Null when no spec matched.
		return p;
	}
}

/// <summary>
/// A single quality rule for a specified device
/// </summary>
[XmlType("Quality")]
public class XmlAppQuality
{
	//Numeric definition of the quality (pushing this value above 1000 is not advisable)
    [XmlAttribute]
    public int Level;

    //FPS limitation on target API, value is only considered if greater-equal than zero
    [XmlAttribute]
    public int FpsLimit = -1;
}

/// <summary>
/// A single quality rule for a single device
/// </summary>
[XmlType("Device")]
public class XmlAppQualityByDevice
{
	//The model string refers to SystemInfo.deviceModel
	[XmlAttribute]
	public string Model;

	//Quality specifier
	public XmlAppQuality Quality;
}

/// <summary>
/// A single quality rule based on the characteristics of the device
/// They are generic specifications matching a whole category of devices
/// </summary>
[XmlType("Spec")]
public class XmlAppQualityBySpecs
{
	/// Match specific cpu
	//

	[XmlAttribute]
	public string Cpu;

	/// Match specific gpu
	//
	// Gpu string reference to SystemInfo.graphicsDeviceName (null or empty strings will not match anything)
	//

	[XmlAttribute]
	public string Gfx;

	/// Match values greater-equal or lower-equal to the value (see Gpu and Cpu for specific devices, when omitted these values are ignored by the match algorithm)
	//

	[XmlAttribute]
	public int Width;
	[XmlAttribute]
	public int Height;
	[XmlAttribute]
	public int CpuFreq;

	//Quality specifier, all spec members are mutually exclusive so you should only use Width and Height or Cpu or Gfx whenever possible
	public XmlAppQuality Quality;
}
