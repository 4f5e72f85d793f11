// The plug-in's hidden strings and licence checks. The encrypted string table is not part of these sources:
// DecryptString is a stand-in that decodes nothing and returns the entry's number as its text (e.g. "940"),
// which keeps every comparison, keyword and layer name distinct and stable.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using App.LayerTools;

namespace App.Resources
{
	internal static class ResourceStringReader
	{
		internal static string DecryptString(int index) => index.ToString(CultureInfo.InvariantCulture);

		/// <summary>Asks the licence provider about the licensed class; a refusal is shown on the command line.</summary>
		private static bool IsLicensed()
		{
			try
			{
				LicenseManager.Validate(typeof(DimensionHelpers));
				return true;
			}
			catch (LicenseException ex)
			{
				HardwareLicensing.ActivationLicenseProvider.ShowMessage(ex.Message);
				return false;
			}
		}

		internal static bool IsCommandAllowed(int feature) => IsLicensed();

		internal static bool CheckPermission(int feature) => IsLicensed();

		internal static bool IsFeatureBlocked(int feature) => !IsLicensed();

		internal static byte[] ComputeHash(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
			{
				return md5.ComputeHash(data);
			}
		}

		/// <summary>AES: a 32-byte key and a 16-byte initialisation vector.</summary>
		internal static SymmetricAlgorithm CreateSymmetricAlgorithm() => Aes.Create();

		internal static string GetAssemblyPath(Assembly assembly) => new Uri(assembly.CodeBase).LocalPath;
	}
}
