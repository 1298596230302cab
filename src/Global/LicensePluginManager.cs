/*
 * Drives a license check through a native plugin and turns its outcome into a LicensedEvent or
 * LicenseDeniedEvent sent through ControlNode. Initialize loads the public exponent and modulus,
 * builds the cipher for stored values, reads the persisted retry count and last-success time, arms
 * a timeout and calls Init. The "init" callback stores the native version code and starts a check
 * with a random nonce. HandleServerResponse checks the signature and the nonce, package, version
 * and user fields before mapping the code to a LicenseState. ApplyLicenseState grants Retry
 * outcomes while retries and the validity window last.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

using App.Ipc;
using AppCore;


public class LicensePluginManager : PluginManager
{
    public enum LicenseState
    {
        Licensed			= 0,
        NotLicensed			= 1,
        Retry				= 2,
    };

    public enum ServerResponseCode
    {
        Success				= 0,
        NotLicensedCode		= 1,
        LicensedOk			= 2,
        AppNotManaged		= 3,
        ServerError			= 4,
        OverQuota			= 5,
        ServerUnreachable	= 257,
        InvalidPackage		= 258,
        UserMismatch		= 259,
    };

    protected class LicenseResponse
    {
        public LicensePluginManager.ServerResponseCode Code;
        public int				Nonce;
        public long				Timestamp;
        public string			PackageName;
        public string			VersionCode;
        public string			UserId;
        public string			Extra;
    }

    public class LicensedEvent
    {
        public LicensedEvent()
        {

        }
    }

    public class LicenseDeniedEvent
    {
        public bool Retryable;

        public LicenseDeniedEvent()
        {
        }
    }

    /// <summary>
    /// Retry outcomes grant access only while retryCount is below this; NotLicensed sets the count
    /// to it.
    /// </summary>
    private const int				kMaxRetries = 10;
    /// <summary>
    /// Seconds before OnCheckTimeout turns an unanswered check into a Retry outcome.
    /// </summary>
    private const double			TimeUntilRetry = 30.0;
	/// <summary>
	/// Hours after the last Licensed outcome during which Retry outcomes still grant access.
	/// </summary>
	private const int				LocalLoginValidity = 52;

    private const string			kRetryCountKey = "licenseMaxRetries";
    private const string			kTimestampKey = "licenseTimestamp";

    /// <summary>
    /// Set by BeginLicenseCheck and cleared by LogResult and DenyLicense; while it is set, further
    /// check requests are ignored.
    /// </summary>
    private bool					isChecking = false;
    private bool					isInitialized = false;
    private byte[]					exponent;
    private byte[]					modulus;
    private LicenseState			licenseCheckState;
    /// <summary>
    /// Time of the last Licensed outcome. Initialize starts it exactly LocalLoginValidity hours
    /// back, so with no stored value the validity test in ApplyLicenseState already fails.
    /// </summary>
    private DateTime				timestamp;
    /// <summary>
    /// Nonce sent with CheckLicense; a signed response must echo it.
    /// </summary>
    private int						checkNonce;
    private string					apkPackageName;
    private RandomNumberGenerator	random;
    private int						retryCount;

    private Scheduler				timer;
    private SymmetricCipher			saltCipher;
    private string					cipherKey;
    /// <summary>
    /// Filled by the init callback; signed responses must carry the same version code.
    /// </summary>
    private string					nativePackageVersion;

    protected override string PluginName { get { return "LicenseForwarder"; } }

    public LicensePluginManager()
    {
        this.random					= RandomNumberGenerator.Create();
        this.timer					= new Scheduler();
    }

    public override void Tick()
    {
        base.Tick();

        this.timer.Update();
    }

    /// <summary>
    /// Messages are ';'-separated: "init;&lt;version&gt;", "data;&lt;code&gt;;&lt;signed
    /// data&gt;;&lt;signature&gt;" or "error"; any other first part is ignored.
    /// </summary>
    protected void Callback(string message)
    {
        // Check if message is also sent as parameter.
        if (!string.IsNullOrEmpty(message))
        {
            this.callbackParts = message.Split(new char[] { ';' });
        }

        if (this.callbackParts != null && this.callbackParts.Length > 0)
        {
            switch (this.callbackParts[0])
            {
                case "init":
                    {
                        GameLog.Log(LogCat.PLUGINS, "got init callback, performing license check");

                        this.nativePackageVersion	= this.callbackParts[1];

                        this.isInitialized			= true;

                        // The first real check starts here, once the native version is known,
                        // since signed responses are compared against it.
                        this.BeginLicenseCheck(false);
                    }
                    break;
                case "data":
                    {
                        int checkResult;
                        // An unparsable code stays 0, which is Success, so the message still has
                        // to pass signature verification.
                        int.TryParse(this.callbackParts[1], out checkResult);

                        this.HandleServerResponse((LicensePluginManager.ServerResponseCode) checkResult, this.callbackParts[2], this.callbackParts[3]);
                    }
                    break;
                case "error":
                    {
                        this.ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
                    }
                    break;
                default:
                    break;
            }
        }
        else
        {
            GameLog.LogWarning(LogCat.PLUGINS, "empty callback");
        }
    }

    /// <summary>
    /// In the editor the check is skipped and Licensed is applied at once. Otherwise the timeout is
    /// armed before the native call; every outcome of ApplyLicenseState ends in LogResult or
    /// DenyLicense, which cancel it.
    /// </summary>
    public void BeginLicenseCheck(bool inEditor)
    {
        if (inEditor)
        {
            GameLog.Log(LogCat.PLUGINS, "application in editor mode, license check overridden");

            this.ApplyLicenseState(LicensePluginManager.LicenseState.Licensed);
            return;
        }

        if (this.isChecking)
        {
            GameLog.Log(LogCat.PLUGINS, "License check in progress");
            return;
        }

        this.isChecking = true;
        this.timer.ScheduleSeconds(this.OnCheckTimeout, TimeUntilRetry);

        if (this.isInitialized)
        {
            byte[] nonceBytes = new byte[4];
            this.random.GetBytes(nonceBytes);
            // Clearing the sign bit keeps the nonce in 0..int.MaxValue, so its decimal text has no
            // minus sign; random bytes that read as -5 give 2147483643.
            this.checkNonce = BitConverter.ToInt32(nonceBytes, 0) & int.MaxValue;
            this.Call("CheckLicense", this.checkNonce.ToString());
        }
        else
        {
            GameLog.LogError(LogCat.PLUGINS, "error, LicenseManager not yet initialized");
            this.ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
        }
    }

    /// <summary>
    /// Expects the decoded key to hold a 256-byte modulus starting at offset 33 and to end with a
    /// 3-byte exponent; for a 294-byte key the modulus is bytes 33 to 288 and the exponent is bytes
    /// 291 to 293.
    /// </summary>
    protected void LoadKeyMaterial(string publicKeyData)
    {
        byte[] decodedKey;
        try
        {
            decodedKey = System.Convert.FromBase64String(publicKeyData);
        }
        catch (System.FormatException)
        {
            // not a key (the placeholder): key material that verifies no signature, so the check still runs and denies
            GameLog.LogError(LogCat.PLUGINS, "license public key is not base64: no response can verify");
            decodedKey = new byte[33 + 256 + 3];
            decodedKey[33] = 0xff; // a 2048-bit modulus with exponent 0: every signature turns into 1, no digest
        }

        this.modulus = new byte[256];
        this.exponent = new byte[3];

        for (int i = 0; i < 256; i++)
        {
            this.modulus[i] = decodedKey[i + 33];
        }

        for (int i = 0; i < this.exponent.Length; i++)
        {
            this.exponent[i] = decodedKey[decodedKey.Length - this.exponent.Length + i];
        }
    }

    /// <summary>
    /// Every verification failure and every unexpected code lands here and is treated as Retry, so
    /// access is still granted while retries and the validity window last.
    /// </summary>
    protected new void HasResult()
    {
        this.ApplyLicenseState(LicenseState.Retry);
    }

    protected void ApplyLicenseState(LicenseState response)
    {
        switch (response)
        {
            case LicensePluginManager.LicenseState.Licensed:
                {
                    // A success resets retries to 0 and stores the current time; the LicensedEvent
                    // is sent even when the state was already Licensed.
                    this.SaveRetriesLeft(0);

                    this.UpdateTimestamp();
                    if (this.licenseCheckState != LicensePluginManager.LicenseState.Licensed)
                    {
                        GameLog.Log(LogCat.PLUGINS, "sending 'licensed' upon server response 'licensed'");
                        this.licenseCheckState = LicensePluginManager.LicenseState.Licensed;
                    }

                    this.LogResult();
                }
                break;
            case LicensePluginManager.LicenseState.Retry:
                {
                    // Example: retryCount 3 and a success 10 hours ago grant access and store 4;
                    // at 10 retries, or after 52 hours, the outcome becomes a retryable denial.
                    if (this.retryCount < LicensePluginManager.kMaxRetries && this.timestamp.AddHours(LocalLoginValidity) > DateTime.UtcNow)
                    {
                        this.SaveRetriesLeft(this.retryCount + 1);
                        if (this.licenseCheckState != LicensePluginManager.LicenseState.Licensed)
                        {
                            GameLog.Log(LogCat.PLUGINS, "sending 'licensed' upon server response 'retry'");
                            this.licenseCheckState = LicensePluginManager.LicenseState.Licensed;
                        }

                        this.LogResult();
                    }
                    else
                    {
                        GameLog.Log(LogCat.PLUGINS, "sending 'not licensed' upon server response 'retry', because retries are used up");
                        this.licenseCheckState = LicensePluginManager.LicenseState.NotLicensed;
                        this.DenyLicense(/* retry */ true);
                    }
                }
                break;
            case LicensePluginManager.LicenseState.NotLicensed:
                {
                    this.licenseCheckState = LicensePluginManager.LicenseState.NotLicensed;

                    // Setting the count to the maximum makes later Retry outcomes deny until a
                    // Licensed outcome resets it.
                    SaveRetriesLeft(LicensePluginManager.kMaxRetries);
                    GameLog.Log(LogCat.PLUGINS, "sending 'not licensed' upon server response 'not licensed'");

                    this.DenyLicense(/* retry */ false);
                }
                break;
            // Only reached by a value cast from outside the three states.
            default:
                GameLog.LogError(LogCat.PLUGINS, "invalid license response " + response);
                this.DenyLicense(/* retry */ true);
                break;
        }
    }

    /// <summary>
    /// Two lowercase hex digits per byte, concatenated with no separators.
    /// </summary>
    protected void LogBytes(byte[] bytes)
    {
        string result = string.Empty;
        foreach (byte current in bytes)
        {
            result += LicensePluginManager.ToHex(current);
        }

        GameLog.Log(result);
    }

    /// <summary>
    /// Order matters. Defaults are set before the stored values are read, so a missing or
    /// undecodable value leaves retries at the maximum and the timestamp expired. The cipher must
    /// also exist before ReadRetryCount and ReadTimestamp decrypt.
    /// </summary>
    public void Initialize(string androidPluginPackageName, string key, string publicKeyData)
    {
        this.apkPackageName = androidPluginPackageName;
        this.checkNonce = 0;
        this.nativePackageVersion = string.Empty;

        this.cipherKey = key;

        this.LoadKeyMaterial(publicKeyData);
        this.saltCipher = new SymmetricCipher(Encoding.ASCII.GetBytes(this.cipherKey));
        this.retryCount = LicensePluginManager.kMaxRetries;
        this.timestamp = DateTime.UtcNow.AddHours(-LicensePluginManager.LocalLoginValidity);

        // In the editor, stored values and the native plugin are skipped and the check is granted
        // directly.
        if (UnityEngine.Application.isEditor)
        {
            this.isInitialized = true;
            this.BeginLicenseCheck(true);

            return;
        }

        this.ReadRetryCount();
        this.ReadTimestamp();

        GameLog.Log(LogCat.PLUGINS, "initializing " + retryCount + ", " + timestamp);
        // Covers the case where the native init callback never arrives.
        this.timer.ScheduleSeconds(this.OnCheckTimeout, LicensePluginManager.TimeUntilRetry);

        this.Call("Init", androidPluginPackageName);
    }

    /// <summary>
    /// Expects "code|nonce|package|version|user|timestamp", optionally followed by ":extra". Fields
    /// after the sixth are ignored, and numbers that fail to parse become 0.
    /// </summary>
    protected LicenseResponse ParseResponse(string strResponse)
    {
        string[] fields = strResponse.Split(new char[] { ':' });
        if (fields.Length == 0)
        {
            GameLog.LogError("blank response");
            return null;
        }

        string[] mainFields = fields[0].Split(new char[] { '|' });
        if (mainFields.Length < 6)
        {
            GameLog.LogError("wrong number of fields in response data");
            return null;
        }

        LicensePluginManager.LicenseResponse current = new LicensePluginManager.LicenseResponse();
        int intResponseCode;
        int.TryParse(mainFields[0], out intResponseCode);
        current.Code = (LicensePluginManager.ServerResponseCode) intResponseCode;
        int.TryParse(mainFields[1], out current.Nonce);
        current.PackageName = mainFields[2];
        current.VersionCode = mainFields[3];
        current.UserId = mainFields[4];
        long.TryParse(mainFields[5], out current.Timestamp);

        // Extra is kept only when the text holds exactly one ':'.
        if (fields.Length == 2)
        {
            current.Extra = fields[1];
        }

        return current;
    }

    /// <summary>
    /// Ends the check on the granted side: it sends LicensedEvent, releases isChecking and cancels
    /// the pending timeout.
    /// </summary>
    protected new void LogResult()
    {
        LicensePluginManager.LicensedEvent message = new LicensePluginManager.LicensedEvent();
        ControlNode.SendMessage(message, true);
        this.isChecking = false;
        this.timer.ClearAll();
    }

    /// <summary>
    /// Works like LogResult but sends a LicenseDeniedEvent that carries the retry flag.
    /// </summary>
    protected void DenyLicense(bool retry = true)
    {
        LicensePluginManager.LicenseDeniedEvent message = new LicensePluginManager.LicenseDeniedEvent();
        message.Retryable = retry;
        ControlNode.SendMessage(message, true);
        this.isChecking = false;
        this.timer.ClearAll();
    }

    /// <summary>
    /// Persists first, then updates the field; Initialize reads the stored value back on the next
    /// run.
    /// </summary>
    protected void SaveRetriesLeft(int retryCount)
    {
        this.WriteEncryptedPref(LicensePluginManager.kRetryCountKey, retryCount.ToString());
        this.retryCount = retryCount;
    }

    /// <summary>
    /// The timer is cleared before Retry is applied, and Retry clears it again through LogResult or
    /// DenyLicense.
    /// </summary>
    public void OnCheckTimeout()
    {
        GameLog.Log(LogCat.PLUGINS, "license check timeout");

        this.timer.ClearAll();

        this.ApplyLicenseState(LicenseState.Retry);
    }

    /// <summary>
    /// Only codes 0, 1 and 2 come with signed data and are checked, and any failed check goes to
    /// HasResult. Other codes are acted on from the reported code alone.
    /// </summary>
    protected void HandleServerResponse(ServerResponseCode responseCode, string dataString, string signatureSign)
    {
        if (responseCode == ServerResponseCode.Success || responseCode == ServerResponseCode.NotLicensedCode || responseCode == ServerResponseCode.LicensedOk)
        {
            bool signatureIsValid = this.VerifySignature(dataString, signatureSign);
            if (!signatureIsValid)
            {
                GameLog.LogError("could not verify signed data");
                this.HasResult();
                return;
            }

            LicenseResponse current = this.ParseResponse(dataString);
            if (current == null)
            {
                GameLog.LogError("could not parse response");
                this.HasResult();
                return;
            }

            // Ties the unsigned reported code to the signed one, so a changed code sent with valid
            // data is rejected.
            if (current.Code != responseCode)
            {
                GameLog.LogError("response codes do not match, " + current.Code + " != " + responseCode);
                this.HasResult();
                return;
            }

            if (current.Nonce != this.checkNonce)
            {
                GameLog.LogError("nonce does not match");
                this.HasResult();
                return;
            }

            if (!current.PackageName.Equals(this.apkPackageName))
            {
                GameLog.LogError("package name does not match");
                this.HasResult();
                return;
            }

            if (!current.VersionCode.Equals(this.nativePackageVersion))
            {
                GameLog.LogError("version codes do not match, " + current.VersionCode + " != " + this.nativePackageVersion);
                this.HasResult();
                return;
            }

            if (string.IsNullOrEmpty(current.UserId))
            {
                GameLog.LogError("user identifier is empty");
                this.HasResult();
                return;
            }
        }

        switch (responseCode)
        {
            case ServerResponseCode.Success:
            case ServerResponseCode.LicensedOk:
                GameLog.Log("licensed");
                this.ApplyLicenseState(LicensePluginManager.LicenseState.Licensed);
                break;
            case ServerResponseCode.NotLicensedCode:
                GameLog.Log("not licensed");
                this.ApplyLicenseState(LicensePluginManager.LicenseState.NotLicensed);
                break;
            case ServerResponseCode.ServerUnreachable:
                GameLog.LogError("error contacting licensing server");
                this.ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
                break;
            case ServerResponseCode.ServerError:
                GameLog.LogError("an error has occured on the licensing server");
                this.ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
                break;
            case ServerResponseCode.OverQuota:
                GameLog.LogError("licensing server is refusing to talk to this device, over quota");
                this.ApplyLicenseState(LicensePluginManager.LicenseState.Retry);
                break;
            // These codes, like any unknown one, go to the Retry path rather than to an outright
            // denial.
            case ServerResponseCode.InvalidPackage:
                GameLog.LogError("invalid package name");
                this.HasResult();
                break;
            case ServerResponseCode.UserMismatch:
                GameLog.LogError("user identifier not matching");
                this.HasResult();
                break;
            case ServerResponseCode.AppNotManaged:
                GameLog.LogError("application is not market managed");
                this.HasResult();
                break;
            default:
                GameLog.LogError("unknown response code for license check");
                this.HasResult();
                break;
        }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the data, raises the signature to the public exponent modulo the
    /// modulus, and requires the hash to equal the trailing bytes of the result. For a 32-byte hash
    /// and a 256-byte output, that means bytes 224 to 255.
    /// </summary>
    protected bool VerifySignature(string signedData, string signature)
    {
        ContentHasher hashGenerator = new ContentHasher();
        byte[] msgBytes = Encoding.UTF8.GetBytes(signedData);
        byte[] hashData = hashGenerator.ComputeHash(msgBytes);

        byte[] signatureBytes = System.Convert.FromBase64String(signature);
        BlockDecryptor verifier = new BlockDecryptor(new BigNumber(this.exponent), new BigNumber(this.modulus), false);
        byte[] signatureBytesDecrypt = new byte[verifier.GetOutputSize()];
        verifier.ProcessBlock(signatureBytes, 0, signatureBytesDecrypt, 0);

        bool result = true;
        for (int i = 0; i < hashData.Length; i++)
        {
            result = result && (hashData[i] == signatureBytesDecrypt[signatureBytesDecrypt.Length - hashData.Length + i]);
        }

        return result;
    }

    /// <summary>
    /// Reverses WriteEncryptedPref: Base64, then decrypt, then UTF-8. A missing key, an empty value
    /// or any decoding exception gives an empty string, which the callers' TryParse rejects so
    /// their defaults stand.
    /// </summary>
    private string ReadEncryptedPref(string key)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            GameLog.Log("readEncryptedPref, key " + key + " not found");
            return string.Empty;
        }

        string result;
        string str = PlayerPrefs.GetString(key, string.Empty);
        if (string.IsNullOrEmpty(str))
        {
            GameLog.Log("readEncryptedPref (" + key + "): value is empty");
            return string.Empty;
        }

        try
        {
            byte[] arrBytes = System.Convert.FromBase64String(str);
            byte[] decrypted = this.saltCipher.Decrypt(arrBytes, 0);
            string s = Encoding.UTF8.GetString(decrypted);
            result = s;
        }
        catch (Exception)
        {
            GameLog.Log("readEncryptedPref (" + key + "): decoding error");

            result = string.Empty;
        }

        return result;
    }

    private void ReadRetryCount()
    {
        string s = this.ReadEncryptedPref(LicensePluginManager.kRetryCountKey);
        int num;
        if (int.TryParse(s, out num))
        {
            this.retryCount = num;
        }
    }

    private void ReadTimestamp()
    {
        string s = this.ReadEncryptedPref(LicensePluginManager.kTimestampKey);
        DateTime datetime;
        if (DateTime.TryParse(s, out datetime))
        {
            this.timestamp = datetime;
        }
    }

    /// <summary>
    /// Deletes the key, stores the encrypted Base64 text and reads it back; a mismatch is only
    /// logged and is not retried.
    /// </summary>
    private void WriteEncryptedPref(string key, string value)
    {
        PlayerPrefs.DeleteKey(key);
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        byte[] arrBytes = this.saltCipher.Encrypt(bytes, 0);
        string text = System.Convert.ToBase64String(arrBytes);
        PlayerPrefs.SetString(key, text);
        if (!PlayerPrefs.GetString(key).Equals(text))
        {
            GameLog.LogError("error, could not write player prefs value for " + key);
        }
    }

    private void UpdateTimestamp()
    {
        this.timestamp = DateTime.UtcNow;
        // Stored as DateTime.ToString text and read back with DateTime.TryParse, both using the
        // current culture.
        this.WriteEncryptedPref(LicensePluginManager.kTimestampKey, this.timestamp.ToString());
    }

    private static string ToHex(byte value)
    {
        return value.ToString("x2");
    }
}
