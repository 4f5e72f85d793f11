using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using App.Resources;
using HardwareLicensing;
using Microsoft.Win32;
using Xunit;
using Provider = HardwareLicensing.ActivationLicenseProvider;

/// <summary>The rules the licence provider's jobs rest on.</summary>
public class RuleTests
{
	/// <summary>
	/// Two providers seeded with the same number yield the same sequence of steps, which the byte
	/// and bool tests rely on.
	/// </summary>
	private static Provider Seeded(int seed)
	{
		var provider = new Provider();
		provider.SeedRandom(seed);
		return provider;
	}

	[Fact]
	public void RandomIntegersStayInTheirRanges()
	{
		Provider random = Seeded(7);
		// A negative bound throws, a bound of 0 yields 0, and a bound of 10 keeps every value
		// within 0 to 9.
		Assert.ThrowsAny<Exception>(() => random.NextIntBelow(-1));
		Assert.Equal(0, random.NextIntBelow(0));
		Assert.All(Enumerable.Range(0, 200).Select(_ => random.NextIntBelow(10)), v => Assert.InRange(v, 0, 9));
		Assert.ThrowsAny<Exception>(() => random.NextIntRange(5, 4));
		Assert.All(Enumerable.Range(0, 200).Select(_ => random.NextIntRange(-3, 3)), v => Assert.InRange(v, -3, 3));
		// NextDouble must stay below 1.
		Assert.All(Enumerable.Range(0, 200).Select(_ => random.NextDouble()), v => Assert.InRange(v, 0.0, 0.9999999999));
	}

	[Fact]
	public void RandomRangeWiderThanIntSpreadsOverAllOfIt()
	{
		Provider random = Seeded(7);
		// The width of this range, 4000000000, is larger than int.MaxValue, yet values must reach
		// below -1000000000 and above 1000000000, and at least 391 of the 400 must differ.
		int[] values = Enumerable.Range(0, 400).Select(_ => random.NextIntRange(-2000000000, 2000000000)).ToArray();
		Assert.Contains(values, v => v < -1000000000);
		Assert.Contains(values, v => v > 1000000000);
		Assert.True(values.Distinct().Count() > 390);
	}

	[Fact]
	public void RandomBytesAreTheStepsLowByteFirstAndATailTakesOneStep()
	{
		Provider bytes = Seeded(3), words = Seeded(3);
		var buffer = new byte[6];
		bytes.NextBytes(buffer);
		// Six bytes take two steps: all four bytes of the first in BitConverter order, then the
		// first two of the second. The rest of the second step is dropped, and an empty buffer
		// takes no step, so the next NextUInt of each provider is the third step.
		byte[] expected = BitConverter.GetBytes(words.NextUInt()).Concat(BitConverter.GetBytes(words.NextUInt()).Take(2)).ToArray();
		Assert.Equal(expected, buffer);
		bytes.NextBytes(new byte[0]);
		Assert.Equal(words.NextUInt(), bytes.NextUInt());
	}

	[Fact]
	public void RandomBoolsReadOneStepFromBit31Down()
	{
		Provider bools = Seeded(11), words = Seeded(11);
		foreach (uint word in new[] { words.NextUInt(), words.NextUInt() })
		{
			// Each step gives 32 bools, bit 31 first, and a bool is true where the bit is 0.
			for (int bit = 31; bit >= 0; bit--) Assert.Equal((word >> bit & 1) == 0, bools.NextBool());
		}
	}

	[Fact]
	public void BytesMatchAtComparesTheRangeAndRefusesAnOverrun()
	{
		MethodInfo match = typeof(Provider).GetMethod("BytesMatchAt", BindingFlags.NonPublic | BindingFlags.Static);
		// Arrays {1,2,3} and {9,1,2,4}: (0,1,2) compares 1,2 with 1,2 and matches; (0,1,3) meets 3
		// against 4; (2,3,2) runs past the end of the first array and is refused; (3,4,0) compares
		// nothing at both ends and matches.
		Func<int, int, int, bool> at = (first, second, count) => (bool)match.Invoke(null, new object[] { new byte[] { 1, 2, 3 }, new byte[] { 9, 1, 2, 4 }, first, second, count });
		Assert.True(at(0, 1, 2));
		Assert.False(at(0, 1, 3));
		Assert.False(at(2, 3, 2));
		Assert.True(at(3, 4, 0));
	}

	[Fact]
	public void LicenceRecordReadsFixedWidthDatesAndRejectsBadInput()
	{
		var record = new Provider.LicenseRecord();
		Assert.Equal(new DateTime(2026, 12, 18), record.ParseDate("20261218"));
		// Only the first eight characters are read as yyyyMMdd, so a trailing time is dropped and
		// midnight results.
		Assert.Equal(new DateTime(2026, 12, 18), record.ParseDate("20261218235959"));
		Assert.Throws<ArgumentOutOfRangeException>(() => record.ParseDate("2026121"));
		// Seven characters or a month of 13 both throw ArgumentOutOfRangeException.
		Assert.Throws<ArgumentOutOfRangeException>(() => record.ParseDate("20261318"));
		Assert.Throws<FormatException>(() => record.DecryptAndParse("not Base64!", Provider.KeyBuffer, Provider.SeedBuffer));
		Assert.ThrowsAny<Exception>(() => record.AppendValue(1.5));
		Assert.ThrowsAny<Exception>(() => record.AppendValue(null));
	}

	[Fact]
	public void LicenceKeyToleratesAsManyDifferingGroupsAsTheOutcomeAllows()
	{
		Func<int, int, bool> validate = (tolerance, differing) =>
		{
			var outcome = new Provider.ValidationOutcome { TrialLength = tolerance };
			string key = Provider.GetComputerNameKey(outcome.Option06, outcome.Option07, outcome.Option27, outcome.Option25, outcome.Option26, outcome.Option08, true);
			// Differing 1 replaces the key's first four characters with ZZZZ; differing 2 also
			// replaces the four starting at index 15. The tolerance goes both into TrialLength and
			// as the first argument.
			outcome.ProductKey = differing == 0 ? key : "ZZZZ" + key.Substring(4, 11) + (differing == 1 ? key.Substring(15, 4) : "ZZZZ") + key.Substring(19);
			bool a = false, b = false, c = false, d = false, e = false, f = false;
			return Provider.ValidateLicenseKey(tolerance, outcome, ref a, ref b, ref c, ref d, ref e, ref f);
		};
		Assert.True(validate(0, 0));
		Assert.False(validate(0, 1));
		Assert.True(validate(1, 1));
		// A tolerance of 0 accepts only the exact key, and a tolerance of 1 accepts one changed
		// group but not two.
		Assert.False(validate(1, 2));
	}

	[Fact]
	public void RegistryRecordWithTheHighestSerialWins()
	{
		const string keyPath = @"Software\EToolTests\";
		Func<ulong, Provider.LicenseRecord> stored = serial =>
		{
			// The record is UTF-16 text of name|value pairs, encrypted with the provider's
			// symmetric algorithm and KeyBuffer and SeedBuffer, and stored as Base64.
			byte[] plain = Encoding.Unicode.GetBytes(Provider.KeyNames.KeySerialNumber + "|" + serial + "|" + Provider.KeyNames.KeyActive + "|false");
			using (ICryptoTransform encryptor = ResourceStringReader.CreateSymmetricAlgorithm().CreateEncryptor(Provider.KeyBuffer, Provider.SeedBuffer))
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath + "A" + ResourceStringReader.DecryptString(524)))
			{
				key.SetValue(ResourceStringReader.DecryptString(2884), Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length)));
			}
			var record = new Provider.LicenseRecord { SerialNumber = 5 };
			// The record passed in already holds serial 5, so the stored serial competes with it.
			Provider.LoadRegistryLicense(ref record, keyPath, "A");
			return record;
		};
		try
		{
			Assert.Equal(9UL, stored(9).SerialNumber);
			Assert.False(stored(9).Active);
			Assert.Equal(5UL, stored(3).SerialNumber);
			// Serial 9 replaces 5 together with its Active of false; serial 3 is ignored; serial
			// 5, equal rather than higher, is not taken, so Active keeps the value a new record
			// starts with.
			Assert.True(stored(5).Active);
		}
		finally
		{
			// The second argument false means a missing key does not throw here.
			Registry.CurrentUser.DeleteSubKeyTree(keyPath.TrimEnd('\\'), false);
		}
	}

	[Fact]
	public void LicenceServerRequestsAreLaidOutAndTheirRefusalsKept()
	{
		byte[] machineKey = Encoding.Unicode.GetBytes(Provider.GetComputerNameKey(true, true, true, true, true, true, true));
		byte[] payload = Encoding.Unicode.GetBytes("licence");
		// Prefix gives the host and port for the length-prefixed TCP exchange and Suffix gives the
		// net.tcp service address.
		var outcome = new Provider.ValidationOutcome { Prefix = "127.0.0.1:27910", Suffix = "net.tcp://127.0.0.1:27911/LicenseService" };
		var status = LicenseStatus.NotFound;
		using (var server = new LicenseServer(27910, 27911))
		{
			Assert.False(Provider.TryDecryptLicense(Provider.KeyBuffer, Provider.SeedBuffer, payload, outcome, outcome, ref status, true));
			Assert.Equal(LicenseStatus.NetworkLicenseDenied, status);
			byte[] request = server.LastRequest;
			// Request layout: byte 0 is 0, byte 9 is the machine key's length, bytes 10 to 13 hold
			// the payload's length as an Int32, then the key and the payload follow; bytes 1 to 8
			// are not checked. Here the payload is 7 UTF-16 characters, so 14.
			Assert.Equal(14 + machineKey.Length + payload.Length, request.Length);
			Assert.Equal(new byte[] { 0 }, request.Take(1));
			Assert.Equal(machineKey.Length, request[9]);
			Assert.Equal(payload.Length, BitConverter.ToInt32(request, 10));
			Assert.Equal(machineKey.Concat(payload), request.Skip(14));

			status = LicenseStatus.NotFound;
			Assert.False(Provider.TryActivateOverNetwork(Provider.KeyBuffer, Provider.SeedBuffer, outcome, outcome, ref status, true, false, out string session, System.ServiceModel.SecurityMode.None, null));
			Assert.Equal(LicenseStatus.NetworkLicenseDenied, status);
			byte[] name = Encoding.Unicode.GetBytes(Environment.MachineName);
			request = server.LastRequest;
			Assert.Equal(machineKey.Length, request[9]);
			// For activation, byte 10 onwards is the machine key, one byte giving the length of
			// the UTF-16 machine name, then that name; a refusal leaves session empty.
			Assert.Equal(machineKey.Concat(new[] { (byte)name.Length }).Concat(name), request.Skip(10));
			Assert.Equal("", session);
		}
		status = LicenseStatus.NotFound;
		Assert.False(Provider.TryDecryptLicense(Provider.KeyBuffer, Provider.SeedBuffer, payload, outcome, outcome, ref status, true));
		// With the server disposed no answer comes, which gives NetworkLicenseFailed rather than
		// NetworkLicenseDenied.
		Assert.Equal(LicenseStatus.NetworkLicenseFailed, status);
	}
}
