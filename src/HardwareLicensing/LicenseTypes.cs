using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using App.Resources;
using f;

namespace HardwareLicensing
{
	internal enum LicenseStatus { Valid, NotFound, Inactive, Expired, KeyMismatch, NetworkLicenseDenied, NetworkLicenseFailed }

	/// <summary>The licence that the provider grants.</summary>
	internal sealed class LicenseStub : License
	{
		private readonly string key;
		internal LicenseStub(LicenseProvider provider, string key) { Provider = provider; this.key = key; }
		internal LicenseProvider Provider { get; }
		public override string LicenseKey => key;
		public override void Dispose() { }
	}

	/// <summary>Resolves a type-definition token of this assembly; a token it does not hold names the provider itself.</summary>
	internal static class TypeHandles
	{
		internal static RuntimeTypeHandle ResolveTypeHandle(int token)
		{
			try
			{
				return typeof(ActivationLicenseProvider).Module.ResolveType(token).TypeHandle;
			}
			catch (ArgumentException)
			{
				return typeof(ActivationLicenseProvider).TypeHandle;
			}
		}
	}

	/// <summary>An RSA public key that checks SHA-256 signatures.</summary>
	internal sealed class SignatureKey
	{
		private readonly RSACryptoServiceProvider rsa;
		internal SignatureKey(int keySize) { rsa = new RSACryptoServiceProvider(keySize); }
		internal void FromXmlString(string xml) => rsa.FromXmlString(xml);
		internal bool VerifyData(byte[] data, byte[] signature) => rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature);
	}

	/// <summary>The leading part of the IP helper's IP_ADAPTER_INFO, up to the hardware address.</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct AdapterInfoBuffer
	{
		internal IntPtr Next;
		internal int ComboIndex;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		internal string AdapterName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
		internal string Description;
		internal uint DataLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		internal byte[] AddressBytes;
	}

	internal partial class ActivationLicenseProvider
	{
		internal partial class ValidationOutcome
		{
			/// <summary>Checks a signed server reply (Int32 signature length, signature, body) with the validator key.</summary>
			internal static bool VerifyResponse(byte[] data)
			{
				try
				{
					using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
					{
						byte[] signature = reader.ReadBytes(reader.ReadInt32());
						byte[] content = reader.ReadBytes((int)(data.Length - 4 - signature.Length));
						SignatureKey key = Validator ?? CreateSignatureKey(ResourceStringReader.DecryptString(4020), 2048);
						return ActivationLicenseProvider.VerifySignature(key, content, signature);
					}
				}
				catch
				{
					return false;
				}
			}
		}
	}

	/// <summary>Ends the process when a refused licence's grace runs out.</summary>
	internal sealed class RefreshTimerHost
	{
		internal static Timer ShutdownTimer;
		internal void OnTimer(object state)
		{
			try
			{
				ActivationLicenseProvider.TerminateProcess(ActivationLicenseProvider.GetCurrentProcess(), 1);
			}
			catch
			{
			}
		}
	}

	/// <summary>Tells the licence state's listeners, every tick, that the stored licence may have changed.</summary>
	internal static class LicenseRefreshTimerHost
	{
		internal static Timer RefreshTimer;
		internal static void OnRefreshTick(object state) => Activation.LicenseState.Refresh();
	}

	/// <summary>A seat held from the licence server over LicenseClient: kept alive by heartbeats, given back on release.</summary>
	internal sealed class ActiveLicenseSession
	{
		internal static ActiveLicenseSession Current;
		internal Timer HeartbeatTimer;
		private readonly ulong nonce;
		private readonly byte[] machineKey;
		private readonly Guid session;
		private readonly string server;
		private readonly ActivationLicenseProvider.ValidationOutcome notice;

		internal ActiveLicenseSession(ulong nonce, byte[] machineKey, Guid session, int seats, string server, int heartbeatSeconds, ActivationLicenseProvider.ValidationOutcome notice)
		{
			this.nonce = nonce;
			this.machineKey = machineKey;
			this.session = session;
			this.server = server;
			this.notice = notice;
		}

		/// <summary>A session request: the operation byte, the nonce, then the session Guid.</summary>
		internal static byte[] Request(byte operation, ulong nonce, Guid session)
		{
			byte[] request = new byte[25];
			request[0] = operation;
			BitConverter.GetBytes(nonce).CopyTo(request, 1);
			session.ToByteArray().CopyTo(request, 9);
			return request;
		}

		private byte[] Request(byte operation) => Request(operation, nonce, session);

		internal void OnHeartbeat(object state)
		{
			byte[] reply = new LicenseClient(server).Send(Request(2));
			if (reply == null || reply.Length == 0 || reply[0] != 0)
			{
				HeartbeatTimer?.Dispose();
				ActivationLicenseProvider.ShowMessage(notice.Message11);
			}
		}

		internal void Release()
		{
			HeartbeatTimer?.Dispose();
			new LicenseClient(server).Send(Request(3));
		}
	}

	/// <summary>A seat held from the licence service over WCF; the registry of open sessions is kept here.</summary>
	internal sealed class NetworkLicenseSession
	{
		private static readonly Dictionary<string, NetworkLicenseSession> sessions = new Dictionary<string, NetworkLicenseSession>();
		internal Timer HeartbeatTimer;
		internal string EndpointUri;
		internal NetTcpBinding Binding;
		internal NetworkCredential Credential;
		internal readonly string SessionId;
		private readonly ulong nonce;
		private readonly Guid session;
		private readonly ActivationLicenseProvider.ValidationOutcome notice;
		private readonly ILicenseService service;
		private readonly ChannelFactory<ILicenseService> factory;

		internal NetworkLicenseSession(ulong nonce, byte[] machineKey, Guid session, int seats, string uri, int heartbeatSeconds, ActivationLicenseProvider.ValidationOutcome notice, ILicenseService service, ChannelFactory<ILicenseService> factory)
		{
			this.nonce = nonce;
			this.session = session;
			this.notice = notice;
			this.service = service;
			this.factory = factory;
			SessionId = session.ToString();
		}

		internal static void Register(string id, NetworkLicenseSession session)
		{
			lock (sessions) sessions[id] = session;
		}

		private byte[] Request(byte operation) => ActiveLicenseSession.Request(operation, nonce, session);

		internal void OnHeartbeat(object state)
		{
			try
			{
				byte[] reply = service.RequestLicense(Request(2));
				if (reply != null && reply.Length > 0 && reply[0] == 0) return;
			}
			catch
			{
			}
			HeartbeatTimer?.Dispose();
			ActivationLicenseProvider.ShowMessage(notice.Message11);
		}

		/// <summary>Closes the channels of every open session.</summary>
		internal static void CloseAll() => ReleaseAll(false);

		/// <summary>Closes every open session, first giving its seat back to the service when asked.</summary>
		internal static void ReleaseAll(bool giveBack)
		{
			NetworkLicenseSession[] open;
			lock (sessions)
			{
				open = new NetworkLicenseSession[sessions.Count];
				sessions.Values.CopyTo(open, 0);
				sessions.Clear();
			}
			foreach (NetworkLicenseSession s in open)
			{
				s.HeartbeatTimer?.Dispose();
				try
				{
					if (giveBack) s.service.RequestLicense(s.Request(3));
					s.factory.Close();
				}
				catch
				{
					s.factory.Abort();
				}
			}
		}
	}
}

namespace Activation
{
	/// <summary>Whether a licence was asked for, and who listens for licence changes.</summary>
	internal static class LicenseState
	{
		internal delegate void LicenseEventHandler();
		internal static event LicenseEventHandler LicenseChanged;
		internal static bool IsRequested;
		internal static void Refresh() => LicenseChanged?.Invoke();
	}
}

namespace f
{
	/// <summary>The licence service's WCF contract.</summary>
	[ServiceContract]
	internal interface ILicenseService
	{
		[OperationContract]
		byte[] RequestLicense(byte[] request);
	}

	/// <summary>Sends one request to the licence server at "host:port" over TCP: an Int32 length, then the bytes; reads the reply the same way.</summary>
	internal sealed class LicenseClient
	{
		private readonly string address;
		internal LicenseClient(string address) { this.address = address; }

		/// <summary>The reply, or null when the server can't be reached or answers nothing within five seconds.</summary>
		internal byte[] Send(byte[] request)
		{
			try
			{
				int colon = address.LastIndexOf(':');
				using (TcpClient client = new TcpClient())
				{
					if (!client.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))).Wait(5000)) return null;
					client.ReceiveTimeout = client.SendTimeout = 5000;
					NetworkStream stream = client.GetStream();
					BinaryWriter writer = new BinaryWriter(stream);
					writer.Write(request.Length);
					writer.Write(request);
					writer.Flush();
					BinaryReader reader = new BinaryReader(stream);
					return reader.ReadBytes(reader.ReadInt32());
				}
			}
			catch
			{
				return null;
			}
		}
	}
}
