// Stand-in for the licence server (not a defect): it grants nothing. It listens on this machine only, for the
// plug-in's LicenseClient (TCP: an Int32 length, then the bytes, each way) and for its WCF ILicenseService
// (net.tcp), and answers every request with a refusal, the single byte 1. It keeps the last request it was sent.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;

[ServiceContract]
public interface ILicenseService
{
	[OperationContract]
	byte[] RequestLicense(byte[] request);
}

[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
public sealed class LicenseServer : ILicenseService, IDisposable
{
	private readonly TcpListener listener;
	private ServiceHost host;

	public byte[] LastRequest { get; private set; }

	/// <summary>Listens on 127.0.0.1 at the given port (LicenseClient) and, when a service port is given, at net.tcp://127.0.0.1:servicePort/LicenseService.</summary>
	public LicenseServer(int port, int servicePort = 0)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
		if (servicePort > 0)
		{
			host = new ServiceHost(this);
			host.AddServiceEndpoint(typeof(ILicenseService), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + servicePort + "/LicenseService");
			host.Open();
		}
	}

	public byte[] RequestLicense(byte[] request)
	{
		LastRequest = request;
		return new byte[] { 1 };
	}

	private void Serve()
	{
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); }
			catch (SocketException) { return; }
			catch (ObjectDisposedException) { return; }
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					var reader = new BinaryReader(stream);
					byte[] reply = RequestLicense(reader.ReadBytes(reader.ReadInt32()));
					var writer = new BinaryWriter(stream);
					writer.Write(reply.Length);
					writer.Write(reply);
					writer.Flush();
				}
				catch (IOException)
				{
				}
			}
		}
	}

	public void Dispose()
	{
		listener.Stop();
		if (host != null) host.Close();
	}

	/// <summary>Runs the stand-in until it is ended: LicenseServer.exe [port] [servicePort], by default 27900 and 27901.</summary>
	public static void Main(string[] args)
	{
		new LicenseServer(args.Length > 0 ? int.Parse(args[0]) : 27900, args.Length > 1 ? int.Parse(args[1]) : 27901);
		Console.WriteLine("Licence server stand-in on 127.0.0.1: refusing every request until it is ended.");
		Thread.Sleep(Timeout.Infinite);
	}
}
