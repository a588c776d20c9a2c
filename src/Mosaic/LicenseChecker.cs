/*
 * Decides the license standing of this install on the local machine. It stores and reloads a
 * registration code in a file under the local application-data folder. A code is verified by
 * removing whitespace, cutting out the block between fixed begin and end markers, decrypting it
 * with the embedded public key, and checking that the plaintext starts with one of four edition
 * prefixes. The trial clock is the creation time of an empty flag file, counted against 90 days.
 * CheckOnline and CheckPiracy ask a remote service for a one-character verdict, cache the last
 * verdict and its time in PersistentStore, and fall back to that cache when the request fails.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Mosaic
{
    class LicenseChecker
    {
        /// <summary>
        /// Base64 public key that decryptRegCode hands to PublicKeyFactory.
        /// </summary>
        private const String RSA_KEY = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCVMR6MX54wZv5ISsp3zdxMgsGtOU7Uy00oqeZPTlJglJXpaLbyjos5EppQUTIS6tdWWhtAzRJlksvyWj/bi1bs0VYSnCkCAuL8EZPqm87u5xVKmpj2dKykJBcjd7zlGm9RzpJvaaJWGf6vjrObd+ItxuxBypOVhBGQCqGKTIaGjQIDAQAB";
        /// <summary>
        /// The code block runs from the first begin marker to the last end marker, and both markers
        /// stay in the string returned by extractAndValidateCode.
        /// </summary>
        private const String REG_CODE_BEGIN_MARKER = "34bd";
        private const String REG_CODE_END_MARKER = "8ab2";
        /// <summary>
        /// A decrypted code is valid when it starts with any of these four prefixes, compared
        /// ordinally.
        /// </summary>
        private const String REG_CODE_PREFIX_PrP = "TurboMosaic-Windows-PrP-003-";
        private const String REG_CODE_PREFIX_Pr = "TurboMosaic-Windows-Pr-003-";
        private const String REG_CODE_PREFIX_Ad = "TurboMosaic-Windows-Ad-003-";
        private const String REG_CODE_PREFIX_Ho = "TurboMosaic-Windows-Ho-003-";
        public const String LegacyIdFirst = "006ab4e7c45642fcb4fdd88fcbe91235";
        public const String LegacyIdSecond = "d9aec41499cc499aabd72e3b9afbbb61";
        /// <summary>
        /// Keys into PersistentStore: each cache key holds a one-entry dictionary from the last
        /// checked input to its verdict, and each time key holds when that verdict was stored.
        /// </summary>
        public const String OnlineCheckCacheKey = "41d7151d472340c5b0cf9463f1731816";
        public const String OnlineCheckTimeKey = "33ff2d5d82fc41969053bbf619b68d84";
        public const String PiracyCheckCacheKey = "d2fb146655554763be3afe7337fb2b37";
        public const String PiracyCheckTimeKey = "a24711bb20734bec847a97766c1c64a2";

        /// <summary>
        /// Every file this class touches sits in one fixed subfolder of the per-user local
        /// application data folder.
        /// </summary>
        static private String getBaseFolder()
        {
            String myAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(myAppData, "{96DEEAAA-0221-430B-84FD-40CFCC315169}");
        }

        static private String getRegCodeFilePath()
        {
            return Path.Combine(getBaseFolder(), "{6C15EFB8-CA4F-4362-BDA9-7AF82B262661}");
        }

        static private String getTrialOverFilePath()
        {
            return Path.Combine(getBaseFolder(), "{6C545919-71FA-4AF7-9963-65017048A2D5}");
        }

        /// <summary>
        /// Creates an empty flag file whose creation time starts the clock read by
        /// GetTrialDaysRemaining; a failure to create the folder or the file is swallowed.
        /// </summary>
        static private void setTrialOverFlag()
        {
            try
            {
                Directory.CreateDirectory(getBaseFolder());
                File.Create(getTrialOverFilePath()).Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any error while checking is treated as the flag being absent.
        /// </summary>
        static private bool isTrialOverFlagSet()
        {
            try
            {
                return File.Exists(getTrialOverFilePath());
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the substring from the first begin marker through the last end marker, after all
        /// whitespace is removed. It returns null for null input, for a missing marker, or when the
        /// end marker does not follow the begin marker with at least one character between them.
        /// Example: "xx 34bdABC8ab2 yy" becomes "xx34bdABC8ab2yy", so begin is 2 and end is 9, 9 -
        /// 2 = 7 &gt; 4, and Substring(2, 11) gives "34bdABC8ab2".
        /// </summary>
        static private String extractAndValidateCode(String code)
        {
            if (code != null)
            {
                code = Regex.Replace(code, @"\s+", "");
                int begin = code.IndexOf(REG_CODE_BEGIN_MARKER);
                if (begin >= 0)
                {
                    int end = code.LastIndexOf(REG_CODE_END_MARKER);
                    if (end >= 0 && ((end - begin) > REG_CODE_BEGIN_MARKER.Length))
                    {
                        return code.Substring(begin, end - begin + REG_CODE_END_MARKER.Length);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the stored file as UTF-8 and passes it through
        /// GeometryHelpers.validateRegCodeContent. Returns null when no file exists, and also when
        /// anything throws, after logging the exception.
        /// </summary>
        static public String LoadStoredRegCode()
        {
            try
            {
                String regCodeFilePath = getRegCodeFilePath();
                if (!File.Exists(regCodeFilePath))
                {
                    return null;
                }
                byte[] encryptedBase64StringBytes = File.ReadAllBytes(regCodeFilePath);
                String encryptedToken = Encoding.UTF8.GetString(encryptedBase64StringBytes);
                return GeometryHelpers.validateRegCodeContent(encryptedToken);
            }
            catch (Exception ex)
            {
                GeometryHelpers.Log("Exception in getStoredRegCode:" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Always returns LicenseState2.Default: it reads the "b" entry of a fresh map from
        /// CreateSettingsMap, which ignores its argument.
        /// </summary>
        static public LicenseState2 GetDefaultStatus()
        {
            return (LicenseState2)CreateSettingsMap("text")["b"];
        }

        static public Dictionary<String, object> CreateSettingsMap(String info)
        {
            return new Dictionary<String, Object>
                {
                    { "a" , "UZ1" },
                    { "b" , LicenseState2.Default }
                };
        }

        /// <summary>
        /// Writes the code as given, replacing any earlier file, and drops write failures silently.
        /// A null regCode makes GetBytes throw before the try block is reached.
        /// </summary>
        static public void SaveRegCode(String regCode)
        {
            byte[] regCodeBytes = Encoding.UTF8.GetBytes(regCode);
            String filePath = getRegCodeFilePath();
            try
            {
                Directory.CreateDirectory(getBaseFolder());
                File.WriteAllBytes(filePath, regCodeBytes);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the text into bytes with GeometryHelpers.ToBytes, decrypts them block by block
        /// with PKCS#1 v1.5 padding under the public key, and joins the output as UTF-8. Any
        /// failure, including bad padding or bad key data, returns null.
        /// </summary>
        static private String decryptRegCode(String byteString)
        {
            try
            {
                byte[] regCode = GeometryHelpers.ToBytes(byteString);
                byte[] pubKeyBytes = Convert.FromBase64String(RSA_KEY);
                AsymmetricKeyParameter asymmetricKeyParameter = PublicKeyFactory.CreateKey(pubKeyBytes);
                RsaEngine rsaEngine = new RsaEngine();
                rsaEngine.Init(false, asymmetricKeyParameter);
                IAsymmetricBlockCipher cipher = new Pkcs1Encoding(rsaEngine);
                MemoryStream memoryStream = new MemoryStream();
                int n;
                // Only whole input blocks are processed. With a block size of B, an input of 2B +
                // 10 bytes runs two iterations and the last 10 bytes are ignored.
                for (n = 0; n < regCode.Length / cipher.GetInputBlockSize(); n++)
                {
                    Byte[] result = cipher.ProcessBlock(regCode, n * cipher.GetInputBlockSize(), cipher.GetInputBlockSize());
                    memoryStream.Write(result, 0, result.Length);
                }
                byte[] resultBytes = memoryStream.ToArray();
                String resultString = Encoding.UTF8.GetString(resultBytes);
                return resultString;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Valid only when marker extraction succeeds, the text between the markers decrypts, and
        /// the plaintext begins with one of the four edition prefixes.
        /// </summary>
        static internal bool ValidateRegCode(String code)
        {
            String block = extractAndValidateCode(code);
            if (block == null)
            {
                return false;
            }
            // Drops both markers; extractAndValidateCode has already guaranteed that at least one
            // character lies between them.
            String body = block.Substring(REG_CODE_BEGIN_MARKER.Length, block.Length - (REG_CODE_BEGIN_MARKER.Length + REG_CODE_END_MARKER.Length));
            String decrypted = decryptRegCode(body);
            return decrypted != null
                && (decrypted.StartsWith(REG_CODE_PREFIX_PrP, StringComparison.Ordinal)
                    || decrypted.StartsWith(REG_CODE_PREFIX_Pr, StringComparison.Ordinal)
                    || decrypted.StartsWith(REG_CODE_PREFIX_Ad, StringComparison.Ordinal)
                    || decrypted.StartsWith(REG_CODE_PREFIX_Ho, StringComparison.Ordinal));
        }

        /// <summary>
        /// True whenever GetTrialDaysRemaining returns zero, which includes the case where the flag
        /// file was never created.
        /// </summary>
        static public bool IsTrialExpired()
        {
            if (GetTrialDaysRemaining() <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts whole days since the flag file was created, in local time. A missing flag, a
        /// creation time in the future, or more than 90 elapsed days all give 0. Example: a file
        /// created 10 days and 5 hours ago gives 90 - 10 = 80, and exactly 90 days gives 0.
        /// </summary>
        static public int GetTrialDaysRemaining()
        {
            if (!isTrialOverFlagSet())
            {
                return 0;
            }
            String trialOverFlagPath = getTrialOverFilePath();
            DateTime creationTime = File.GetCreationTime(trialOverFlagPath);
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now.Subtract(creationTime);
            int dayDiff = timeSpan.Days;
            if (dayDiff < 0)
            {
                return 0;
            }
            if (dayDiff > 90)
            {
                return 0;
            }
            return (90 - dayDiff);
        }

        /// <summary>
        /// Sends a hash of the trimmed code together with the hardware fingerprint and accepts the
        /// replies "0" through "3". If the request fails or returns nothing, the result is "4",
        /// unless the cached verdict for this same code is "1", "2" or "3". Null or blank input
        /// returns "1" without a request.
        /// </summary>
        static public String CheckOnline(String regCode)
        {
            if (regCode != null && regCode.Trim().Length > 0)
            {
                regCode = regCode.Trim();
                String cid = HardwareFingerprint.GetFingerprint();
                String url = "https://license-meta.example/v?acmh=" + GeometryHelpers.getHexString(GeometryHelpers.ComputeHash(Encoding.UTF8.GetBytes(regCode))) + "&cid=" + cid;
                // Only the part before the query string is logged, so the hash and fingerprint
                // stay out of the log.
                GeometryHelpers.Log("Online check url:" + url.Split('?')[0]);
                Byte[] response = null;
                try
                {
                    NoCacheWebClient wc = new NoCacheWebClient();
                    response = wc.DownloadData(url);
                }
                catch (Exception ex)
                {
                    GeometryHelpers.Log("Exception in checkOnline" + ex.ToString());
                }
                // A non-empty reply outside "0" to "3" leaves this default of "1".
                String result = "1";
                if (response != null && response.Length > 0)
                {
                    String responseStr = "0";
                    responseStr = Encoding.UTF8.GetString(response);
                    responseStr = responseStr.Trim();
                    GeometryHelpers.Log("responseStr=" + responseStr);
                    if ("0".Equals(responseStr) || "1".Equals(responseStr) || "2".Equals(responseStr) || "3".Equals(responseStr))
                    {
                        result = responseStr;
                    }
                }
                else
                {
                    GeometryHelpers.Log("Http error getting:" + url.Split('?')[0]);
                    result = "4";

                    Dictionary<String, String> checkADPerSessionObj = PersistentStore.GetStringDictionary(OnlineCheckCacheKey);
                    if (checkADPerSessionObj != null && checkADPerSessionObj.ContainsKey(regCode))
                    {
                        String resultObj = checkADPerSessionObj[regCode];
                        if ("1".Equals(resultObj) || "2".Equals(resultObj)
                            || "3".Equals(resultObj))
                        {
                            result = resultObj;
                        }
                    }
                }
                GeometryHelpers.Log("Online check result=" + result);
                // The cache is replaced by a single entry, so only the most recent code's verdict
                // survives, even when that verdict is the "4" failure value.
                Dictionary<String, String> checkADResult = new Dictionary<String, String>();
                checkADResult[regCode] = result;
                PersistentStore.SetStringDictionary(OnlineCheckCacheKey, checkADResult);
                PersistentStore.SetDate(OnlineCheckTimeKey, DateTime.Now);
                return result;
            }
            return "1";
        }

        /// <summary>
        /// Returns "1" or "0", or a cached value. The first call for a given app version records
        /// the time and returns "1", and calls within the next 259200 seconds (three days) also
        /// return "1". After that, the running executable is identified by its size and hash, and a
        /// recent cached verdict is reused or the service is asked.
        /// </summary>
        static public String CheckPiracy()
        {
            String version = GeometryHelpers.getAppVer();
            GeometryHelpers.Log("Version:" + version);
            // The key includes the version, so each new version starts its own grace period.
            String verChkAndTimeKey = "b732241c6d5647c5a400197456580d15" + version;
            if (!PersistentStore.HasKey(verChkAndTimeKey))
            {
                PersistentStore.SetDate(verChkAndTimeKey, DateTime.Now);
                GeometryHelpers.Log("Piracy check for the first time, returning valid");
                return "1";
            }
            DateTime verChkTimeLastChkResult = PersistentStore.GetDate(verChkAndTimeKey);
            DateTime now = DateTime.Now;
            if (now.Subtract(verChkTimeLastChkResult).CompareTo(new TimeSpan(0, 0, 259200)) <= 0)
            {
                GeometryHelpers.Log("Piracy check within first few days, returning valid");
                return "1";
            }
            String deviceId = "df9d79314abc43c8bea202f2fbba6561";
            long appExeSize = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Length;
            GeometryHelpers.Log("Executable file size:" + appExeSize);
            byte[] exeBytes = File.ReadAllBytes(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String appExeMD5 = GeometryHelpers.getHexString(GeometryHelpers.ComputeHash(exeBytes));
            GeometryHelpers.Log("Executable md5:" + appExeMD5);
            // This query string doubles as the cache key, so a changed executable size, hash or
            // version misses the cache.
            String url = "app=" + "YOUR_APP_ID" + "&psz=" + appExeSize + "&psh=" + appExeMD5 + "&vr=" + GeometryHelpers.getAppVer() + "&d=" + deviceId;
            String result = "1";
            Boolean callServer = true;
            String afterFirstChkResult = null;
            // A cached "0" is reused for 1800 seconds (30 minutes) and a cached "1" for 432000
            // seconds (five days). Any other cached value leaves callServer true and goes to the
            // server.
            if (PersistentStore.HasKey(PiracyCheckTimeKey)
                && PersistentStore.HasKey(PiracyCheckCacheKey)
                && PersistentStore.GetStringDictionary(PiracyCheckCacheKey).ContainsKey(url))
            {
                DateTime lastChkTime = PersistentStore.GetDate(PiracyCheckTimeKey);
                now = DateTime.Now;
                TimeSpan ts = now.Subtract(lastChkTime);
                afterFirstChkResult = PersistentStore.GetStringDictionary(PiracyCheckCacheKey)[url];
                if ("0".Equals(afterFirstChkResult))
                {
                    if (ts.CompareTo(new TimeSpan(0, 0, 1800)) > 0)
                    {
                        callServer = true;
                    }
                    else
                    {
                        callServer = false;
                    }
                }
                else if ("1".Equals(afterFirstChkResult))
                {
                    if (ts.CompareTo(new TimeSpan(0, 0, 432000)) > 0)
                    {
                        callServer = true;
                    }
                    else
                    {
                        callServer = false;
                    }
                }
                if (!callServer)
                {
                    GeometryHelpers.Log("Returning previous check result:" + afterFirstChkResult);
                    return afterFirstChkResult;
                }
            }
            String requestUrl = "https://license-meta.example/p?" + url;
            GeometryHelpers.Log("Online piracy check url:" + requestUrl);
            Byte[] response = null;
            try
            {
                NoCacheWebClient wc = new NoCacheWebClient();
                response = wc.DownloadData(requestUrl);
            }
            catch (Exception ex)
            {
                GeometryHelpers.Log("Exception in checkPirated" + ex.ToString());
            }
            if (response != null && response.Length > 0)
            {
                String responseStr = "0";
                responseStr = Encoding.UTF8.GetString(response);
                responseStr = responseStr.Trim();
                GeometryHelpers.Log("responseStr=" + responseStr);
                // Only "0" or "1" replace the default "1".
                if ("1".Equals(responseStr) || "0".Equals(responseStr))
                {
                    result = responseStr;
                }
            }
            else
            {
                // When the service gives nothing, a cached "0" for the same query is kept;
                // everything else becomes "1".
                GeometryHelpers.Log("Http error getting:" + requestUrl);
                result = "1";
                Dictionary<String, String> checkPiracyPerSessionObj = PersistentStore.GetStringDictionary(PiracyCheckCacheKey);
                if (checkPiracyPerSessionObj != null && checkPiracyPerSessionObj.ContainsKey(url))
                {
                    String resultObj = checkPiracyPerSessionObj[url];
                    if ("0".Equals(resultObj))
                    {
                        result = resultObj;
                    }
                }
            }
            GeometryHelpers.Log("Online piracy check result=" + result);
            // The cache is overwritten with a single entry and its time is reset, even when the
            // verdict came from the fallback.
            Dictionary<String, String> piracyCheckResult = new Dictionary<String, String>();
            piracyCheckResult[url] = result;
            PersistentStore.SetStringDictionary(PiracyCheckCacheKey, piracyCheckResult);
            PersistentStore.SetDate(PiracyCheckTimeKey, DateTime.Now);
            return result;
        }
    }
}
