/*
 * Builds machine-bound license strings and reads the hardware facts they rest on.
 * ComputeDerivedKey takes a cached machine key or the first hardware identifier that loads without
 * throwing. It appends a resource string and passes the result through EncryptString. It then
 * reshapes sixteen bytes of that cipher text into a delimited key, and BuildLicenseKey applies the
 * same reshaping to a fixed resource string. The WMI and network readers each query once, guarded
 * by a static flag, and cache their result in shared static fields. Raw Win32 file calls read and
 * write license files as ASCII, and the Try wrappers turn failures into "" or 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

using App.Resources;

namespace HardwareLicensing
{
	internal partial class ActivationLicenseProvider : System.ComponentModel.LicenseProvider
	{
		/// <summary>
		/// Win32 CreateFile access, share and creation-disposition values, passed unchanged to the
		/// native calls below.
		/// </summary>
		private const uint GenericRead = 0x80000000u;
		private const uint GenericWrite = 0x40000000u;
		private const uint FileShareRead = 1u;
		private const uint FileShareWrite = 2u;
		private const uint OpenExisting = 3u;
		private const uint CreateAlways = 2u;
		/// <summary>
		/// All-ones handle value that ReadLicenseFile compares against to detect a failed
		/// CreateFile.
		/// </summary>
		private const uint InvalidHandle = uint.MaxValue;

		// placeholder: supply the 32-byte encryption key
		private static readonly byte[] EncryptionKey = new byte[32];

		// placeholder: supply the 16-byte initialisation vector
		private static readonly byte[] EncryptionIv = new byte[16];

		/// <summary>
		/// Encrypts the UTF-16 bytes of text in CBC mode with the static key and IV, and returns
		/// the cipher text as Base64. FlushFinalBlock must run before ToArray so that the last
		/// padded block reaches the memory stream.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string EncryptString(string text)
		{
			SymmetricAlgorithm algorithm = ResourceStringReader.CreateSymmetricAlgorithm();
			algorithm.Mode = CipherMode.CBC;
			ICryptoTransform encryptor = algorithm.CreateEncryptor(EncryptionKey, EncryptionIv);
			MemoryStream memory = new MemoryStream();
			CryptoStream crypto = new CryptoStream(memory, encryptor, CryptoStreamMode.Write);
			byte[] plain = Encoding.Unicode.GetBytes(text);
			crypto.Write(plain, 0, plain.Length);
			crypto.FlushFinalBlock();
			byte[] cipher = memory.ToArray();
			memory.Close();
			crypto.Close();
			return Convert.ToBase64String(cipher);
		}

		/// <summary>
		/// With computeDerived set, refreshes DerivedKey first and stores the result in
		/// LicenseKey2; otherwise it only formats the resource string.
		/// </summary>
		internal static string BuildLicenseKey(bool computeDerived)
		{
			if (computeDerived) ComputeDerivedKey();
			string key = ResourceStringReader.DecryptString(4060);
			if (computeDerived && HashPrefix.Length > 0) key = HashPrefix + key;
			key = EncryptString(key);
			// Base64 characters are ASCII, so in UTF-16 every odd byte is zero. Of the sixteen
			// bytes read, only indexes 0, 2, …, 14 vary, and these need at least eight Base64
			// characters.
			byte[] bytes = Encoding.Unicode.GetBytes(key);
			key = "";
			for (int i = 0; i < 16; i++) key += bytes[i].ToString(ResourceStringReader.DecryptString(4044));
			key = ResourceStringReader.DecryptString(3520) + key + ResourceStringReader.DecryptString(3524);
			// Each insert index counts the text added by earlier inserts. The insert at 14 lands
			// five characters after the one at 9, so an inserted string of length n leaves 5 − n
			// original characters between the two.
			key = key.Insert(9, ResourceStringReader.DecryptString(2064));
			key = key.Insert(14, ResourceStringReader.DecryptString(2064));
			key = key.Insert(19, ResourceStringReader.DecryptString(2064));
			key = key.Insert(24, ResourceStringReader.DecryptString(2064));
			if (computeDerived) LicenseKey2 = key;
			return key;
		}

		/// <summary>
		/// Uses CachedMachineKey when it holds at least 29 characters. Otherwise it tries the
		/// baseboard, hardware and processor sources in turn, moving on only when a call throws.
		/// Whatever source is chosen goes through the same suffix, encryption and formatting steps
		/// as BuildLicenseKey.
		/// </summary>
		internal static string ComputeDerivedKey()
		{
			DerivedKey = "";
			if (CachedMachineKey != null && CachedMachineKey.Length >= 29)
			{
				DerivedKey = CachedMachineKey;
			}
			else
			{
				try
				{
					DerivedKey = LoadBaseboardId();
				}
				catch
				{
					try
					{
						DerivedKey = LoadHardwareId();
					}
					catch
					{
						try
						{
							DerivedKey = LoadProcessorId();
						}
						catch
						{
							DerivedKey = "";
						}
					}
				}
			}
			DerivedKey += ResourceStringReader.DecryptString(4064);
			// The prefix is added after the suffix, so the encrypted text is prefix + id + suffix.
			if (HashPrefix.Length > 0) DerivedKey = HashPrefix + DerivedKey;
			DerivedKey = EncryptString(DerivedKey);
			byte[] bytes = Encoding.Unicode.GetBytes(DerivedKey);
			DerivedKey = "";
			for (int i = 0; i < 16; i++) DerivedKey += bytes[i].ToString(ResourceStringReader.DecryptString(4044));
			DerivedKey = ResourceStringReader.DecryptString(3520) + DerivedKey + ResourceStringReader.DecryptString(3524);
			DerivedKey = DerivedKey.Insert(9, ResourceStringReader.DecryptString(2064));
			DerivedKey = DerivedKey.Insert(14, ResourceStringReader.DecryptString(2064));
			DerivedKey = DerivedKey.Insert(19, ResourceStringReader.DecryptString(2064));
			DerivedKey = DerivedKey.Insert(24, ResourceStringReader.DecryptString(2064));
			return DerivedKey;
		}

		/// <summary>
		/// Returns the byte count from WriteLicenseData, or 0 if anything throws.
		/// </summary>
		internal static uint TryWriteLicenseFile(string folder, string fileName, string data)
		{
			try
			{
				uint written = WriteLicenseData(data, folder, fileName);
				return written;
			}
			catch
			{
				return 0u;
			}
		}

		/// <summary>
		/// Returns the file text, or "" when the file cannot be opened or any other step throws.
		/// </summary>
		internal static string TryReadLicenseFile(string folder, string fileName)
		{
			try
			{
				return ReadLicenseFile(folder, fileName);
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// The key object is sized first and then loaded from the XML, so keySize must agree with
		/// the key data the XML holds.
		/// </summary>
		internal static SignatureKey CreateSignatureKey(string xml, int keySize)
		{
			SignatureKey key = new SignatureKey(keySize);
			key.FromXmlString(xml);
			return key;
		}

		internal static bool VerifySignature(SignatureKey key, byte[] data, byte[] signature) => key.VerifyData(data, signature);

		/// <summary>
		/// Loops because Read may return fewer bytes than asked for. A zero read stops early, so
		/// any bytes left unfilled stay zero.
		/// </summary>
		internal static byte[] ReadAllBytesFrom(string path)
		{
			byte[] buffer;
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int offset = 0;
				int remaining = (int)stream.Length;
				buffer = new byte[remaining];
				while (remaining > 0)
				{
					int read = stream.Read(buffer, offset, remaining);
					if (read <= 0) break;
					offset += read;
					remaining -= read;
				}
			}
			return buffer;
		}

		/// <summary>
		/// FileMode.Create truncates an existing file before writing.
		/// </summary>
		public static void WriteAllBytesTo(string path, byte[] data)
		{
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				stream.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// The path is folder, resource separator and fileName. Throwing with folder as the message
		/// lets TryReadLicenseFile map a failed open to "".
		/// </summary>
		private static string ReadLicenseFile(string folder, string fileName)
		{
			uint handle = CreateFile(folder + ResourceStringReader.DecryptString(2416) + fileName, GenericRead, FileShareRead, IntPtr.Zero, OpenExisting, 0u, IntPtr.Zero);
			if (handle != InvalidHandle)
			{
				// Only the low 32 bits of the size are read, because the high-part pointer is
				// null.
				uint size = GetFileSize(handle, IntPtr.Zero);
				byte[] buffer = new byte[(long)size];
				uint read = 0u;
				ReadFile(handle, buffer, size, ref read, IntPtr.Zero);
				CloseHandle(handle);
				return Encoding.ASCII.GetString(buffer, 0, buffer.Length);
			}
			throw new Exception(folder);
		}

		/// <summary>
		/// Returns the number of bytes written on success, or 33 when WriteFile reports failure.
		/// </summary>
		private static uint WriteLicenseData(string data, string folder, string fileName)
		{
			uint written = 0u;
			byte[] bytes = Encoding.ASCII.GetBytes(data);
			uint handle = CreateFile(folder + ResourceStringReader.DecryptString(2416) + fileName, GenericWrite, FileShareWrite, IntPtr.Zero, CreateAlways, 0u, IntPtr.Zero);
			bool ok = WriteFile(handle, bytes, (uint)bytes.Length, ref written, IntPtr.Zero);
			CloseHandle(handle);
			if (!ok) return 33u;
			return written;
		}

		/// <summary>
		/// Runs the WMI query only while IsOnline is false. It sets that flag afterwards even if
		/// the query threw, so later calls return the cached ActivationCode.
		/// </summary>
		private static string LoadProcessorId()
		{
			if (!IsOnline)
			{
				try
				{
					string id = string.Empty;
					ManagementClass managementClass = new ManagementClass(ResourceStringReader.DecryptString(4068));
					ManagementObjectCollection instances = managementClass.GetInstances();
					// Takes the first instance whose property is non-empty. An instance that
					// throws, such as one whose value is null, is skipped.
					foreach (ManagementObject instance in instances)
					{
						if (id == string.Empty)
						{
							try
							{
								id = instance.Properties[ResourceStringReader.DecryptString(4072)].Value.ToString();
								if (id.Length == 0) id = string.Empty;
								else break;
							}
							catch
							{
							}
						}
					}
					ActivationCode = id;
				}
				catch
				{
				}
				IsOnline = true;
			}
			if (ActivationCode == string.Empty) ActivationCode = "";
			return ActivationCode;
		}

		/// <summary>
		/// The flag is set before the query, so a failed query is not retried and leaves
		/// CachedBaseboardId as it was.
		/// </summary>
		private static string LoadBaseboardId()
		{
			if (!BaseboardIdLoaded)
			{
				BaseboardIdLoaded = true;
				try
				{
					ManagementObjectCollection instances = QueryWmiClass(ResourceStringReader.DecryptString(4076));
					// Joins three properties, each taken from the first instance where it can be
					// read. Each ReadFirstProperty call enumerates the same collection again.
					CachedBaseboardId = ReadFirstProperty(instances, ResourceStringReader.DecryptString(4080))
						+ ReadFirstProperty(instances, ResourceStringReader.DecryptString(4084))
						+ ReadFirstProperty(instances, ResourceStringReader.DecryptString(4088));
				}
				catch
				{
				}
				if (CachedBaseboardId == string.Empty) CachedBaseboardId = "";
			}
			return CachedBaseboardId;
		}

		/// <summary>
		/// Prefers LoadDiskSerial. Only when that returns an empty string does it search WMI
		/// instances whose boolean property is true and whose second property is non-empty.
		/// </summary>
		private static string LoadDiskId()
		{
			if (!DiskIdLoaded)
			{
				try
				{
					string id = LoadDiskSerial();
					if (id.Length == 0)
					{
						id = string.Empty;
						ManagementClass managementClass = new ManagementClass(ResourceStringReader.DecryptString(4092));
						ManagementObjectCollection instances = managementClass.GetInstances();
						foreach (ManagementObject instance in instances)
						{
							if (id != string.Empty) break;
							try
							{
								if (instance[ResourceStringReader.DecryptString(4096)] != null && (bool)instance[ResourceStringReader.DecryptString(4096)]
									&& instance[ResourceStringReader.DecryptString(4100)] != null && instance[ResourceStringReader.DecryptString(4100)].ToString().Length > 0)
								{
									// Upper-cases the value and removes the resource separator,
									// giving a bare identifier.
									id = instance[ResourceStringReader.DecryptString(4100)].ToString().ToUpper();
									id = id.Replace(ResourceStringReader.DecryptString(2416), "");
								}
							}
							catch
							{
							}
						}
					}
					CachedDiskId = id;
				}
				catch
				{
				}
				DiskIdLoaded = true;
			}
			if (CachedDiskId == string.Empty) CachedDiskId = "";
			return CachedDiskId;
		}

		/// <summary>
		/// Matches against the four-hex-digit hashes that LoadMacAddress records for each
		/// qualifying adapter.
		/// </summary>
		internal static bool IsKnownMacHash(string hash)
		{
			if (KnownMacHashes.Contains(hash)) return true;
			return false;
		}

		private static string LoadMacAddress()
		{
			if (!HasSignature)
			{
				try
				{
					List<string> adapterAddresses = new List<string>();
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(ResourceStringReader.DecryptString(4104));
					foreach (ManagementObject adapter in searcher.Get())
					{
						// Collects addresses of WMI adapters whose property contains the resource
						// marker. The separator is stripped so that they compare with
						// PhysicalAddress.ToString, which has none.
						if (adapter[ResourceStringReader.DecryptString(4108)].ToString().Contains(ResourceStringReader.DecryptString(4112)))
						{
							string address = adapter[ResourceStringReader.DecryptString(4116)].ToString().Replace(ResourceStringReader.DecryptString(2416), "");
							adapterAddresses.Add(address);
						}
					}

					string bestAddress = "";
					int bestIndex = int.MaxValue;
					string formatted = "";
					foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
					{
						// Only Ethernet-type interfaces with IPv4 support are considered.
						if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet
							&& networkInterface.NetworkInterfaceType != NetworkInterfaceType.FastEthernetFx
							&& networkInterface.NetworkInterfaceType != NetworkInterfaceType.FastEthernetT) continue;
						if (!networkInterface.Supports(NetworkInterfaceComponent.IPv4)) continue;

						string physical = networkInterface.GetPhysicalAddress().ToString();
						try
						{
							if (physical != null && physical.Length > 0)
							{
								formatted = "";
								// Splits the hex string into two-character pairs joined by the
								// resource separator. For example, "001A2B3C4D5E" gives six pairs,
								// and an odd trailing character would be dropped.
								for (int i = 0; i < physical.Length / 2; i++)
								{
									if (i > 0) formatted += ResourceStringReader.DecryptString(2064);
									formatted += physical.Substring(i * 2, 2);
								}
								byte[] hash = ResourceStringReader.ComputeHash(Encoding.Unicode.GetBytes(formatted));
								// Builds the hash key from bytes 3 and 11 of the hash. The
								// surrounding catch absorbs any exception from Add, so one
								// adapter's failure does not stop the loop.
								string hashKey = hash[3].ToString(ResourceStringReader.DecryptString(4044));
								hashKey += hash[11].ToString(ResourceStringReader.DecryptString(4044));
								KnownMacHashes.Add(hashKey, hashKey);
							}
						}
						catch
						{
						}
						if (adapterAddresses.Contains(physical))
						{
							IPv4InterfaceProperties properties = networkInterface.GetIPProperties().GetIPv4Properties();
							// Among adapters that WMI also listed, keeps the one with the lowest
							// IPv4 interface index. For example, indexes 12 and 7 select the
							// adapter with index 7.
							if (properties != null && properties.Index < bestIndex)
							{
								bestIndex = properties.Index;
								bestAddress = physical;
							}
						}
					}

					formatted = "";
					if (bestAddress.Length > 0)
					{
						for (int i = 0; i < bestAddress.Length / 2; i++)
						{
							if (i > 0) formatted += ResourceStringReader.DecryptString(2064);
							formatted += bestAddress.Substring(i * 2, 2);
						}
						CachedMacAddress = formatted;
					}
					else CachedMacAddress = LoadDiskId();
				}
				catch
				{
					// When no adapter qualifies or anything throws, the disk identifier stands in
					// for the MAC address.
					CachedMacAddress = LoadDiskId();
				}
				HasSignature = true;
				if (CachedMacAddress == string.Empty) CachedMacAddress = "";
			}
			return CachedMacAddress;
		}

		/// <summary>
		/// Returns the named property of the first instance where reading it does not throw, or ""
		/// if none qualifies or the class query fails.
		/// </summary>
		internal static string QueryWmiProperty(string className, string propertyName)
		{
			string value = "";
			try
			{
				ManagementClass managementClass = new ManagementClass(className);
				ManagementObjectCollection instances = managementClass.GetInstances();
				foreach (ManagementObject instance in instances)
				{
					if (value == "")
					{
						try
						{
							value = instance[propertyName].ToString();
							break;
						}
						catch
						{
							value = "";
						}
					}
				}
			}
			catch
			{
				value = "";
			}
			return value;
		}

		/// <summary>
		/// Same selection rule as QueryWmiProperty, but applied to a collection the caller has
		/// already fetched, so one query can serve several properties.
		/// </summary>
		internal static string ReadFirstProperty(ManagementObjectCollection instances, string propertyName)
		{
			string value = "";
			try
			{
				foreach (ManagementObject instance in instances)
				{
					if (value == "")
					{
						try
						{
							value = instance[propertyName].ToString();
							break;
						}
						catch
						{
							value = "";
						}
					}
				}
			}
			catch
			{
				value = "";
			}
			return value;
		}

		internal static ManagementObjectCollection QueryWmiClass(string className)
		{
			ManagementClass managementClass = new ManagementClass(className);
			return managementClass.GetInstances();
		}

		/// <summary>
		/// IsLicenseValid acts here only as the run-once guard. It is set inside the try, so a
		/// query failure still prevents any retry.
		/// </summary>
		private static string LoadMotherboardId()
		{
			if (!IsLicenseValid)
			{
				try
				{
					IsLicenseValid = true;
					ManagementObjectCollection instances = QueryWmiClass(ResourceStringReader.DecryptString(4120));
					CachedMotherboardId = ReadFirstProperty(instances, ResourceStringReader.DecryptString(4084))
						+ ReadFirstProperty(instances, ResourceStringReader.DecryptString(4124))
						+ ReadFirstProperty(instances, ResourceStringReader.DecryptString(4128))
						+ ReadFirstProperty(instances, ResourceStringReader.DecryptString(508));
				}
				catch
				{
					CachedMotherboardId = "";
				}
			}
			return CachedMotherboardId;
		}

		/// <summary>
		/// HasExpiry serves as the run-once guard for reading the system UUID through
		/// QueryWmiProperty.
		/// </summary>
		private static string LoadSystemUuid()
		{
			if (!HasExpiry)
			{
				try
				{
					HasExpiry = true;
					CachedSystemUuid = QueryWmiProperty(ResourceStringReader.DecryptString(4132), ResourceStringReader.DecryptString(4088));
				}
				catch
				{
					CachedSystemUuid = "";
				}
			}
			return CachedSystemUuid;
		}
	}
}
