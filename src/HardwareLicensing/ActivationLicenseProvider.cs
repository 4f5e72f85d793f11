/*
 * Supplies component licenses to the .NET LicenseManager by running ValidateLicense, either
 * directly in GetLicense or from the one-time InitializeLicensing. Both paths then refresh
 * Activation.LicenseState. Calls that touch the shared static state are serialised on SyncLock,
 * and a static IsLicensing flag turns a nested GetLicense into an empty LicenseStub. Helper
 * methods build file paths and messages from decrypted resource strings and the assembly name,
 * hash strings to hex, and run a per-instance xorshift generator seeded through SeedRandom.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Management;
using System.Timers;
using System.Collections;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.ServiceModel;
using App.Resources;

namespace HardwareLicensing {
	/// <summary>
	/// 类库的许可控制
	/// </summary>
	[DesignTimeVisible( false )]
	internal partial class ActivationLicenseProvider : LicenseProvider
	{
		#region 常量定义
		private const int SeedValue = 1718264361;
		private const double RandomScaleHigh = 4.656612873077393E-10;
		private const double RandomScaleLow = 2.3283064365386963E-10;
		private const uint XorShiftSeedY = 842502087U;
		private const uint XorShiftSeedZ = 3579807591U;
		private const uint XorShiftSeedW = 273326509U;
		private const uint Bit30Mask = 1073741824U;
		private const uint SignBitMask = 2147483648U;
		/// <summary>
		/// StateReady and StateSuccess both equal 1U, and StateBusy and StateFailed both equal 2U,
		/// so these values can only be told apart by which field or check uses them.
		/// </summary>
		private const uint StateReady = 1U;
		private const uint StateBusy = 2U;
		private const uint StateSuccess = 1U;
		private const uint StateFailed = 2U;
		private const uint StateExpired = 3U;
		private const uint StateRevoked = 4U;
		#endregion
		#region 数据定义
		/// <summary>
		/// Lock object shared by RunLicenseWork, OnWorkCompleted and InitializeLicensing, so
		/// validation and the state refresh never overlap on these paths.
		/// </summary>
		internal static object SyncLock;
		internal static object SyncRoot;
		private static SortedList ValidationCache;
		private static SortedList LicenseCache;
		/// <summary>
		/// Re-entrancy guard for GetLicense: while it is true, further calls get an empty stub
		/// instead of validating again.
		/// </summary>
		private static bool IsLicensing;
		private static bool IsInitialized;

		internal static byte[] EncryptedKey;

		/// <summary>
		/// Per-instance generator state, written by SeedRandom and advanced by NextRandom; a new
		/// provider instance starts with all of it at zero until seeded.
		/// </summary>
		private uint randomStateA;
		private uint randomStateB;
		private uint randomStateC;
		private uint randomStateD;
		private uint randomStateE;

		internal static byte[] KeyBuffer;
		internal static byte[] SeedBuffer;

		internal static string HashPrefix;
		internal static string LicenseKey;

		private static System.Timers.Timer CheckTimer;
		private static DateTime LastCheckTime;

		private static byte[] CachedData;

		private static bool HasCachedData;

		private static string MachineId;
		private static string UserName;
		private static string ComputerName;
		private static string CachedMachineKey;
		private static bool IsTrialExpired;
		private static bool IsRegistered;

		private static object LockObject;
		private static bool IsActivated;
		internal static bool IsValidated;
		internal static int ValidationStatus;
		internal static ValidationOutcome ValidationResult;
		private static string ActivationUrl;
		internal static string LicenseKey2;
		internal static string DerivedKey;
		private static string ActivationCode;

		private static bool IsOnline;

		private static string CachedBaseboardId;
		private static bool BaseboardIdLoaded;
		private static string CachedDiskId;
		private static bool DiskIdLoaded;
		private static string CachedMacAddress;
		private static bool HasSignature;
		private static Hashtable KnownMacHashes;
		private static string CachedMotherboardId;
		private static bool IsLicenseValid;
		private static string CachedSystemUuid;
		private static bool HasExpiry;
		private static string ContactEmail;
		private static bool HasContactEmail;
		private static Hashtable CustomerData;
		private static string CustomerName;
		private static bool HasCustomerName;
		private static string CustomerCompany;
		private static bool HasCustomerCompany;
		#endregion
		#region 外部函数
		[DllImport("user32.dll", EntryPoint = "EnableWindow")]
		internal static extern bool EnableWindow(IntPtr hWnd, bool enable);

		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		public static extern uint GetModuleFileName([In] IntPtr module, [Out] StringBuilder fileName, [In] [MarshalAs(UnmanagedType.U4)] int size);

		[DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool TerminateProcess(IntPtr process, int exitCode);

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
		private static extern uint GetFileSize(uint file, IntPtr fileSizeHigh);

		[DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
		private static extern uint ReadFile(uint file, byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped);

		[DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
		private static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "CreateFile")]
		private static extern IntPtr CreateFileHandle(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
		private static extern bool WriteFile(uint file, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped);

		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		private static extern bool CloseHandle(uint handle);

		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
		internal static extern int GetAdaptersInfo(IntPtr adapterInfo, ref long size);
		#endregion
		#region 方法定义
		[ MethodImpl( MethodImplOptions.NoInlining )]
		static ActivationLicenseProvider()
		{
			// Every shared static is given a known empty or false value here, before any member
			// runs, so later code can compare against "" or empty arrays rather than null;
			// ValidationStatus starts at -1 and ValidationResult and ActivationUrl start as null.
			SyncLock = new object();
			SyncRoot = new object();
			ValidationCache = new SortedList();
			LicenseCache = new SortedList();
			IsLicensing = false;
			IsInitialized = false;
			EncryptedKey = new byte[0];
			KeyBuffer = new byte[32];
			SeedBuffer = new byte[16];
			HashPrefix = "";
			LicenseKey = "";
			CachedData = new byte[0];
			HasCachedData = false;
			MachineId = string.Empty;
			UserName = string.Empty;
			ComputerName = string.Empty;
			CachedMachineKey = string.Empty;
			IsTrialExpired = false;
			IsRegistered = false;
			LockObject = new object();
			IsActivated = false;
			IsValidated = false;
			ValidationStatus = -1;
			ValidationResult = null;
			ActivationUrl = null;
			LicenseKey2 = "";
			DerivedKey = "";
			ActivationCode = "";
			IsOnline = false;
			CachedBaseboardId = "";
			BaseboardIdLoaded = false;
			CachedDiskId = "";
			DiskIdLoaded = false;
			CachedMacAddress = "";
			HasSignature = false;
			KnownMacHashes = new Hashtable();
			CachedMotherboardId = "";
			IsLicenseValid = false;
			CachedSystemUuid = "";
			HasExpiry = false;
			ContactEmail = "";
			HasContactEmail = false;
			CustomerData = new Hashtable();
			CustomerName = "";
			HasCustomerName = false;
			CustomerCompany = "";
			HasCustomerCompany = false;
		}

		private static int GetSeed()
		{
			return SeedValue;
		}

		private void RunLicenseWork(object e, DoWorkEventArgs x)
		{
			// The argument array is packed by GetLicense in the fixed order context, type,
			// instance, flag; the casts depend on that order, and the fourth item is unboxed
			// directly, so it must be a bool.
			object[] y = (object[])x.Argument;
			LicenseContext @as = y[0] as LicenseContext;
			Type by = y[1] as Type;
			object @do = y[2];
			bool @if = (bool)y[3];
			bool @in = false;
			object @is = null;
			try
			{
				// The ref-bool overload of Monitor.Enter records whether the lock was really
				// taken, so the finally block releases it only in that case.
				Monitor.Enter(@is = SyncLock,ref @in);
				x.Result = ValidateLicense(@as, by, @do, @if,false,false,false,"","",null,false,false,false);
			}
			finally
			{
				if (@in) Monitor.Exit(@is);
			}
		}

		private void OnWorkCompleted(object e, RunWorkerCompletedEventArgs x)
		{
			bool y = false;
			object @as = null;
			try
			{
				Monitor.Enter(@as = SyncLock,ref y);
				// Runs after the worker finishes and refreshes the shared license state under the
				// same lock that guarded validation.
				Activation.LicenseState.Refresh();
			}
			finally
			{
				if (y) Monitor.Exit(@as);
			}
		}

		public override License GetLicense( LicenseContext e, Type x, object y, bool @as )
		{
			// The request is recorded before the re-entrancy check, so even a nested call that
			// returns a stub marks the state as requested.
			Activation.LicenseState.IsRequested = true;
			if (IsLicensing)
			{
				return new LicenseStub(this, "");
			}
			IsLicensing = true;
			bool by = true;
			// In design-time usage the background path is never taken, so the designer always gets
			// the result of a synchronous validation.
			if (e != null && e.UsageMode == LicenseUsageMode.Designtime)
			{
				by = false;
			}
			// The background worker runs only when GetSeed() differs from SeedValue and the
			// context is not design time; the caller then gets an empty stub immediately while
			// validation finishes on another thread.
			if ( GetSeed() != SeedValue )
			{
				if ( by )
				{
					BackgroundWorker @do = new BackgroundWorker();
					@do.DoWork += new DoWorkEventHandler( RunLicenseWork );
					@do.RunWorkerCompleted += new RunWorkerCompletedEventHandler( OnWorkCompleted );
					@do.RunWorkerAsync( new object[] { e, x, y, @as } );
					return new LicenseStub(this, "");
				}
			}
			License @if;
			try
			{
				@if = ValidateLicense(e, x, y, @as,false,false,false,"","",null,false,false,false);
			}
			finally
			{
				// The finally clears the guard even if ValidateLicense throws; in that case the
				// exception propagates and the Refresh below is skipped.
				IsLicensing = false;
			}
			Activation.LicenseState.Refresh();
			return @if;
		}

		internal static void InitializeLicensing()
		{
			// The flag is set before validation runs, so later calls return at once, even if this
			// first validation throws.
			if (!IsInitialized)
			{
				IsInitialized = true;
				bool e = false;
				try
				{
					Monitor.Enter(SyncLock,ref e);
					// Validates against the provider's own type with a null context, and passes
					// true for both the instance and the flag that GetLicense forwards as its last
					// argument.
					new ActivationLicenseProvider().ValidateLicense(null,typeof(ActivationLicenseProvider),true, true,false,false,false,"","",null,false,false,false);
					Activation.LicenseState.Refresh();
				}
				finally
				{
					if (e) Monitor.Exit(SyncLock);
				}
			}
		}

		internal static string FormatLicenseError(string e)
		{
			string text = GetLicenseDirectory(LicenseManager.CurrentContext);
			// Format argument {0} is the license directory and {1} is the assembly name, a
			// decrypted joining string and the caller's text; FormatLicenseWarning builds the same
			// pieces with a different format string.
			return string.Format(ResourceStringReader.DecryptString(3952), text, (typeof(ActivationLicenseProvider).Assembly.GetName().Name + ResourceStringReader.DecryptString(884) + e));
		}

		internal static string FormatLicenseWarning(string e)
		{
			string text = GetLicenseDirectory(LicenseManager.CurrentContext);
			return string.Format(ResourceStringReader.DecryptString(3956), text, (typeof(ActivationLicenseProvider).Assembly.GetName().Name + ResourceStringReader.DecryptString(884) + e));
		}

		internal static string FormatTempFileName(string e)
		{
			// Uses the same format string as FormatLicenseError, but with the user's temp
			// directory in place of the license directory.
			return string.Format(ResourceStringReader.DecryptString(3952), Path.GetTempPath(), (typeof(ActivationLicenseProvider).Assembly.GetName().Name + ResourceStringReader.DecryptString(884) + e));
		}

		internal static string ComputeHexHash(string e)
		{
			// Null or empty input returns an empty string without hashing.
			if ((object)e == null || e.Length == 0)
			{
				return string.Empty;
			}
			// Encoding.Default is the system ANSI code page on .NET Framework, so the same text
			// can hash differently on machines with different code pages.
			byte[] bytes = Encoding.Default.GetBytes(e);
			byte[] buffer = ResourceStringReader.ComputeHash( bytes );
			// BitConverter.ToString yields hex byte pairs joined by hyphens; the decrypted
			// resource string is then removed from that text.
			return BitConverter.ToString(buffer).Replace(ResourceStringReader.DecryptString(2064), "");
		}

		internal static string GetLicenseDirectory(LicenseContext e)
		{
			string text = null;
			if (e != null)
			{
				// At design time the type resolution service can report where the assembly lives;
				// if the context, the service or the path is missing, the method falls back to the
				// assembly's own location.
				ITypeResolutionService typeResolutionService = (ITypeResolutionService)e.GetService(typeof(ITypeResolutionService));
				if (typeResolutionService != null)
				{
					text = Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(typeof(ActivationLicenseProvider).Assembly.GetName()));
				}
			}
			if ((object)text != null)
			{
				return text;
			}
			text = typeof(ActivationLicenseProvider).Assembly.CodeBase;
			// If CodeBase starts with the decrypted prefix, that prefix is stripped; otherwise the
			// module's fully qualified file name is used instead.
			if (text.StartsWith(ResourceStringReader.DecryptString(3960)))
			{
				text = text.Replace(ResourceStringReader.DecryptString(3960), "");
			}
			else
			{
				text = typeof(ActivationLicenseProvider).Module.FullyQualifiedName;
			}
			return Path.GetDirectoryName(text);
		}

		internal void SeedRandom(int e)
		{
			// Only the first state word takes the seed; the other three are fixed constants, so
			// equal seeds always give the same sequence.
			randomStateA = (uint)e;
			randomStateB = 842502087U;
			randomStateC = 3579807591U;
			randomStateD = 273326509U;
		}

		internal int NextRandom()
		{
			// One xorshift step with shifts 11, 8 and 19: the four words move down one place and
			// the newest word mixes the oldest with the previous newest.
			uint num = randomStateA ^ randomStateA << 11;
			randomStateA = randomStateB;
			randomStateB = randomStateC;
			randomStateC = randomStateD;
			randomStateD ^= randomStateD >> 19 ^ (num ^ num >> 8);
			// The sign bit is masked off so the result fits a non-negative int; int.MaxValue is
			// rejected and another value is drawn, so results range from 0 to 2147483646.
			uint num2 = randomStateD & 2147483647U;
			if (num2 == 2147483647U)
			{
				return NextRandom();
			}
			return (int)num2;
		}
		#endregion
	}
}
