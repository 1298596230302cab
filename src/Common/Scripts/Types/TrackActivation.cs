/*
 * Holds the server-supplied schedule of track activations and turns it from an encoded attribute
 * into objects. Each XmlTrackActivatorEntry describes one activation with millisecond timestamps,
 * and XmlTrackActivator wraps the array. XmlTrackActivatorContainer keeps the encoded text as an
 * XML attribute and caches the decoded result in mXml. It decodes lazily in GetDecoded or at once
 * in UpdateXml, which also saves the user config so the new text persists.
 */
using UnityEngine;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile.ContentTools;



public class XmlTrackActivatorEntry
{
    public int Id;

    public int RaceClass;

    public int TrackId;

    public int WeatherId;

    public bool Enabled;

    public long StartTime;

    public long EndTime;

    public bool IsQualifier;

    public int QualificationThreshold;

    /// <summary>
    /// Timestamps count milliseconds from this epoch; a StartTime of 86,400,000 is one day after
    /// it. The DateTime has unspecified kind, so ToLocalTime treats the result as UTC.
    /// </summary>
    private System.DateTime epoch = new System.DateTime(1970,1,1,0,0,0,0);

    public bool IsEnabled
    {
        get {
            // When the GameLog.A check on DebugFlags.pN passes, every entry reads as enabled
            // regardless of Enabled.
            if (AppCore.GameLog.A(Audio.DebugFlags.pN))
            {
                return true;
            }
            return Enabled;
        }
    }

    [XmlIgnore]
    public System.DateTime LocalStartDate
    {
        get {
            return epoch.AddMilliseconds(StartTime).ToLocalTime();
        }
    }

    [XmlIgnore]
    public System.DateTime LocalEndDate
    {
        get {
            return epoch.AddMilliseconds(EndTime).ToLocalTime();
        }
    }
}

public class XmlTrackActivator
{
    [XmlArray]
    public XmlTrackActivatorEntry[] Tracks;
}

namespace Magic.Game.Common.User
{
    public class XmlTrackActivatorContainer
    {
        [XmlAttribute]
        public string Encoded;

        [XmlIgnore]
        public static bool UseLocalXml;

        private XmlTrackActivator mXml;

        private AppCore.BigNumber mExp = new AppCore.BigNumber("65537",10);

        private AppCore.BigNumber mMod = new AppCore.BigNumber("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283",10);

        public bool HasXml
        {
            get {
                return mXml!=null;
            }
        }

        public XmlTrackActivator GetDecoded ()
        {
            // Decodes on the first call only; later calls return the cached object until UpdateXml
            // replaces it.
            return (mXml != null) ? mXml : (mXml = Decode ());
        }

        public bool UpdateXml (string encodedNew)
        {
            if (Encoded != encodedNew)
            {
                AppCore.GameLog.A(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");
                // Encoded must be assigned before Decode, which reads it; if decoding throws, the
                // save below is skipped.
                Encoded = encodedNew;
                mXml = Decode ();
                State.GetState<App.Menus.UserConfigState>().Save();
                return true;
            }
            return false;
        }

        private XmlTrackActivator Decode ()
        {
            // The local asset file is used only when the GameLog.A check on DebugFlags.pj passes
            // and UseLocalXml is set.
            if (  AppCore.GameLog.A(Audio.DebugFlags.pj) && UseLocalXml )
            {
                return XmlTools.LoadXml<XmlTrackActivator>("Assets/Resources/activetracks.xml");
            }
            else
            {
                AppCore.BlockDecryptor decryptor = new AppCore.BlockDecryptor(mExp, mMod);
                string decoded = string.Empty;
                // Encoded is a comma-separated list of Base64 blocks. Each is decrypted with the
                // exponent and modulus above, and the texts are joined before a single XML parse.
                string[] blocks = Encoded.Split(',');
                foreach (string block in blocks)
                {
                    byte[] encrypted = System.Convert.FromBase64String(block);
                    AppCore.GameLog.A(encrypted.Length == decryptor.a(), "wrong size, rsa length = " + encrypted.Length + " public key block size: " + decryptor.a());
                    byte[] decrypted = new byte[decryptor.A() + 1];
                    decryptor.a(encrypted, 0, decrypted, 0);
                    byte[] payload = null;
                    int payloadIndex = 0;
                    // The payload is every byte after a zero byte, up to but not including the
                    // final byte. Example: an 8-byte buffer with a zero at index 2 allocates 4
                    // bytes at i = 3 and copies indices 3 to 6. With no zero byte, payload stays
                    // null and GetString throws.
                    for (int i = 0; i < decrypted.Length - 1; i++)
                    {
                        if (((i > 0) && (decrypted[i - 1] == 0)))
                        {
                            payload = new byte[decrypted.Length - 1 - i];
                        }
                        if (payload != null)
                        {
                            payload[payloadIndex++] = decrypted[i];
                        }
                    }
                    string text = System.Text.Encoding.UTF8.GetString(payload);
                    decoded += text;
                }
                return (XmlTrackActivator) XmlTools.LoadXmlFromString(decoded);            
            }
        }
    }
}
