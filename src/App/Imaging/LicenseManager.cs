/*
 * Works out the product's licensing level and trial state from files in a per-user data folder, an
 * RSA-wrapped license block and answers from a remote server. GetLicenseStatus is the main entry:
 * it reads the saved license file, has ParseLicenseData unwrap it into a CodeLevel, and may ask
 * GetProductEdition for a server verdict on that key. Server verdicts are cached in
 * EncryptedSettingsStore as a one-entry dictionary plus a timestamp, and the age of that cache
 * decides whether a new request is made. StartOrValidateTrial keeps its own first-run date and a
 * cached status keyed by a query built from the running assembly's size and hash, the machine
 * identifier and a platform string. Most strings and numbers are read from PackedStringReader and
 * PackedDataReader at fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
namespace App.Imaging
{
	internal class LicenseManager
	{
		private const string PublicKeyBase64 = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCVMR6MX54wZv5ISsp3zdxMgsGtOU7Uy00oqeZPTlJglJXpaLbyjos5EppQUTIS6tdWWhtAzRJlksvyWj/bi1bs0VYSnCkCAuL8EZPqm87u5xVKmpj2dKykJBcjd7zlGm9RzpJvaaJWGf6vjrObd+ItxuxBypOVhBGQCqGKTIaGjQIDAQAB";
		private const string KeyFragmentA = "34bd";
		private const string KeyFragmentB = "8ab2";
		private const string ProductCodeProPlus = "TurboMosaic-Windows-PrP-003-";
		private const string ProductCodePro = "TurboMosaic-Windows-Pr-003-";
		private const string ProductCodeAdvanced = "TurboMosaic-Windows-Ad-003-";
		private const string ProductCodeHome = "TurboMosaic-Windows-Ho-003-";
		public const string ProductGuidOne = "006ab4e7c45642fcb4fdd88fcbe91235";
		public const string ProductGuidTwo = "d9aec41499cc499aabd72e3b9afbbb61";
		public const string ProductGuidThree = "41d7151d472340c5b0cf9463f1731816";
		public const string ProductGuidFour = "33ff2d5d82fc41969053bbf619b68d84";
		public const string ProductGuidFive = "d2fb146655554763be3afe7337fb2b37";
		public const string ProductGuidSix = "a24711bb20734bec847a97766c1c64a2";
		public LicenseManager() { }
		private static string GetDataFolder()
		{
			// The special folder is chosen by a packed integer cast to the enum, and a fixed
			// subfolder name is appended. The license and trial files both live under this folder.
			string folder = Environment.GetFolderPath((Environment.SpecialFolder)PackedDataReader.ReadInt32(7784));
			return Path.Combine(folder, PackedStringReader.ReadString(22050));
		}
		private static string GetLicenseFilePath()
		{
			return Path.Combine(GetDataFolder(), PackedStringReader.ReadString(22127));
		}
		private static string GetTrialFilePath()
		{
			return Path.Combine(GetDataFolder(), PackedStringReader.ReadString(22204));
		}
		/// <summary>
		/// The file is empty. Only its creation time matters, because GetRemainingTrialDays counts
		/// trial days from it. Close releases the handle right away. Any error while creating the
		/// folder or the file is swallowed, so no trial file may exist afterwards.
		/// </summary>
		private static void CreateTrialFile()
		{
			try
			{
				DirectoryInfo directory = Directory.CreateDirectory(GetDataFolder());
				File.Create(GetTrialFilePath()).Close();
			}
			catch(Exception)
			{
			}
		}
		private static bool TrialFileExists()
		{
			try
			{
				// If the check itself throws, the file is reported as present, so callers skip
				// creating it.
				return File.Exists(GetTrialFilePath());
			}
			catch(Exception)
			{
				return true;
			}
		}
		private static string ExtractLicenseBlock(string licenseText)
		{
			if(licenseText != null)
			{
				// The regex strips matching text before the markers are searched for, so the
				// positions found below refer to the cleaned text.
				licenseText = Regex.Replace(licenseText, PackedStringReader.ReadString(22043), "");
				// The first start marker and the last end marker are used. Text around them is
				// dropped, and any nested markers stay inside the block.
				int start = licenseText.IndexOf(PackedStringReader.ReadString(22281));
				if(start >= PackedDataReader.ReadInt32(7792))
				{
					int end = licenseText.LastIndexOf(PackedStringReader.ReadString(22290));
					if(end >= PackedDataReader.ReadInt32(7796))
					{
						// This requires the end marker to begin after the whole start marker. For
						// example, with a start marker of length 10 at index 5 and the end marker
						// at index 100, 95 > 10 holds, and the result runs from index 5 for 95
						// characters plus the end marker's length, keeping both markers.
						if(end - start > PackedStringReader.ReadString(22281).Length)
						{
							return licenseText.Substring(start, end - start + PackedStringReader.ReadString(22290).Length);
						}
					}
				}
			}
			return null;
		}
		public static string ReadLicensePayload()
		{
			try
			{
				string path = GetLicenseFilePath();
				if(!File.Exists(path))
				{
					return null;
				}
				// The whole file is read as bytes and decoded as UTF-8, then passed through
				// DrawingHelper.SanitizeText before use. A missing file gives null without
				// logging, while read errors are logged and also give null.
				byte[] bytes = File.ReadAllBytes(path);
				string text = Encoding.UTF8.GetString(bytes);
				return DrawingHelper.SanitizeText(text);
			}
			catch(Exception ex)
			{
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(22299), ex.Message));
				return null;
			}
		}
		public static CodeLevel GetLicenseStatus()
		{
			try
			{
				if(!TrialFileExists())
				{
					CreateTrialFile();
				}
				string license = ReadLicensePayload();
				// A missing or near-empty payload returns a fixed level straight away, before any
				// parsing or network access.
				if(license == null || license.Trim().Length <= PackedDataReader.ReadInt32(7800))
				{
					return (CodeLevel)PackedDataReader.ReadInt32(7804);
				}
				// A null result means the block was missing, could not be decrypted, or had no
				// known prefix, and this falls through to the fixed level at the end.
				Dictionary<string, object> data = ParseLicenseData(license);
				if(data != null)
				{
					string cachedEdition = null;
					DateTime checkedAt = DateTime.UtcNow;
					// needsCheck starts from a packed default and is reset on every branch below.
					// When the cached edition equals the marker that GetProductEdition stores
					// after a failed download, a different age threshold applies than for a real
					// server answer.
					bool needsCheck = PackedDataReader.ReadInt32(7808) != 0;
					if(EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(3330)) != null)
					{
						Dictionary<string, string> editions = EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(3330));
						// The cache is looked up by the raw payload string. Only an entry for this
						// exact text gives a cached edition and a last-check time.
						if(editions.ContainsKey(license))
						{
							cachedEdition = editions[license];
							checkedAt = EncryptedSettingsStore.GetDate(PackedStringReader.ReadString(22360));
							DateTime now = DateTime.UtcNow;
							TimeSpan elapsed = now.Subtract(checkedAt);
							if(cachedEdition != null && string.Equals(PackedStringReader.ReadString(4935), cachedEdition))
							{
								if(elapsed.CompareTo(new TimeSpan(PackedDataReader.ReadInt32(7812), PackedDataReader.ReadInt32(7816), PackedDataReader.ReadInt32(7820))) > PackedDataReader.ReadInt32(7824))
								{
									needsCheck = PackedDataReader.ReadInt32(7828) != 0;
								}
								else
								{
									needsCheck = PackedDataReader.ReadInt32(7832) != 0;
								}
							}
							else if(elapsed.CompareTo(new TimeSpan(PackedDataReader.ReadInt32(7836), PackedDataReader.ReadInt32(7840), PackedDataReader.ReadInt32(7844))) > PackedDataReader.ReadInt32(7848))
							{
								needsCheck = PackedDataReader.ReadInt32(7852) != 0;
							}
							else
							{
								needsCheck = PackedDataReader.ReadInt32(7856) != 0;
							}
						}
						else
						{
							needsCheck = PackedDataReader.ReadInt32(7860) != 0;
						}
					}
					else
					{
						needsCheck = PackedDataReader.ReadInt32(7864) != 0;
					}
					if(needsCheck)
					{
						// This performs a network request and rewrites the cache as a side effect.
						// If the returned edition is one of the three listed values, the server's
						// verdict overrides the level from the license.
						string edition = GetProductEdition(license);
						if(string.Equals(PackedStringReader.ReadString(6935), edition) || string.Equals(PackedStringReader.ReadString(3395), edition) || string.Equals(PackedStringReader.ReadString(3803), edition))
						{
							return (CodeLevel)PackedDataReader.ReadInt32(7868);
						}
					}
					else if(cachedEdition != null)
					{
						// With no fresh check due, a cached edition of sufficient length that
						// matches the same three values still overrides the license level.
						if(cachedEdition.Length > PackedDataReader.ReadInt32(7872))
						{
							if(string.Equals(PackedStringReader.ReadString(6935), cachedEdition) || string.Equals(PackedStringReader.ReadString(3395), cachedEdition) || string.Equals(PackedStringReader.ReadString(3803), cachedEdition))
							{
								return (CodeLevel)PackedDataReader.ReadInt32(7876);
							}
						}
					}
					// Otherwise the level decoded from the license block decides. It was stored as
					// a boxed CodeLevel, so the unboxing cast matches.
					return (CodeLevel)data[PackedStringReader.ReadString(4938)];
				}
				return (CodeLevel)PackedDataReader.ReadInt32(7880);
			}
			catch(Exception ex)
			{
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(22425), ex.Message));
				// Any exception, including a missing dictionary entry, is logged and mapped to a
				// fixed level instead of being thrown.
				return (CodeLevel)PackedDataReader.ReadInt32(7884);
			}
		}
		public static Dictionary<string, object> ParseLicenseData(string licenseText)
		{
			licenseText = ExtractLicenseBlock(licenseText);
			if(licenseText != null)
			{
				// The body between the two markers is cut out by marker lengths, which
				// ExtractLicenseBlock guarantees are both present at the ends.
				string body = licenseText.Substring(PackedStringReader.ReadString(22281).Length, licenseText.Length - (PackedStringReader.ReadString(22281).Length + PackedStringReader.ReadString(22290).Length));
				string decrypted = DecryptLicense(body);
				if(decrypted != null)
				{
					// Only plaintext starting with one of four known prefixes is accepted. The
					// first prefix that matches, checked in this order, selects the CodeLevel.
					if(decrypted.StartsWith(PackedStringReader.ReadString(22500)) || decrypted.StartsWith(PackedStringReader.ReadString(22557)) || decrypted.StartsWith(PackedStringReader.ReadString(22612)) || decrypted.StartsWith(PackedStringReader.ReadString(22667)))
					{
						Dictionary<string, object> result = new Dictionary<string, object>();
						// The returned dictionary holds two entries: the extracted marker-wrapped
						// block and the CodeLevel under the key that GetLicenseStatus reads.
						result.Add(PackedStringReader.ReadString(4867), licenseText);
						if(decrypted.StartsWith(PackedStringReader.ReadString(22500)))
						{
							result.Add(PackedStringReader.ReadString(4938), (CodeLevel)PackedDataReader.ReadInt32(7888));
						}
						else if(decrypted.StartsWith(PackedStringReader.ReadString(22557)))
						{
							result.Add(PackedStringReader.ReadString(4938), (CodeLevel)PackedDataReader.ReadInt32(7892));
						}
						else if(decrypted.StartsWith(PackedStringReader.ReadString(22612)))
						{
							result.Add(PackedStringReader.ReadString(4938), (CodeLevel)PackedDataReader.ReadInt32(7896));
						}
						else if(decrypted.StartsWith(PackedStringReader.ReadString(22667)))
						{
							result.Add(PackedStringReader.ReadString(4938), (CodeLevel)PackedDataReader.ReadInt32(7900));
						}
						return result;
					}
				}
			}
			return null;
		}
		public static void SaveLicense(string licenseText)
		{
			// The text is encoded before the try block, so a null argument throws to the caller,
			// while folder or write failures are silently ignored. Any existing license file is
			// overwritten.
			byte[] bytes = Encoding.UTF8.GetBytes(licenseText);
			string path = GetLicenseFilePath();
			try
			{
				DirectoryInfo directory = Directory.CreateDirectory(GetDataFolder());
				File.WriteAllBytes(path, bytes);
			}
			catch(Exception)
			{
			}
		}
		private static string DecryptLicense(string hexData)
		{
			try
			{
				byte[] encrypted = DrawingHelper.HexToBytes(hexData);
				// The key is read from packed data rather than from the PublicKeyBase64 constant.
				// Initialising with false and a public key makes the engine recover data that was
				// produced with the matching private key, and Pkcs1Encoding removes the padding.
				byte[] keyBytes = Convert.FromBase64String(PackedStringReader.ReadString(22722));
				AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(keyBytes);
				RsaEngine engine = new RsaEngine();
				engine.Init(false, key);
				IAsymmetricBlockCipher cipher = new Pkcs1Encoding(engine);
				MemoryStream output = new MemoryStream();
				// Only whole input blocks are processed, and a trailing partial block is skipped
				// by integer division. For example, with 128-byte blocks a 300-byte input yields
				// two blocks, and the last 44 bytes are dropped.
				for(int n = 0; n < encrypted.Length / cipher.GetInputBlockSize(); n++)
				{
					byte[] block = cipher.ProcessBlock(encrypted, n * cipher.GetInputBlockSize(), cipher.GetInputBlockSize());
					output.Write(block, 0, block.Length);
				}
				byte[] plain = output.ToArray();
				string text = Encoding.UTF8.GetString(plain);
				return text;
			}
			catch(Exception)
			{
				// Bad hex, a wrong key or a padding mismatch all surface as exceptions here and
				// become null, so the license is treated as invalid.
				return null;
			}
		}
		public static bool IsTrialActive()
		{
			if(GetRemainingTrialDays() <= 10)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		public static int GetRemainingTrialDays()
		{
			if(!TrialFileExists())
			{
				// Without a trial file the method returns a fixed value and never reads a creation
				// time.
				return PackedDataReader.ReadInt32(7932);
			}
			string path = GetTrialFilePath();
			DateTime created = File.GetCreationTimeUtc(path);
			DateTime now = DateTime.UtcNow;
			TimeSpan elapsed = now.Subtract(created);
			// Days counts whole elapsed days since the trial file was created, so any part of a
			// day is ignored. A creation time later than now gives a negative count.
			int days = elapsed.Days;
			if(days < PackedDataReader.ReadInt32(7936))
			{
				return PackedDataReader.ReadInt32(7940);
			}
			if(days > PackedDataReader.ReadInt32(7944))
			{
				return PackedDataReader.ReadInt32(7948);
			}
			// Between the two bounds the result is a packed total minus the elapsed days. For
			// example, if that total were 30, four elapsed days would leave 26.
			return PackedDataReader.ReadInt32(7952) - days;
		}
		public static string GetProductEdition(string licenseKey)
		{
			if(licenseKey == null || licenseKey.Trim().Length <= PackedDataReader.ReadInt32(7956))
			{
				return PackedStringReader.ReadString(6935);
			}
			licenseKey = licenseKey.Trim();
			string version = ProductInfo.GetVersion();
			// Only a hash of the trimmed key, in hex, is sent, together with the product version.
			// The key itself does not appear in the URL.
			string url = string.Concat(PackedStringReader.ReadString(23156), DrawingHelper.BytesToHex(DrawingHelper.ComputeHash(Encoding.UTF8.GetBytes(licenseKey))), PackedStringReader.ReadString(23263), version);
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23274), url));
			byte[] data = null;
			try
			{
				CachingWebClient client = new CachingWebClient();
				data = client.DownloadData(url);
			}
			catch(Exception ex)
			{
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23309), ex.Message));
			}
			string edition = PackedStringReader.ReadString(6935);
			if(data == null || data.Length == 0)
			{
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23358), url));
				// When there is no response, the edition becomes a marker value unless the cache
				// already holds one of the three accepted editions for this key. GetLicenseStatus
				// recognises that marker and applies its own re-check interval.
				edition = PackedStringReader.ReadString(4935);
				Dictionary<string, string> cached = EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(3330));
				if(cached != null && cached.ContainsKey(licenseKey))
				{
					string cachedEdition = cached[licenseKey];
					if(cachedEdition.Equals(PackedStringReader.ReadString(6935)) || cachedEdition.Equals(PackedStringReader.ReadString(3395)) || cachedEdition.Equals(PackedStringReader.ReadString(3803)))
					{
						edition = cachedEdition;
					}
				}
			}
			else
			{
				string response = PackedStringReader.ReadString(4932);
				response = Encoding.UTF8.GetString(data);
				response = response.Trim();
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23397), response));
				// A response is used only if it equals one of four known values. Anything else
				// keeps the default edition that was set before the download.
				if(response.Equals(PackedStringReader.ReadString(4932)) || response.Equals(PackedStringReader.ReadString(6935)) || response.Equals(PackedStringReader.ReadString(3395)) || response.Equals(PackedStringReader.ReadString(3803)))
				{
					edition = response;
				}
			}
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23422), edition));
			// The cache is replaced by a new one-entry dictionary, so only the most recent key's
			// edition is kept. The timestamp written next is the one GetLicenseStatus measures
			// elapsed time against.
			Dictionary<string, string> editions = new Dictionary<string, string>();
			editions.Add(licenseKey, edition);
			EncryptedSettingsStore.SetDictionary(PackedStringReader.ReadString(3330), editions);
			EncryptedSettingsStore.SetDate(PackedStringReader.ReadString(22360), DateTime.UtcNow);
			return edition;
		}
		public static string StartOrValidateTrial()
		{
			string machineId = DrawingHelper.ComputeIdentifier();
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23463), machineId));
			// The first-run date is stored under a key that includes the machine identifier, so
			// each machine gets its own trial start.
			string trialKey = string.Concat(PackedStringReader.ReadString(23480), machineId);
			if(!EncryptedSettingsStore.ContainsKey(trialKey))
			{
				// The first call only records the start time and returns the default status,
				// without any network access.
				EncryptedSettingsStore.SetDate(trialKey, DateTime.UtcNow);
				DrawingHelper.LogMessage(PackedStringReader.ReadString(23545));
				return PackedStringReader.ReadString(6935);
			}
			DateTime firstRun = EncryptedSettingsStore.GetDate(trialKey);
			DateTime now = DateTime.UtcNow;
			TimeSpan elapsed = now.Subtract(firstRun);
			// While the elapsed time stays within the packed window, the default status is
			// returned without contacting the server.
			if(elapsed.CompareTo(new TimeSpan(PackedDataReader.ReadInt32(7960), PackedDataReader.ReadInt32(7964), PackedDataReader.ReadInt32(7968))) <= PackedDataReader.ReadInt32(7972))
			{
				DrawingHelper.LogMessage(PackedStringReader.ReadString(23642));
				return PackedStringReader.ReadString(6935);
			}
			string platform = PackedStringReader.ReadString(23745);
			long fileSize = new FileInfo(Assembly.GetExecutingAssembly().Location).Length;
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23810), fileSize));
			// The running assembly is read in full and hashed. Any change to its bytes changes the
			// query, which misses the cached status and forces a new request.
			byte[] executable = File.ReadAllBytes(Assembly.GetExecutingAssembly().Location);
			string executableHash = DrawingHelper.BytesToHex(DrawingHelper.ComputeHash(executable));
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23853), executableHash));
			// The parts are concatenated in index order, with the packed indexes placing each
			// literal before its value, to form the query string. The same string is used as the
			// cache key and appended to the URL.
			object[] parts = new object[PackedDataReader.ReadInt32(7976)];
			parts[PackedDataReader.ReadInt32(7980)] = PackedStringReader.ReadString(23884);
			parts[PackedDataReader.ReadInt32(7984)] = fileSize;
			parts[PackedDataReader.ReadInt32(7988)] = PackedStringReader.ReadString(23967);
			parts[PackedDataReader.ReadInt32(7992)] = executableHash;
			parts[PackedDataReader.ReadInt32(7996)] = PackedStringReader.ReadString(23978);
			parts[PackedDataReader.ReadInt32(8000)] = DrawingHelper.ComputeIdentifier();
			parts[PackedDataReader.ReadInt32(8004)] = PackedStringReader.ReadString(23987);
			parts[PackedDataReader.ReadInt32(8008)] = platform;
			string query = string.Concat(parts);
			string status = PackedStringReader.ReadString(6935);
			bool needsCheck = PackedDataReader.ReadInt32(8012) != 0;
			string cachedStatus = null;
			if(EncryptedSettingsStore.ContainsKey(PackedStringReader.ReadString(23994)))
			{
				if(EncryptedSettingsStore.ContainsKey(PackedStringReader.ReadString(24059)))
				{
					if(EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(24059)).ContainsKey(query))
					{
						DateTime checkedAt = EncryptedSettingsStore.GetDate(PackedStringReader.ReadString(23994));
						DateTime current = DateTime.UtcNow;
						TimeSpan sinceCheck = current.Subtract(checkedAt);
						cachedStatus = EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(24059))[query];
						// The re-check interval depends on which of the two accepted statuses was
						// cached. Any other cached value leaves needsCheck at its packed default.
						if(string.Equals(PackedStringReader.ReadString(4932), cachedStatus))
						{
							if(sinceCheck.CompareTo(new TimeSpan(PackedDataReader.ReadInt32(8016), PackedDataReader.ReadInt32(8020), PackedDataReader.ReadInt32(8024))) > PackedDataReader.ReadInt32(8028))
							{
								needsCheck = PackedDataReader.ReadInt32(8032) != 0;
							}
							else
							{
								needsCheck = PackedDataReader.ReadInt32(8036) != 0;
							}
						}
						else if(string.Equals(PackedStringReader.ReadString(6935), cachedStatus))
						{
							if(sinceCheck.CompareTo(new TimeSpan(PackedDataReader.ReadInt32(8040), PackedDataReader.ReadInt32(8044), PackedDataReader.ReadInt32(8048))) > PackedDataReader.ReadInt32(8052))
							{
								needsCheck = PackedDataReader.ReadInt32(8056) != 0;
							}
							else
							{
								needsCheck = PackedDataReader.ReadInt32(8060) != 0;
							}
						}
						if(!needsCheck)
						{
							DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(24124), cachedStatus));
							return cachedStatus;
						}
					}
				}
			}
			string url = string.Concat(PackedStringReader.ReadString(24189), query);
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(24286), url));
			byte[] data = null;
			try
			{
				CachingWebClient client = new CachingWebClient();
				data = client.DownloadData(url);
			}
			catch(Exception ex)
			{
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(24335), ex.Message));
			}
			if(data == null || data.Length == 0)
			{
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23358), url));
				// On failure the default status is used, unless the cache holds the other accepted
				// status for this same query, in which case that earlier answer is kept.
				status = PackedStringReader.ReadString(6935);
				Dictionary<string, string> cached = EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(24059));
				if(cached != null)
				{
					if(cached.ContainsKey(query))
					{
						string previous = cached[query];
						if(previous.Equals(PackedStringReader.ReadString(4932)))
						{
							status = previous;
						}
					}
				}
			}
			else
			{
				string response = PackedStringReader.ReadString(4932);
				response = Encoding.UTF8.GetString(data);
				response = response.Trim();
				DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(23397), response));
				// Only the two known status values are accepted from the server. Anything else
				// leaves the default status.
				if(response.Equals(PackedStringReader.ReadString(6935)) || response.Equals(PackedStringReader.ReadString(4932)))
				{
					status = response;
				}
			}
			DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(24386), status));
			// As in GetProductEdition, the status cache is replaced by a single entry and its
			// timestamp is refreshed, so the next call within the interval can return it without a
			// request.
			Dictionary<string, string> statuses = new Dictionary<string, string>();
			statuses.Add(query, status);
			EncryptedSettingsStore.SetDictionary(PackedStringReader.ReadString(24059), statuses);
			EncryptedSettingsStore.SetDate(PackedStringReader.ReadString(23994), DateTime.UtcNow);
			return status;
		}
	}
}
