/*
 * Implements the activation side of a license provider: a xorshift128 pseudo-random generator over
 * four shared state fields, network license checkout, license record loading and product key
 * matching. Network checkout sends a random nonce and a machine key, either through a custom
 * client or a WCF net.tcp channel. It accepts only a signed reply that echoes the nonce, then
 * keeps the session alive with a heartbeat timer. Refusals and failures can show a notice, disable
 * the main window and end the process. License records are gathered from the registry, the
 * assembly folder, drive folders and common application data, keeping the highest serial number.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Net;
using System.Threading;
using Activation;
using App.Resources;
using f;
using HardwareLicensing;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace HardwareLicensing
{
	internal partial class ActivationLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Throws for a negative bound. Otherwise it advances the shared xorshift128 state once and
		/// scales the low 31 bits by 1/2^31, giving a value in [0, maxValue). For example, a masked
		/// state of 2^30 with maxValue 10 gives 0.5 * 10 = 5. A maxValue of 0 always yields 0.
		/// </summary>
		internal int NextIntBelow(int maxValue)
		{
			if (maxValue < 0)
			{
				throw new Exception(ResourceStringReader.DecryptString(3964) + maxValue.ToString() + ResourceStringReader.DecryptString(3968));
			}
			uint mixed = randomStateA ^ (randomStateA << 11);
			randomStateA = randomStateB;
			randomStateB = randomStateC;
			randomStateC = randomStateD;
			randomStateD = randomStateD ^ (randomStateD >> 19) ^ (mixed ^ (mixed >> 8));
			return (int)(4.656612873077393E-10 * (int.MaxValue & (int)randomStateD) * maxValue);
		}
		/// <summary>
		/// The result is forced into the closed range [minValue, maxValue]. NextBoundedInt normally
		/// returns a value below maxValue, so the fallback to maxValue only catches a result that
		/// lands outside the range. When minValue equals maxValue, the range is 0 and minValue is
		/// returned.
		/// </summary>
		internal int NextIntRange(int minValue, int maxValue)
		{
			int value = NextBoundedInt(minValue, maxValue);
			if (value < minValue || value > maxValue)
			{
				return maxValue;
			}
			return value;
		}
		/// <summary>
		/// Draws one step and maps it into [minValue, maxValue). Reversed bounds throw before any
		/// state is consumed, so a bad call leaves the sequence unchanged.
		/// </summary>
		private int NextBoundedInt(int minValue, int maxValue)
		{
			if (minValue > maxValue)
			{
				throw new Exception(ResourceStringReader.DecryptString(3972));
			}
			uint mixed = randomStateA ^ (randomStateA << 11);
			randomStateA = randomStateB;
			randomStateB = randomStateC;
			randomStateC = randomStateD;
			int range = maxValue - minValue;
			randomStateD = randomStateD ^ (randomStateD >> 19) ^ (mixed ^ (mixed >> 8));
			// A negative range means maxValue - minValue overflowed int. The full unsigned state
			// times 1/2^32 (2.3283064365386963E-10) is then scaled by the difference computed as
			// long. For example, min -2000000000 and max 2000000000 give a long difference of
			// 4000000000. The offset is added as long too, since it can exceed int.MaxValue.
			if (range < 0)
			{
				return (int)(minValue + (long)(2.3283064365386963E-10 * randomStateD * ((long)maxValue - (long)minValue)));
			}
			return minValue + (int)(4.656612873077393E-10 * (int.MaxValue & (int)randomStateD) * range);
		}
		/// <summary>
		/// Returns a double in [0, 1) built from 31 bits of the new state word. The step is the
		/// same as in the integer methods, so every call consumes exactly one word of the sequence.
		/// </summary>
		internal double NextDouble()
		{
			uint mixed = randomStateA ^ (randomStateA << 11);
			randomStateA = randomStateB;
			randomStateB = randomStateC;
			randomStateC = randomStateD;
			randomStateD = randomStateD ^ (randomStateD >> 19) ^ (mixed ^ (mixed >> 8));
			return 4.656612873077393E-10 * (int.MaxValue & (int)randomStateD);
		}
		/// <summary>
		/// Works on local copies of the four state words and writes them back once at the end. Each
		/// step fills four bytes, low byte first. A tail of 1 to 3 bytes costs one more step, and
		/// its unused high bytes are discarded. For example, a 6-byte buffer takes two steps and
		/// drops the top two bytes of the second word. An empty buffer runs no step and leaves the
		/// state untouched.
		/// </summary>
		internal void NextBytes(byte[] buffer)
		{
			uint stateA = randomStateA;
			uint stateB = randomStateB;
			uint stateC = randomStateC;
			uint stateD = randomStateD;
			int index = 0;
			uint mixed;
			int limit = buffer.Length - 3;
			while (index < limit)
			{
				mixed = stateA ^ (stateA << 11);
				stateA = stateB;
				stateB = stateC;
				stateC = stateD;
				stateD = stateD ^ (stateD >> 19) ^ (mixed ^ (mixed >> 8));
				buffer[index++] = (byte)stateD;
				buffer[index++] = (byte)(stateD >> 8);
				buffer[index++] = (byte)(stateD >> 16);
				buffer[index++] = (byte)(stateD >> 24);
			}
			if (index < buffer.Length)
			{
				mixed = stateA ^ (stateA << 11);
				stateA = stateB;
				stateB = stateC;
				stateC = stateD;
				stateD = stateD ^ (stateD >> 19) ^ (mixed ^ (mixed >> 8));
				buffer[index++] = (byte)stateD;
				if (index < buffer.Length)
				{
					buffer[index++] = (byte)(stateD >> 8);
					if (index < buffer.Length)
					{
						buffer[index++] = (byte)(stateD >> 16);
						if (index < buffer.Length)
						{
							buffer[index] = (byte)(stateD >> 24);
						}
					}
				}
			}
			randomStateA = stateA;
			randomStateB = stateB;
			randomStateC = stateC;
			randomStateD = stateD;
		}
		/// <summary>
		/// Returns the full 32-bit state word, so the high bit may be set, unlike NextInt and
		/// NextDouble.
		/// </summary>
		internal uint NextUInt()
		{
			uint mixed = randomStateA ^ (randomStateA << 11);
			randomStateA = randomStateB;
			randomStateB = randomStateC;
			randomStateC = randomStateD;
			return randomStateD = randomStateD ^ (randomStateD >> 19) ^ (mixed ^ (mixed >> 8));
		}
		/// <summary>
		/// Clearing the sign bit keeps the result in 0..int.MaxValue.
		/// </summary>
		internal int NextInt()
		{
			uint mixed = randomStateA ^ (randomStateA << 11);
			randomStateA = randomStateB;
			randomStateB = randomStateC;
			randomStateC = randomStateD;
			randomStateD = randomStateD ^ (randomStateD >> 19) ^ (mixed ^ (mixed >> 8));
			return int.MaxValue & (int)randomStateD;
		}
		/// <summary>
		/// Hands out the bits of one state word one at a time, using formatVersion as a single-bit
		/// mask that moves from bit 31 down to bit 0. When the mask reaches 1, the next call draws
		/// a new word into randomStateE and resets the mask to 2^31. One draw therefore serves 32
		/// calls, and each call returns true when its bit is clear.
		/// </summary>
		internal bool NextBool()
		{
			if (formatVersion == 1)
			{
				uint mixed = randomStateA ^ (randomStateA << 11);
				randomStateA = randomStateB;
				randomStateB = randomStateC;
				randomStateC = randomStateD;
				randomStateE = randomStateD = randomStateD ^ (randomStateD >> 19) ^ (mixed ^ (mixed >> 8));
				formatVersion = 2147483648u;
				return (randomStateE & formatVersion) == 0;
			}
			return (randomStateE & (formatVersion >>= 1)) == 0;
		}
		/// <summary>
		/// ToFileTimeUtc counts 100-nanosecond ticks, so 10000000 is one second. If two ticks of
		/// this handler arrive less than a second apart, the process is terminated with exit code
		/// 1. Otherwise the time of this tick is stored for the next comparison.
		/// </summary>
		private static void OnClockTick(object sender, System.Timers.ElapsedEventArgs args)
		{
			if (Math.Abs(DateTime.Now.ToFileTimeUtc() - LastCheckTime.ToFileTimeUtc()) < 10000000)
			{
				TerminateProcess(GetCurrentProcess(), 1);
			}
			LastCheckTime = DateTime.Now;
		}
		/// <summary>
		/// A range that runs past either array returns false instead of throwing. A count of 0 with
		/// in-bounds offsets returns true.
		/// </summary>
		private static bool BytesMatchAt(byte[] first, byte[] second, int firstOffset, int secondOffset, int count)
		{
			if (firstOffset + count > first.Length || secondOffset + count > second.Length)
			{
				return false;
			}
			for (int i = 0; i < count; i++)
			{
				if (first[firstOffset + i] != second[secondOffset + i])
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// With Option40 set, Message09 is shown. With Option31 also set, the main window is first
		/// disabled. If IsValidated holds, a shutdown timer is also started, with ValidationStatus
		/// as its due time and a 30-second period. Option31 alone then ends the process with exit
		/// code 1 after any message, even when Option40 is clear. Failures to disable the window or
		/// to terminate are ignored.
		/// </summary>
		private static void ShowPrimaryNotice(ValidationOutcome outcome)
		{
			if (outcome.Option40)
			{
				string message = outcome.Message09;
				if (outcome.Option31)
				{
					if (IsValidated)
					{
						RefreshTimerHost.ShutdownTimer = new System.Threading.Timer(new RefreshTimerHost().OnTimer, null, ValidationStatus, 30000);
					}
					try
					{
						EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
					}
					catch
					{
					}
				}
				ShowMessage(message);
			}
			if (outcome.Option31)
			{
				try
				{
					TerminateProcess(GetCurrentProcess(), 1);
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// Same flow as ShowPrimaryNotice, but it is gated by Option42 and shows Message11. Callers
		/// use it for explicit refusals, while ShowPrimaryNotice covers failures.
		/// </summary>
		private static void ShowSecondaryNotice(ValidationOutcome outcome)
		{
			if (outcome.Option42)
			{
				string message = outcome.Message11;
				if (outcome.Option31)
				{
					if (IsValidated)
					{
						RefreshTimerHost.ShutdownTimer = new System.Threading.Timer(new System.Threading.TimerCallback(new RefreshTimerHost().OnTimer), null, ValidationStatus, 30000);
					}
					try
					{
						EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
					}
					catch
					{
					}
				}
				ShowMessage(message);
			}
			if (outcome.Option31)
			{
				try
				{
					TerminateProcess(GetCurrentProcess(), 1);
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// Checks out a seat through LicenseClient at server.Prefix. The request layout is: byte 0
		/// is 0, bytes 1-8 hold the nonce, byte 9 holds the machine key length, and bytes 10-13
		/// hold the payload length, followed by the key and then the payload. For example, a
		/// 58-byte key and a 100-byte payload make 14 + 58 + 100 = 172 bytes. A first response byte
		/// of 1 means denied, and an empty response means failed. Otherwise the response is
		/// decrypted in CBC mode with key and iv and signature-checked before it is parsed. Any
		/// exception, including bad padding or a key over 255 bytes, ends as NetworkLicenseFailed.
		/// </summary>
		internal static bool TryDecryptLicense(byte[] key, byte[] iv, byte[] payload, ValidationOutcome server, ValidationOutcome notice, ref LicenseStatus status, bool silent)
		{
			try
			{
				// The nonce must come back in the reply body; that is how a reply is tied to this
				// request.
				byte[] nonce = new byte[8];
				using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
				{
					generator.GetBytes(nonce);
				}
				ulong nonceValue = BitConverter.ToUInt64(nonce, 0);
				byte[] machineKey = Encoding.Unicode.GetBytes(GetComputerNameKey(true, true, true, true, true, true, true));
				// A non-empty override key that differs from the stored sentinel string replaces
				// the hardware-derived key.
				string overrideKey = GetOverrideKey();
				if (overrideKey != null && overrideKey.Length > 0 && overrideKey != ResourceStringReader.DecryptString(3976))
				{
					machineKey = Encoding.Unicode.GetBytes(overrideKey);
				}
				byte[] lengthBytes = BitConverter.GetBytes(payload.Length);
				byte[] request = new byte[14 + machineKey.Length + payload.Length];
				request[0] = 0;
				Array.Copy(nonce, 0, request, 1, 8);
				request[9] = Convert.ToByte(machineKey.Length);
				Array.Copy(lengthBytes, 0, request, 10, 4);
				Array.Copy(machineKey, 0, request, 14, machineKey.Length);
				Array.Copy(payload, 0, request, 14 + machineKey.Length, payload.Length);
				LicenseClient client = new LicenseClient(server.Prefix);
				byte[] response = client.Send(request);
				if (response != null && response.Length > 0 && response[0] == 1)
				{
					status = LicenseStatus.NetworkLicenseDenied;
					if (!silent)
					{
						ShowSecondaryNotice(notice);
					}
					return false;
				}
				if (response == null || response.Length == 0)
				{
					status = LicenseStatus.NetworkLicenseFailed;
					if (!silent)
					{
						ShowPrimaryNotice(notice);
					}
					return false;
				}
				byte[] decrypted = new byte[0];
				System.Security.Cryptography.SymmetricAlgorithm cipher = ResourceStringReader.CreateSymmetricAlgorithm();
				cipher.Mode = CipherMode.CBC;
				System.Security.Cryptography.ICryptoTransform decryptor = cipher.CreateDecryptor(key, iv);
				MemoryStream output = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
				cryptoStream.Write(response, 0, response.Length);
				cryptoStream.FlushFinalBlock();
				decrypted = output.ToArray();
				output.Close();
				cryptoStream.Close();
				if (notice.VerifySignature(decrypted))
				{
					// The decrypted data holds an Int32 signature length, then the signature, then
					// the body. The body holds a status byte (0 = granted), the 8-byte nonce echo
					// at 1, a 16-byte session GUID at 9, the seat count at 25 and the heartbeat
					// seconds at 29. A body shorter than 33 bytes throws inside BitConverter and
					// is caught as a failure.
					MemoryStream stream = new MemoryStream(decrypted);
					BinaryReader reader = new BinaryReader(stream);
					stream.Position = 0L;
					byte[] signature = reader.ReadBytes(reader.ReadInt32());
					byte[] body = reader.ReadBytes((int)(stream.Length - 4L - signature.Length));
					reader.Close();
					if (body.Length > 0 && body[0] == 0)
					{
						if (BytesMatchAt(nonce, body, 0, 1, 8))
						{
							byte[] sessionBytes = new byte[16];
							Array.Copy(body, 9, sessionBytes, 0, 16);
							Guid sessionGuid = new Guid(sessionBytes);
							int seatCount = BitConverter.ToInt32(body, 25);
							int heartbeatSeconds = BitConverter.ToInt32(body, 29);
							// Only one ActiveLicenseSession is kept, so the previous one is
							// released before its replacement is created. The heartbeat timer
							// fires first after heartbeatSeconds and then repeats with the same
							// period.
							if (ActiveLicenseSession.Current != null)
							{
								ActiveLicenseSession.Current.Release();
							}
							ActiveLicenseSession.Current = new ActiveLicenseSession(nonceValue, machineKey, sessionGuid, seatCount, server.Prefix, heartbeatSeconds, notice);
							ActiveLicenseSession.Current.HeartbeatTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ActiveLicenseSession.Current.OnHeartbeat), null, heartbeatSeconds * 1000, heartbeatSeconds * 1000);
							return true;
						}
						status = LicenseStatus.NetworkLicenseFailed;
						if (!silent)
						{
							ShowPrimaryNotice(notice);
						}
						return false;
					}
					status = LicenseStatus.NetworkLicenseDenied;
					if (!silent)
					{
						ShowSecondaryNotice(notice);
					}
					return false;
				}
				else
				{
					status = LicenseStatus.NetworkLicenseFailed;
					if (!silent)
					{
						ShowPrimaryNotice(notice);
					}
					return false;
				}
			}
			catch (Exception)
			{
				status = LicenseStatus.NetworkLicenseFailed;
				if (!silent)
				{
					ShowPrimaryNotice(notice);
				}
				return false;
			}
		}
		/// <summary>
		/// Releases every network session when the process exits. Errors are swallowed because
		/// nothing can be reported at that point.
		/// </summary>
		private static void OnProcessExit(object sender, EventArgs args)
		{
			try
			{
				NetworkLicenseSession.ReleaseAll(true);
			}
			catch
			{
			}
		}
		/// <summary>
		/// WCF counterpart of TryDecryptLicense. It talks to an ILicenseService over net.tcp at
		/// server.Suffix and returns the registered session id in sessionId, which is left empty on
		/// every failure path. The reply is not decrypted here. ValidationOutcome.VerifyResponse
		/// checks it, and it then has the same signature-and-body layout and the same status,
		/// nonce, GUID, seat and heartbeat offsets.
		/// </summary>
		internal static bool TryActivateOverNetwork(byte[] key, byte[] iv, ValidationOutcome server, ValidationOutcome notice, ref LicenseStatus status, bool silent, bool replaceSessions, out string sessionId, SecurityMode securityMode, NetworkCredential credential)
		{
			sessionId = "";
			try
			{
				// HasCachedData keeps the exit handler from being subscribed more than once,
				// however many activations run.
				if (!HasCachedData)
				{
					HasCachedData = true;
					AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
				}
				byte[] nonce = new byte[8];
				using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
				{
					generator.GetBytes(nonce);
				}
				ulong nonceValue = BitConverter.ToUInt64(nonce, 0);
				byte[] machineKey = Encoding.Unicode.GetBytes(GetComputerNameKey(true, true, true, true, true, true, true));
				string overrideKey = GetOverrideKey();
				if (overrideKey != null && overrideKey.Length > 0 && overrideKey != ResourceStringReader.DecryptString(3976))
				{
					machineKey = Encoding.Unicode.GetBytes(overrideKey);
				}
				// The request layout is: byte 0 is 0, bytes 1-8 hold the nonce, and byte 9 holds
				// the key length, followed by the key, then one byte for the machine name length
				// and the UTF-16 machine name. For example, a 58-byte key and the name PC01 (8
				// bytes) make 11 + 58 + 8 = 77 bytes, with the name length at index 68.
				byte[] machineName = Encoding.Unicode.GetBytes(Environment.MachineName);
				byte[] request = new byte[11 + machineKey.Length + machineName.Length];
				request[0] = 0;
				Array.Copy(nonce, 0, request, 1, 8);
				request[9] = Convert.ToByte(machineKey.Length);
				Array.Copy(machineKey, 0, request, 10, machineKey.Length);
				request[10 + machineKey.Length] = Convert.ToByte(machineName.Length);
				Array.Copy(machineName, 0, request, 11 + machineKey.Length, machineName.Length);
				EndpointAddress address = new EndpointAddress(new Uri(server.Suffix));
				NetTcpBinding binding = new NetTcpBinding(securityMode);
				binding.MaxConnections = 4500;
				ChannelFactory<ILicenseService> factory = new ChannelFactory<ILicenseService>(binding, address);
				if (credential != null)
				{
					factory.Credentials.Windows.ClientCredential = credential;
				}
				ILicenseService service = factory.CreateChannel();
				byte[] response = service.RequestLicense(request);
				if (response != null && response.Length > 0 && response[0] == 1)
				{
					status = LicenseStatus.NetworkLicenseDenied;
					if (!silent)
					{
						ShowSecondaryNotice(notice);
					}
					return false;
				}
				if (response == null || response.Length == 0)
				{
					status = LicenseStatus.NetworkLicenseFailed;
					if (!silent)
					{
						ShowPrimaryNotice(notice);
					}
					return false;
				}
				byte[] data = response;
				if (ValidationOutcome.VerifyResponse(data))
				{
					MemoryStream stream = new MemoryStream(data);
					BinaryReader reader = new BinaryReader(stream);
					stream.Position = 0L;
					byte[] signature = reader.ReadBytes(reader.ReadInt32());
					byte[] body = reader.ReadBytes((int)(stream.Length - 4L - signature.Length));
					reader.Close();
					if (body.Length > 0 && body[0] == 0)
					{
						if (BytesMatchAt(nonce, body, 0, 1, 8))
						{
							byte[] sessionBytes = new byte[16];
							Array.Copy(body, 9, sessionBytes, 0, 16);
							Guid sessionGuid = new Guid(sessionBytes);
							int seatCount = BitConverter.ToInt32(body, 25);
							int heartbeatSeconds = BitConverter.ToInt32(body, 29);
							// With replaceSessions set, all earlier sessions are closed before the
							// new one is registered. Otherwise the new session is added alongside
							// them.
							if (replaceSessions)
							{
								NetworkLicenseSession.CloseAll();
							}
							// The session keeps the channel, factory, endpoint, a fresh binding
							// with the same security mode and the credential. It then registers
							// under its own SessionId before its heartbeat timer starts.
							NetworkLicenseSession session = new NetworkLicenseSession(nonceValue, machineKey, sessionGuid, seatCount, server.Suffix, heartbeatSeconds, notice, service, factory);
							session.EndpointUri = server.Suffix;
							session.Binding = new System.ServiceModel.NetTcpBinding(securityMode);
							session.Binding.MaxConnections = 4500;
							session.Credential = credential;
							NetworkLicenseSession.Register(session.SessionId, session);
							session.HeartbeatTimer = new System.Threading.Timer(new System.Threading.TimerCallback(session.OnHeartbeat), null, heartbeatSeconds * 1000, heartbeatSeconds * 1000);
							sessionId = session.SessionId;
							return true;
						}
						status = LicenseStatus.NetworkLicenseFailed;
						if (!silent)
						{
							ShowPrimaryNotice(notice);
						}
						return false;
					}
					status = LicenseStatus.NetworkLicenseDenied;
					if (!silent)
					{
						ShowSecondaryNotice(notice);
					}
					return false;
				}
				else
				{
					status = LicenseStatus.NetworkLicenseFailed;
					if (!silent)
					{
						ShowPrimaryNotice(notice);
					}
					return false;
				}
			}
			catch (Exception)
			{
				status = LicenseStatus.NetworkLicenseFailed;
				if (!silent)
				{
					ShowPrimaryNotice(notice);
				}
				return false;
			}
		}
		private static void OnBackgroundWork(object sender, DoWorkEventArgs args)
		{
			RefreshLicenseState(true);
		}
		/// <summary>
		/// IsTrialExpired marks that a refresh has run, so later non-forced calls return at once.
		/// Records are gathered from the registry, the assembly folder and drives, and common
		/// application data, keeping the highest serial number. A non-forced call with a stored
		/// Company value restores the three identity keys from its backslash-separated parts. It
		/// also restores the machine key from Email, which holds Base64 of UTF-16 text.
		/// </summary>
		internal static void RefreshLicenseState(bool force)
		{
			if (IsTrialExpired && !force)
			{
				return;
			}
			IsTrialExpired = true;
			string licenseKey = "";
			bool loaded = false;
			LicenseRecord record = null;
			try
			{
				licenseKey = BuildLicenseKey(false);
				LoadRegistryLicense(ref record, null, licenseKey);
				LoadAssemblyLicense(ref record, System.Type.GetTypeFromHandle(TypeHandles.ResolveTypeHandle(33554544)), licenseKey);
				LoadFileLicense(ref record, null, licenseKey);
				if (!force && record != null && record.Company != null && record.Company.Length > 0)
				{
					string[] parts = record.Company.Split(new char[1]
					{
						'\\'
					}, StringSplitOptions.RemoveEmptyEntries);
					// A Company value with fewer than three parts throws here, is caught, and
					// leaves loaded false, so the keys are recomputed below.
					MachineId = parts[0].Trim();
					UserName = parts[1].Trim();
					ComputerName = parts[2].Trim();
					CachedMachineKey = Encoding.Unicode.GetString(Convert.FromBase64String(record.Email));
					loaded = true;
				}
			}
			catch
			{
			}
			if (GetSeed() == 1718264361)
			{
				loaded = false;
			}
			// On recompute, the machine key comes from the first non-empty of CachedBaseboardId,
			// ContactEmail and ActivationCode. If all three are empty, the earlier value stays.
			// The rebuilt record is saved so that later non-forced calls can load it.
			if (!loaded)
			{
				MachineId = GetMachineIdKey(true, true, true, true, true, true, false);
				UserName = GetUserNameKey(true, true, true, true, true, true, false);
				ComputerName = GetComputerNameKey(true, true, true, true, true, true, false);
				if (CachedBaseboardId != null && CachedBaseboardId.Length > 0)
				{
					CachedMachineKey = CachedBaseboardId;
				}
				else if (ContactEmail != null && ContactEmail.Length > 0)
				{
					CachedMachineKey = ContactEmail;
				}
				else if (ActivationCode != null && ActivationCode.Length > 0)
				{
					CachedMachineKey = ActivationCode;
				}
				if (record == null)
				{
					record = new LicenseRecord();
				}
				string[] values = new string[5]
				{
					MachineId,
					ResourceStringReader.DecryptString(524),
					UserName,
					ResourceStringReader.DecryptString(524),
					ComputerName
				};
				record.Company = string.Concat(values);
				record.Email = System.Convert.ToBase64String(Encoding.Unicode.GetBytes(CachedMachineKey));
				SaveLicenseState(ref record, System.Type.GetTypeFromHandle(TypeHandles.ResolveTypeHandle(33554544)), false, licenseKey);
			}
			// Only the first non-forced call that loads a stored record starts the 500 ms refresh
			// timer and subscribes to LicenseChanged. IsRegistered is checked under LockObject, so
			// concurrent callers cannot start two timers.
			bool lockTaken = false;
			try
			{
				Monitor.Enter(LockObject, ref lockTaken);
				if (!force && loaded && !IsRegistered)
				{
					IsRegistered = true;
					LicenseRefreshTimerHost.RefreshTimer = new System.Threading.Timer(LicenseRefreshTimerHost.OnRefreshTick, null, 500, 500);
					LicenseState.LicenseChanged += new LicenseState.LicenseEventHandler(DetachRefreshHandler);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(LockObject);
				}
			}
		}
		/// <summary>
		/// A one-shot handler: the first LicenseChanged event unsubscribes it, and IsActivated
		/// stops any later run. Removal works with a new delegate because delegates to the same
		/// static method compare equal.
		/// </summary>
		private static void DetachRefreshHandler()
		{
			if (!IsActivated)
			{
				IsActivated = true;
				try
				{
					LicenseState.LicenseChanged -= new LicenseState.LicenseEventHandler(DetachRefreshHandler);
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// Compares ProductKey with the 29-character computer-name key as six 4-character groups at
		/// offsets 0, 5, 10, 15, 20 and 25. Each enabled option whose group differs counts one
		/// mismatch. The groups at 10 and 20 are also accepted when IsKnownMacHash or IsKnownHash
		/// recognises them. The match flags record equality whatever the options, and only for the
		/// computer-name key. ProductKey must have at least 29 characters, or Substring throws. If
		/// the computer key is not 29 characters long, the method returns false with no fallbacks.
		/// </summary>
		internal static bool ValidateLicenseKey(int tolerance, ValidationOutcome outcome, ref bool matchesOption06, ref bool matchesOption07, ref bool matchesOption27, ref bool matchesOption25, ref bool matchesOption26, ref bool matchesOption08)
		{
			matchesOption06 = false;
			matchesOption07 = false;
			matchesOption27 = false;
			matchesOption25 = false;
			matchesOption26 = false;
			matchesOption08 = false;
			string text = GetComputerNameKey(outcome.Option06, outcome.Option07, outcome.Option27, outcome.Option25, outcome.Option26, outcome.Option08, true);
			if (text.Length == 29)
			{
				int mismatches = 0;
				if (outcome.Option26 && outcome.ProductKey.Substring(0, 4) != text.Substring(0, 4))
				{
					mismatches++;
				}
				if (outcome.ProductKey.Substring(0, 4) == text.Substring(0, 4))
				{
					matchesOption26 = true;
				}
				if (outcome.Option06 && outcome.ProductKey.Substring(5, 4) != text.Substring(5, 4))
				{
					mismatches++;
				}
				if (outcome.ProductKey.Substring(5, 4) == text.Substring(5, 4))
				{
					matchesOption06 = true;
				}
				if (outcome.Option07 && outcome.ProductKey.Substring(10, 4) != text.Substring(10, 4) && !IsKnownMacHash(outcome.ProductKey.Substring(10, 4)))
				{
					mismatches++;
				}
				if (outcome.ProductKey.Substring(10, 4) == text.Substring(10, 4))
				{
					matchesOption07 = true;
				}
				else if (IsKnownMacHash(outcome.ProductKey.Substring(10, 4)))
				{
					matchesOption07 = true;
				}
				if (outcome.Option27 && outcome.ProductKey.Substring(15, 4) != text.Substring(15, 4))
				{
					mismatches++;
				}
				if (outcome.ProductKey.Substring(15, 4) == text.Substring(15, 4))
				{
					matchesOption27 = true;
				}
				if (outcome.Option25 && outcome.ProductKey.Substring(20, 4) != text.Substring(20, 4) && !IsKnownHash(outcome.ProductKey.Substring(20, 4)))
				{
					mismatches++;
				}
				if (outcome.ProductKey.Substring(20, 4) == text.Substring(20, 4))
				{
					matchesOption25 = true;
				}
				else if (IsKnownHash(outcome.ProductKey.Substring(20, 4)))
				{
					matchesOption25 = true;
				}
				if (outcome.Option08 && outcome.ProductKey.Substring(25, 4) != text.Substring(25, 4))
				{
					mismatches++;
				}
				if (outcome.ProductKey.Substring(25, 4) == text.Substring(25, 4))
				{
					matchesOption08 = true;
				}
				// When the mismatches exceed TrialLength, the count is redone against the
				// user-name key. If it is still over, the machine-id key is tried, and then an
				// exact match with the override key resets it to 0. These recounts skip the
				// known-hash exceptions, and a fallback key that is not 29 characters long leaves
				// the previous count in place.
				if (outcome.TrialLength - mismatches < 0)
				{
					text = GetUserNameKey(outcome.Option06, outcome.Option07, outcome.Option27, outcome.Option25, outcome.Option26, outcome.Option08, true);
					if (text.Length == 29)
					{
						mismatches = 0;
						if (outcome.Option26 && outcome.ProductKey.Substring(0, 4) != text.Substring(0, 4))
						{
							mismatches++;
						}
						if (outcome.Option06 && outcome.ProductKey.Substring(5, 4) != text.Substring(5, 4))
						{
							mismatches++;
						}
						if (outcome.Option07 && outcome.ProductKey.Substring(10, 4) != text.Substring(10, 4))
						{
							mismatches++;
						}
						if (outcome.Option27 && outcome.ProductKey.Substring(15, 4) != text.Substring(15, 4))
						{
							mismatches++;
						}
						if (outcome.Option25 && outcome.ProductKey.Substring(20, 4) != text.Substring(20, 4))
						{
							mismatches++;
						}
						if (outcome.Option08 && outcome.ProductKey.Substring(25, 4) != text.Substring(25, 4))
						{
							mismatches++;
						}
					}
					if (outcome.TrialLength - mismatches < 0)
					{
						text = GetMachineIdKey(outcome.Option06, outcome.Option07, outcome.Option27, outcome.Option25, outcome.Option26, outcome.Option08, true);
						if (text.Length == 29)
						{
							mismatches = 0;
							if (outcome.Option26 && outcome.ProductKey.Substring(0, 4) != text.Substring(0, 4))
							{
								mismatches++;
							}
							if (outcome.Option06 && outcome.ProductKey.Substring(5, 4) != text.Substring(5, 4))
							{
								mismatches++;
							}
							if (outcome.Option07 && outcome.ProductKey.Substring(10, 4) != text.Substring(10, 4))
							{
								mismatches++;
							}
							if (outcome.Option27 && outcome.ProductKey.Substring(15, 4) != text.Substring(15, 4))
							{
								mismatches++;
							}
							if (outcome.Option25 && outcome.ProductKey.Substring(20, 4) != text.Substring(20, 4))
							{
								mismatches++;
							}
							if (outcome.Option08 && outcome.ProductKey.Substring(25, 4) != text.Substring(25, 4))
							{
								mismatches++;
							}
						}
						if (outcome.TrialLength - mismatches < 0)
						{
							text = GetOverrideKey();
							if (outcome.ProductKey == text && text != ResourceStringReader.DecryptString(3976))
							{
								mismatches = 0;
							}
						}
					}
				}
				// The final test uses tolerance, not TrialLength. For example, with three options
				// enabled and one group differing, mismatches is 1 and tolerance 1 passes.
				if (tolerance - mismatches >= 0)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Reads the derived key first and then LicenseKey2. Each read replaces the record only
		/// when it has a higher serial number.
		/// </summary>
		internal static void LoadRegistryLicenses(ref LicenseRecord record, string keyPath, bool includeDerived)
		{
			if (includeDerived)
			{
				LoadRegistryLicense(ref record, keyPath, DerivedKey);
			}
			LoadRegistryLicense(ref record, keyPath, LicenseKey2);
		}
		/// <summary>
		/// Opens HKCU at the given path plus the key name and separator. With no path, the primary
		/// slot is tried, then the secondary slot. On equal serial numbers the record already held
		/// is kept. A missing key, a missing value or a failed decrypt leaves the record unchanged.
		/// </summary>
		internal static void LoadRegistryLicense(ref LicenseRecord record, string keyPath, string keyName)
		{
			try
			{
				string primaryPath = KeyNames.KeySlot01;
				string secondaryPath = KeyNames.KeySlot03;
				string text = keyName + ResourceStringReader.DecryptString(524);
				RegistryKey registryKey = null;
				registryKey = Registry.CurrentUser;
				RegistryKey registryKey2 = null;
				if (keyPath == null)
				{
					registryKey2 = registryKey.OpenSubKey(primaryPath + text, writable: false);
					if (registryKey2 == null)
					{
						registryKey2 = registryKey.OpenSubKey(secondaryPath + text, writable: false);
					}
				}
				else
				{
					registryKey2 = registryKey.OpenSubKey(keyPath + text, writable: false);
				}
				if (registryKey2 != null)
				{
					LicenseRecord loaded = new LicenseRecord();
					loaded.DecryptAndParse((string)registryKey2.GetValue(ResourceStringReader.DecryptString(2884)), KeyBuffer, SeedBuffer);
					if (record == null)
					{
						record = loaded;
					}
					if (loaded.SerialNumber > record.SerialNumber)
					{
						record = loaded;
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// First reads the license file next to the assembly. Then it searches the Personal folder
		/// and every ready drive whose format and type match the stored strings. The default file
		/// name is LicenseKey2, replaced by a non-empty keyName.
		/// </summary>
		internal static void LoadAssemblyLicense(ref LicenseRecord record, System.Type type, string keyName)
		{
			string fileName = LicenseKey2;
			if (keyName != null && keyName.Length > 0)
			{
				fileName = keyName;
			}
			try
			{
				if (ResourceStringReader.GetAssemblyPath(type.Assembly).ToString().Length > 0 && System.IO.File.Exists(ResourceStringReader.GetAssemblyPath(type.Assembly).ToString()))
				{
					LicenseRecord loaded = new LicenseRecord();
					string text = TryReadLicenseFile(Path.GetDirectoryName(ResourceStringReader.GetAssemblyPath(type.Assembly).ToString()), fileName);
					if (text != null && text.Length > 0)
					{
						loaded.DecryptAndParse(text, KeyBuffer, SeedBuffer);
						if (record == null)
						{
							record = loaded;
						}
						if (loaded.SerialNumber > record.SerialNumber)
						{
							record = loaded;
						}
					}
				}
			}
			catch
			{
			}
			try
			{
				// The search start letter comes from the first UTF-8 byte of the file name. Values
				// above 26 keep only their low four bits, and 64 is then added. For example, a
				// (97) becomes 1 and then 65, which is A. An empty name throws here and skips the
				// drive search.
				int startLetter = Encoding.UTF8.GetBytes(fileName)[0];
				startLetter &= 0xFF;
				if (startLetter > 26)
				{
					startLetter &= 0xF;
				}
				startLetter += 64;
				ScanDriveForLicense(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName, startLetter, ref record);
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo driveInfo in drives)
				{
					try
					{
						if (driveInfo.IsReady && driveInfo.DriveFormat == ResourceStringReader.DecryptString(3980) && driveInfo.DriveType.ToString().ToUpper() == ResourceStringReader.DecryptString(3984))
						{
							ScanDriveForLicense(driveInfo.Name, fileName, startLetter, ref record);
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Tries up to 26 letters, starting one past startLetter and wrapping from Z (90) to A
		/// (65). For startLetter 65 it tries B through Z, then A. It stops at the first letter that
		/// has a matching directory and reads only the first such directory, whether or not a
		/// record is found. An exception from GetDirectories ends the whole scan.
		/// </summary>
		private static void ScanDriveForLicense(string root, string fileName, int startLetter, ref LicenseRecord record)
		{
			try
			{
				byte letter = (byte)startLetter;
				for (int i = 0; i < 26; i++)
				{
					letter++;
					if (letter > 90)
					{
						letter = 65;
					}
					string[] directories = System.IO.Directory.GetDirectories(root, Encoding.ASCII.GetString(new byte[1]
					{
						letter
					}) + ResourceStringReader.DecryptString(764));
					if (directories == null || directories.Length <= 0)
					{
						continue;
					}
					try
					{
						LicenseRecord loaded = new LicenseRecord();
						string text = TryReadLicenseFile(directories[0], fileName);
						if (text != null && text.Length > 0)
						{
							loaded.DecryptAndParse(text, KeyBuffer, SeedBuffer);
							if (record == null)
							{
								record = loaded;
							}
							if (loaded.SerialNumber > record.SerialNumber)
							{
								record = loaded;
							}
						}
						break;
					}
					catch
					{
						break;
					}
				}
			}
			catch
			{
			}
		}
		/// <summary>
		/// Reads LicenseKey2 before the derived key, the reverse of the registry order. When serial
		/// numbers are equal, the first record found here is kept.
		/// </summary>
		internal static void LoadFileLicenses(ref LicenseRecord record, string folder, bool includeDerived)
		{
			LoadFileLicense(ref record, folder, LicenseKey2);
			if (includeDerived)
			{
				LoadFileLicense(ref record, folder, DerivedKey);
			}
		}
		/// <summary>
		/// The path joins CommonApplicationData, the subfolder and the file name with no separator
		/// added, so the subfolder must supply its own separators. The file bytes are read as
		/// UTF-16 text before they are decrypted.
		/// </summary>
		internal static void LoadFileLicense(ref LicenseRecord record, string folder, string fileName)
		{
			try
			{
				string subFolder = KeyNames.KeySlot04;
				if (folder != null)
				{
					subFolder = folder;
				}
				if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + subFolder + fileName))
				{
					LicenseRecord loaded = new LicenseRecord();
					loaded.DecryptAndParse(Encoding.Unicode.GetString(ReadAllBytesFrom(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + subFolder + fileName)), KeyBuffer, SeedBuffer);
					if (record == null)
					{
						record = loaded;
					}
					if (loaded.SerialNumber > record.SerialNumber)
					{
						record = loaded;
					}
				}
			}
			catch
			{
			}
		}
	}
}
