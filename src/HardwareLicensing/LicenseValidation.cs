using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using App.Resources;
using Microsoft.Win32;

namespace HardwareLicensing
{
	internal partial class ActivationLicenseProvider
	{
		[DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetVolumeInformation(string rootPath, StringBuilder volumeName, int volumeNameSize, out uint serialNumber, out uint maxComponentLength, out uint flags, StringBuilder fileSystemName, int fileSystemNameSize);

		/// <summary>
		/// Loads this machine's licence records and grants a licence only for a valid one: issued (a serial number),
		/// active, within its dates, and issued to this machine's key. Where the outcome names a licence server, a
		/// record that fails asks the server. Otherwise the caller's choice decides: a LicenseException, or null.
		/// </summary>
		internal License ValidateLicense(LicenseContext context, Type type, object instance, bool allowExceptions, bool silent, bool replaceSessions, bool force, string keyPath, string folder, NetworkCredential credential, bool includeDerived, bool secure, bool useService)
		{
			RefreshLicenseState(force);
			BuildLicenseKey(true);
			LicenseRecord record = null;
			LoadRegistryLicenses(ref record, keyPath.Length > 0 ? keyPath : null, includeDerived);
			LoadFileLicenses(ref record, folder.Length > 0 ? folder : null, includeDerived);
			LoadAssemblyLicense(ref record, type, LicenseKey2);
			ValidationOutcome outcome = ValidationResult ?? new ValidationOutcome();
			if (outcome.Prefix.Length == 0) outcome.Prefix = ConfigurationManager.AppSettings["LicenseServer"] ?? "";
			if (outcome.Suffix.Length == 0) outcome.Suffix = ConfigurationManager.AppSettings["LicenseService"] ?? "";
			LicenseStatus status = LicenseStatus.NotFound;
			if (record != null)
			{
				DateTime today = DateTime.Today;
				bool m06 = false, m07 = false, m27 = false, m25 = false, m26 = false, m08 = false;
				outcome.ProductKey = record.OwnerName;
				if (record.SerialNumber == 0) status = LicenseStatus.NotFound;
				else if (!record.Active) status = LicenseStatus.Inactive;
				else if (today < record.StartDate || today > record.ExpiryDate) status = LicenseStatus.Expired;
				else if (record.OwnerName.Length != 29 || !ValidateLicenseKey(outcome.TrialLength, outcome, ref m06, ref m07, ref m27, ref m25, ref m26, ref m08)) status = LicenseStatus.KeyMismatch;
				else status = LicenseStatus.Valid;
			}
			if (status != LicenseStatus.Valid && outcome.Prefix.Length > 0 && !useService)
			{
				if (TryDecryptLicense(KeyBuffer, SeedBuffer, Encoding.Unicode.GetBytes(LicenseKey2), outcome, outcome, ref status, silent)) status = LicenseStatus.Valid;
			}
			else if (status != LicenseStatus.Valid && outcome.Suffix.Length > 0)
			{
				if (TryActivateOverNetwork(KeyBuffer, SeedBuffer, outcome, outcome, ref status, silent, replaceSessions, out string sessionId, secure ? SecurityMode.Transport : SecurityMode.None, credential)) status = LicenseStatus.Valid;
			}
			if (status == LicenseStatus.Valid)
			{
				IsValidated = true;
				return new LicenseStub(this, LicenseKey2);
			}
			if (allowExceptions)
			{
				throw new LicenseException(type, instance, new LicenseException(type).Message + " (" + status + ")");
			}
			return null;
		}

		/// <summary>Writes the record to the registry entry that LoadRegistryLicense reads, and beside the assembly when asked.</summary>
		internal static void SaveLicenseState(ref LicenseRecord record, Type type, bool writeFile, string licenseKey)
		{
			try
			{
				string data = record.Serialize(KeyBuffer, SeedBuffer);
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyNames.KeySlot01 + licenseKey + ResourceStringReader.DecryptString(524)))
				{
					key.SetValue(ResourceStringReader.DecryptString(2884), data);
				}
				if (writeFile)
				{
					TryWriteLicenseFile(Path.GetDirectoryName(ResourceStringReader.GetAssemblyPath(type.Assembly)), licenseKey, data);
				}
			}
			catch
			{
			}
		}

		/// <summary>Shows a licence message on the active document's command line, or on standard error without one.</summary>
		internal static void ShowMessage(string message)
		{
			Autodesk.AutoCAD.ApplicationServices.Document document = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			if (document != null)
			{
				document.Editor.WriteMessage("\n" + message + "\n");
			}
			else
			{
				Console.Error.WriteLine(message);
			}
		}

		/// <summary>An override key set by the program; without one, the resource value that means none.</summary>
		internal static string GetOverrideKey() => LicenseKey.Length > 0 ? LicenseKey : ResourceStringReader.DecryptString(3976);

		private static string LoadHardwareId() => GetMacAddress();

		/// <summary>The serial number of the system volume, in hexadecimal, or "" where it can't be read.</summary>
		private static string LoadDiskSerial()
		{
			try
			{
				if (GetVolumeInformation(Path.GetPathRoot(Environment.SystemDirectory), null, 0, out uint serial, out uint _, out uint _, null, 0))
				{
					return serial.ToString(ResourceStringReader.DecryptString(4044));
				}
			}
			catch
			{
			}
			return "";
		}

		internal static string GetComputerNameKey(bool o06, bool o07, bool o27, bool o25, bool o26, bool o08, bool useCached) =>
			useCached && ComputerName.Length == 29 ? ComputerName : BuildMachineKey(Environment.MachineName, o06, o07, o27, o25, o26, o08);

		internal static string GetUserNameKey(bool o06, bool o07, bool o27, bool o25, bool o26, bool o08, bool useCached) =>
			useCached && UserName.Length == 29 ? UserName : BuildMachineKey(Environment.UserName, o06, o07, o27, o25, o26, o08);

		internal static string GetMachineIdKey(bool o06, bool o07, bool o27, bool o25, bool o26, bool o08, bool useCached) =>
			useCached && MachineId.Length == 29 ? MachineId : BuildMachineKey(LoadSystemUuid() + GetDeviceName(), o06, o07, o27, o25, o26, o08);

		/// <summary>
		/// Six 4-character hex groups, separated, 29 characters: at 0 the baseboard, at 5 the disk, at 10 the network
		/// address (hashed as IsKnownMacHash reads it), at 15 the processor, at 20 the physical adapter (hashed as
		/// IsKnownHash reads it), at 25 the motherboard. A group whose option is off is hashed from the salt alone;
		/// the salt (computer, user or machine) goes into every group but the two adapter groups.
		/// </summary>
		private static string BuildMachineKey(string salt, bool o06, bool o07, bool o27, bool o25, bool o26, bool o08)
		{
			string[] groups =
			{
				HashGroup((o26 ? LoadBaseboardId() : "") + salt),
				HashGroup((o06 ? LoadDiskId() : "") + salt),
				o07 ? HashGroup(LoadMacAddress()) : HashGroup(salt),
				HashGroup((o27 ? LoadProcessorId() : "") + salt),
				o25 ? HashGroup(FindMacHash()) : HashGroup(salt),
				HashGroup((o08 ? LoadMotherboardId() : "") + salt),
			};
			return string.Join("-", groups);
		}

		private static string HashGroup(string value)
		{
			byte[] hash = ResourceStringReader.ComputeHash(Encoding.Unicode.GetBytes(value));
			return hash[3].ToString("X2") + hash[11].ToString("X2");
		}
	}
}
