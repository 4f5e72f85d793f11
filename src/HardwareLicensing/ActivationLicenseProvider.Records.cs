/*
 * Collects machine identifiers through management queries (network adapter addresses and a device
 * name) and the IP helper GetAdaptersInfo call, and caches each one in static fields so later
 * calls skip the query. FindMacHash also fills CustomerData with short hashes of every adapter
 * address it sees, and IsKnownHash only looks those hashes up. Until FindMacHash has run,
 * IsKnownHash has only what other code put in CustomerData. KeyNames supplies the field names that
 * LicenseRecord writes as encrypted name and value pairs and reads back. ValidationOutcome holds
 * default settings and checks length-prefixed signed data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Management;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using App.Resources;
namespace HardwareLicensing
{
    /// <summary>
    /// Licence provider that binds the product to the network adapters of the machine and keeps encrypted licence records
    /// </summary>

    partial class ActivationLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Windows error code returned when the adapter buffer is too small
        /// </summary>
        private const int ErrorBufferOverflow = 111;

        /// <summary>
        /// Find the address of the first enabled network adapter that has one
        /// </summary>
        ///
        /// <returns>
        /// The trimmed address, or an empty string if none is found
        /// </returns>

        private static string FindAdapterId()
        {
            // The flag and field pair act as a one-shot cache. Once the flag is set, every later
            // call returns the stored value, even an empty one.
            if (HasContactEmail)
                return ContactEmail;
            // The flag is set before any query runs. A failure below therefore leaves an empty
            // string cached for the rest of the process, and the query is not tried again.
            HasContactEmail = true;
            ContactEmail = "";
            try
            {
                ArrayList adapterIds = new ArrayList();
                // The query text comes from the resource table. This first pass only gathers the
                // ids of adapters that pass the filter below, in the order the query returns them.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(ResourceStringReader.DecryptString(4136));
                // An adapter is kept only if its id property and the property read through index
                // 4144 are both non-null, and that property matches neither of the two excluded
                // values. The same two values are excluded in FindMacHash and GetDeviceName.
                foreach (ManagementObject adapter in searcher.Get())
                    if (adapter[ResourceStringReader.DecryptString(4140)] != null
                        && adapter[ResourceStringReader.DecryptString(4144)] != null
                        && adapter[ResourceStringReader.DecryptString(4144)].ToString() != ResourceStringReader.DecryptString(4148)
                        && adapter[ResourceStringReader.DecryptString(4144)].ToString() != ResourceStringReader.DecryptString(4152))
                        adapterIds.Add(adapter[ResourceStringReader.DecryptString(4140)].ToString());

                // A second query returns configuration objects. These are matched to the collected
                // adapter ids through the property read with index 4160.
                searcher = new ManagementObjectSearcher(ResourceStringReader.DecryptString(4156));
                ManagementObjectCollection configurations = searcher.Get();
                // The outer loop follows adapter order, so the first adapter with a usable
                // matching configuration wins, not the first configuration.
                foreach (string adapterId in adapterIds)
                {
                    // The same collection is enumerated again for each adapter id. With n ids and
                    // m configurations, up to n×m objects are inspected.
                    foreach (ManagementObject configuration in configurations)
                        if (configuration[ResourceStringReader.DecryptString(4160)] != null)
                        {
                            string configurationId = configuration[ResourceStringReader.DecryptString(4160)].ToString();
                            // A configuration counts only if its id equals the adapter id exactly
                            // (ordinal string comparison) and its address property is non-null.
                            if (configurationId == adapterId && configuration[ResourceStringReader.DecryptString(4088)] != null)
                            {
                                object address = configuration[ResourceStringReader.DecryptString(4088)];
                                // An empty address, or one whose first character has code 31, ends
                                // the inner loop with break. The search then moves on to the next
                                // adapter id, because the matching configuration has already been
                                // found.
                                if (address == null || address.ToString() == string.Empty || address.ToString()[0] == Convert.ToChar(31))
                                    break;
                                // The address is trimmed before caching, so surrounding whitespace
                                // never reaches callers. Returning here skips the remaining
                                // adapters.
                                ContactEmail = address.ToString().Trim();
                                return ContactEmail;
                            }
                        }
                }
            }
            catch
            {
                // Any exception from the management calls is swallowed. The result is an empty
                // string, and the cache flag stays set.
                ContactEmail = "";
            }
            return "";
        }




        /// <summary>
        /// Check whether an adapter hash was collected on this machine
        /// </summary>
        ///
        /// <param name="e">The hash to look up</param>

        internal static bool IsKnownHash(string e)
        {
            // Looks e up in CustomerData, which FindMacHash fills with four-byte-derived hash
            // keys. Lookups compare the exact key text.
            if (CustomerData.Contains(e))
                return true;
            return false;
        }




        /// <summary>
        /// Collect hashes of all adapter addresses and find the address of the first physical adapter
        /// </summary>
        ///
        /// <returns>
        /// The address of the first physical adapter, or an empty string if none is found
        /// </returns>

        private static string FindMacHash()
        {
            // Same one-shot cache pattern as FindAdapterId, using the CustomerName fields. After
            // the first call, the collection of hashes into CustomerData does not run again.
            if (HasCustomerName)
                return CustomerName;
            HasCustomerName = true;
            CustomerName = "";
            // Tracks whether a physical adapter address has been chosen. If an exception
            // interrupts the loops after a choice is made, that choice is still returned.
            bool found = false;
            try
            {
                ArrayList adapterIds = new ArrayList();
                Dictionary<string, string> addresses = new Dictionary<string, string>();
                // Adapters are filtered exactly as in FindAdapterId. Here they are also split into
                // physical and non-physical, and their own address property is recorded.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(ResourceStringReader.DecryptString(4136));
                Hashtable excluded = new Hashtable();
                // Every adapter that passes the status filter is kept for hashing, physical or
                // not. The physical flag only decides whether it can become the returned address.
                foreach (ManagementObject adapter in searcher.Get())
                    if (adapter[ResourceStringReader.DecryptString(4140)] != null
                        && adapter[ResourceStringReader.DecryptString(4144)] != null
                        && adapter[ResourceStringReader.DecryptString(4144)].ToString() != ResourceStringReader.DecryptString(4148)
                        && adapter[ResourceStringReader.DecryptString(4144)].ToString() != ResourceStringReader.DecryptString(4152))
                    {
                        // Adapters start as physical. Either description check below can clear the
                        // flag.
                        bool physical = true;
                        // A description exactly equal to the value read through index 4168 marks
                        // the adapter as non-physical.
                        if (adapter[ResourceStringReader.DecryptString(4164)] != null && adapter[ResourceStringReader.DecryptString(4164)].ToString() == ResourceStringReader.DecryptString(4168))
                            physical = false;
                        if (physical && adapter[ResourceStringReader.DecryptString(4164)] != null)
                        {
                            // The description is upper-cased before the substring checks, so the
                            // two resource-table markers match whatever case the adapter reports.
                            string description = adapter[ResourceStringReader.DecryptString(4164)].ToString().ToUpper();
                            if (description.IndexOf(ResourceStringReader.DecryptString(4172)) >= 0 || description.IndexOf(ResourceStringReader.DecryptString(4176)) >= 0)
                                physical = false;
                        }
                        // The id is added even when the adapter has no address. Such ids never
                        // match in the second pass, because addresses has no entry for them.
                        adapterIds.Add(adapter[ResourceStringReader.DecryptString(4140)].ToString());
                        // Only non-blank addresses are stored, trimmed. A later adapter with the
                        // same id overwrites the earlier address, because the dictionary indexer
                        // is used.
                        if (adapter[ResourceStringReader.DecryptString(4088)] != null && adapter[ResourceStringReader.DecryptString(4088)].ToString().Trim().Length > 0)
                        {
                            addresses[adapter[ResourceStringReader.DecryptString(4140)].ToString()] = adapter[ResourceStringReader.DecryptString(4088)].ToString().Trim();
                            // Non-physical adapters go into excluded. Hashtable.Add throws on a
                            // duplicate id, and the outer catch then ends collection early.
                            if (!physical)
                                excluded.Add(adapter[ResourceStringReader.DecryptString(4140)].ToString(), adapter[ResourceStringReader.DecryptString(4140)].ToString());
                        }
                    }

                // The address comes from the first pass. The configuration query here only
                // requires that an adapter id has a matching configuration before it is hashed.
                searcher = new ManagementObjectSearcher(ResourceStringReader.DecryptString(4156));
                ManagementObjectCollection configurations = searcher.Get();
                // Adapter order again decides which physical address is returned. Hashing
                // continues for all matched adapters after a choice is made.
                foreach (string adapterId in adapterIds)
                {
                    foreach (ManagementObject configuration in configurations)
                        if (configuration[ResourceStringReader.DecryptString(4160)] != null)
                        {
                            string configurationId = configuration[ResourceStringReader.DecryptString(4160)].ToString();
                            // Exact id match, and the adapter must have a stored address. Ids
                            // without a non-blank address are skipped.
                            if (configurationId == adapterId && addresses.ContainsKey(configurationId))
                            {
                                // The address is hashed as UTF-16 bytes. An address such as "AB"
                                // yields four input bytes.
                                byte[] hash = ResourceStringReader.ComputeHash(Encoding.Unicode.GetBytes(addresses[configurationId]));
                                // The key joins the text of hash bytes 3 and 11, both formatted
                                // with the same resource format. The hash must therefore be at
                                // least 12 bytes long, or indexing throws into the catch.
                                string hashKey = hash[3].ToString(ResourceStringReader.DecryptString(4044));
                                hashKey += hash[11].ToString(ResourceStringReader.DecryptString(4044));
                                // The indexer assignment means a repeated key simply overwrites
                                // itself. Two addresses whose bytes 3 and 11 coincide collapse
                                // into one entry.
                                CustomerData[hashKey] = hashKey;
                                // Only the first matching adapter not marked non-physical becomes
                                // CustomerName. Later physical adapters are hashed but not chosen.
                                if (!found && !excluded.ContainsKey(configurationId))
                                {
                                    found = true;
                                    CustomerName = addresses[configurationId];
                                }
                            }
                        }
                }
            }
            catch
            {
            }
            // Without a chosen physical adapter, the method returns an empty string even though
            // CustomerData may now hold hashes.
            if (found)
                return CustomerName;
            return "";
        }




        /// <summary>
        /// Get the name of the first suitable device reported by the system
        /// </summary>
        ///
        /// <returns>
        /// The last part of the device name, or an empty string if none is found
        /// </returns>

        private static string GetDeviceName()
        {
            // Same one-shot cache pattern, using the CustomerCompany fields. The flag is set
            // before the query, so a failure caches an empty value.
            if (!HasCustomerCompany)
            {
                HasCustomerCompany = true;
                try
                {
                    string deviceName = string.Empty;
                    // Enumerates all instances of a management class named in the resource table,
                    // instead of running a query string.
                    ManagementClass managementClass = new ManagementClass(ResourceStringReader.DecryptString(4180));
                    ManagementObjectCollection instances = managementClass.GetInstances();
                    // Each instance is processed inside its own try. One failing instance does not
                    // stop the search.
                    foreach (ManagementObject instance in instances)
                    {
                        try
                        {
                            // The deviceName == string.Empty check lets a name that was later
                            // cleared by the filters fall through to the next instance. Once a
                            // name survives, the remaining instances are skipped.
                            if (deviceName == string.Empty && instance.Properties[ResourceStringReader.DecryptString(4184)] != null && instance.Properties[ResourceStringReader.DecryptString(4184)].Value != null)
                            {
                                deviceName = instance.Properties[ResourceStringReader.DecryptString(4184)].Value.ToString();
                                // A name containing the resource-table marker is discarded.
                                if (deviceName.Length > 0 && deviceName.IndexOf(ResourceStringReader.DecryptString(4188)) >= 0)
                                    deviceName = "";
                                // The same excluded status values as the adapter queries clear the
                                // name. An instance without a status property keeps its name.
                                if (instance.Properties[ResourceStringReader.DecryptString(4144)] != null && instance.Properties[ResourceStringReader.DecryptString(4144)].Value != null)
                                {
                                    if (instance.Properties[ResourceStringReader.DecryptString(4144)].Value.ToString() == ResourceStringReader.DecryptString(4148))
                                        deviceName = "";
                                    if (instance.Properties[ResourceStringReader.DecryptString(4144)].Value.ToString() == ResourceStringReader.DecryptString(4152))
                                        deviceName = "";
                                }
                                // If an exception occurs after deviceName is set but before this
                                // check, the name stays non-empty. Every later instance then fails
                                // the empty test, and the name is used.
                                if (deviceName.Length > 0)
                                    break;
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Stores the candidate, or an empty string when no instance qualified.
                    CustomerCompany = deviceName;
                    if (CustomerCompany.Length > 0)
                    {
                        // Keeps only the text after the last backslash. "A\B\C" becomes "C", and a
                        // name without a backslash stays whole.
                        string[] parts = CustomerCompany.Split(new char[] { '\\' });
                        CustomerCompany = parts[parts.Length - 1];
                    }
                }
                catch
                {
                    CustomerCompany = "";
                }
            }
            return CustomerCompany;
        }




        /// <summary>
        /// Read the hardware address of the first network adapter through the IP helper API
        /// </summary>
        ///
        /// <returns>
        /// The address as hexadecimal text, or an empty string on failure
        /// </returns>

        internal static string GetMacAddress()
        {
            string address = string.Empty;
            try
            {
                // The first attempt uses a buffer the size of one adapter structure. That can be
                // too small when the machine has several adapters.
                long size = Marshal.SizeOf(typeof(AdapterInfoBuffer));
                IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(size));
                // GetAdaptersInfo writes the size it needs back into size when it reports
                // ErrorBufferOverflow. That updated value drives the reallocation.
                int result = GetAdaptersInfo(buffer, ref size);
                // Only one retry is made. If the adapter list grows between the two calls, result
                // stays non-zero and the address stays empty.
                if (result == ErrorBufferOverflow)
                {
                    // ReAllocHGlobal may move the block, so buffer is reassigned before the second
                    // call.
                    buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(size));
                    result = GetAdaptersInfo(buffer, ref size);
                }
                // Zero means success. Any other result leaves address empty, but the buffer is
                // still freed in the else branch.
                if (result == 0)
                {
                    // Only the first structure in the returned list is read. The address always
                    // comes from the first adapter the API reports, and this call is not cached.
                    AdapterInfoBuffer info = (AdapterInfoBuffer)Marshal.PtrToStructure(buffer, typeof(AdapterInfoBuffer));
                    // Each of the DataLength bytes is formatted with the resource hex format and
                    // appended in order. A six-byte address yields six byte texts joined with no
                    // separator.
                    for (int i = 0; i < info.DataLength; i++)
                        address += info.AddressBytes[i].ToString(ResourceStringReader.DecryptString(4044));
                    Marshal.FreeHGlobal(buffer);
                }
                else
                    Marshal.FreeHGlobal(buffer);
            }
            catch
            {
            }
            // Exceptions, including a failed allocation, are swallowed. Callers receive an empty
            // string.
            return address;
        }




        /// <summary>
        /// Whether a trial is allowed
        /// </summary>

        internal static bool IsTrialAllowed()
        {
            // Returns the constant true and does not inspect any licence state.
            return true;
        }




        /// <summary>
        /// Whether the trial has expired
        /// </summary>

        internal static bool IsTrialExpired2()
        {
            // Returns the constant false and does not inspect any dates.
            return false;
        }

        /// <summary>
        /// Names of the fields stored in a licence record
        /// </summary>

        internal class KeyNames
        {
            /// <summary>
            /// These static fields hold the names written before each value in a licence record.
            /// Their text is only set by the static constructor below.
            /// </summary>
            internal static string KeySlot01;
            internal static string KeySlot02;
            internal static string KeySlot03;
            internal static string KeySlot04;
            internal static string KeySlot05;
            internal static string KeySlot06;
            internal static string KeySlot07;
            internal static string KeySlot08;
            internal static string KeySlot09;
            internal static string KeySlot10;
            internal static string KeySlot11;
            internal static string KeySlot12;
            internal static string KeySlot13;
            internal static string KeySlot14;
            internal static string KeySlot15;
            internal static string KeySlot16;
            internal static string KeySlot17;
            internal static string KeySlot18;
            internal static string KeySlot19;
            internal static string KeySlot20;
            internal static string KeySlot21;
            internal static string KeySlot22;
            internal static string KeySlot23;
            internal static string KeySlot24;
            internal static string KeySlot25;
            internal static string KeySlot26;
            internal static string KeyVersion;
            internal static string KeyEditionCode;
            internal static string KeyCount;
            internal static string KeyLevel;
            internal static string KeySerialNumber;
            internal static string KeyIssueDate;
            internal static string KeyExpiryDate;
            internal static string KeyOwnerName;
            internal static string KeyStartDate;
            internal static string KeyActive;
            internal static string KeyCompany;
            internal static string KeyEmail;
            internal static string KeySlot27;
            internal static string KeySlot28;

            /// <summary>
            /// The static constructor runs before the first access to any KeyNames field.
            /// LicenseRecord and ValidationOutcome therefore always see filled names, provided the
            /// resource reads succeed.
            /// </summary>
            static KeyNames()
            {
                KeySlot01 = ResourceStringReader.DecryptString(4192);
                KeySlot02 = ResourceStringReader.DecryptString(4196);
                KeySlot03 = ResourceStringReader.DecryptString(4200);
                KeySlot04 = ResourceStringReader.DecryptString(4204);
                KeySlot05 = ResourceStringReader.DecryptString(4208);
                KeySlot06 = ResourceStringReader.DecryptString(4212);
                KeySlot07 = ResourceStringReader.DecryptString(4216);
                KeySlot08 = ResourceStringReader.DecryptString(4220);
                KeySlot09 = ResourceStringReader.DecryptString(4224);
                KeySlot10 = ResourceStringReader.DecryptString(4228);
                KeySlot11 = ResourceStringReader.DecryptString(4232);
                KeySlot12 = ResourceStringReader.DecryptString(4236);
                KeySlot13 = ResourceStringReader.DecryptString(4240);
                KeySlot14 = ResourceStringReader.DecryptString(4244);
                KeySlot15 = ResourceStringReader.DecryptString(4248);
                KeySlot16 = ResourceStringReader.DecryptString(4252);
                KeySlot17 = ResourceStringReader.DecryptString(4256);
                KeySlot18 = ResourceStringReader.DecryptString(4260);
                KeySlot19 = ResourceStringReader.DecryptString(4264);
                KeySlot20 = ResourceStringReader.DecryptString(4268);
                KeySlot21 = ResourceStringReader.DecryptString(4272);
                KeySlot22 = ResourceStringReader.DecryptString(4276);
                KeySlot23 = ResourceStringReader.DecryptString(4280);
                KeySlot24 = ResourceStringReader.DecryptString(4284);
                KeySlot25 = ResourceStringReader.DecryptString(4288);
                KeySlot26 = ResourceStringReader.DecryptString(4292);
                // Only the Version through Email names take part in LicenseRecord pairs. The slot
                // fields serve other uses, such as the ValidationOutcome.ProductKey default.
                KeyVersion = ResourceStringReader.DecryptString(768);
                KeyEditionCode = ResourceStringReader.DecryptString(4296);
                KeyCount = ResourceStringReader.DecryptString(512);
                KeyLevel = ResourceStringReader.DecryptString(4300);
                KeySerialNumber = ResourceStringReader.DecryptString(964);
                KeyIssueDate = ResourceStringReader.DecryptString(940);
                KeyExpiryDate = ResourceStringReader.DecryptString(4304);
                KeyOwnerName = ResourceStringReader.DecryptString(4308);
                KeyStartDate = ResourceStringReader.DecryptString(1160);
                KeyActive = ResourceStringReader.DecryptString(2116);
                KeyCompany = ResourceStringReader.DecryptString(776);
                KeyEmail = ResourceStringReader.DecryptString(20);
                KeySlot27 = ResourceStringReader.DecryptString(4312);
                KeySlot28 = ResourceStringReader.DecryptString(888);
            }
        }

        /// <summary>
        /// Format version of the provider
        /// </summary>
        private uint formatVersion = 1;

        /// <summary>
        /// Instantiate the ActivationLicenseProvider class
        /// </summary>

        public ActivationLicenseProvider()
        {

        }

        /// <summary>
        /// Whether the feature is switched on
        /// </summary>

        internal static bool IsFeatureOn()
        {
            // Returns the constant true.
            return true;
        }



        /// <summary>
        /// Whether the feature is switched off
        /// </summary>

        internal static bool IsFeatureOff()
        {
            // Returns the constant false.
            return false;
        }
        /// <summary>
        /// Whether backups are switched on
        /// </summary>

        internal static bool IsBackupOn()
        {
            // Returns the constant true.
            return true;
        }




        /// <summary>
        /// Whether backups are switched off
        /// </summary>

        internal static bool IsBackupOff()
        {
            // Returns the constant false.
            return false;
        }


        /// <summary>
        /// A licence record that is stored encrypted as a list of name and value pairs
        /// </summary>

        internal class LicenseRecord
        {
            /// <summary>
            /// Numeric fields start at zero. A parsed record keeps the zero for any name missing
            /// from the payload.
            /// </summary>
            internal int Version;
            internal int EditionCode;
            internal ulong SerialNumber;
            internal int Level;
            /// <summary>
            /// IssueDate and ExpiryDate default to the current local date at midnight. The time of
            /// day is dropped, so they round-trip through the eight-digit date form.
            /// </summary>
            internal DateTime IssueDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            internal DateTime ExpiryDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            /// <summary>
            /// The StartDate default is year 1700, month 1, day 1. It survives serialization only
            /// if the year format pads to four digits.
            /// </summary>
            internal DateTime StartDate = new DateTime(1700, 1, 1);
            internal int Count = 1;
            internal string OwnerName = "";
            internal bool Active = true;
            internal string Company = "";
            internal string Email = "";

            /// <summary>
            /// The text built while serializing
            /// </summary>
            private string payloadBuffer = "";




            /// <summary>
            /// Decrypt a Base64 licence record and read its fields
            /// </summary>
            ///
            /// <param name="payload">The encrypted record as Base64 text</param>
            /// <param name="key">The cipher key</param>
            /// <param name="iv">The initialisation vector</param>
            ///
            /// <returns>
            /// True if the fields could be read
            /// </returns>

            internal bool DecryptAndParse(string payload, byte[] key, byte[] iv)
            {
                // Base64 decoding and decryption happen outside the try below. Bad Base64, a wrong
                // key or bad padding throws to the caller instead of returning false.
                byte[] cipherBytes = Convert.FromBase64String(payload);
                // The algorithm comes from ResourceStringReader, and its mode is forced to CBC.
                // key and iv must fit that algorithm's key and block sizes, or CreateDecryptor
                // throws.
                SymmetricAlgorithm algorithm = ResourceStringReader.CreateSymmetricAlgorithm();
                algorithm.Mode = CipherMode.CBC;
                ICryptoTransform decryptor = algorithm.CreateDecryptor(key, iv);
                MemoryStream output = new MemoryStream();
                // Writing the ciphertext into a decrypting CryptoStream leaves the plaintext in
                // output.
                CryptoStream cryptoStream = new CryptoStream(output, decryptor, CryptoStreamMode.Write);
                cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                // FlushFinalBlock processes the last block and removes padding. It must run before
                // output.ToArray, or the final block would be missing.
                cryptoStream.FlushFinalBlock();
                byte[] plainBytes = output.ToArray();
                output.Close();
                cryptoStream.Close();

                // The plaintext is read as UTF-16, matching the encoding that Serialize uses.
                payload = Encoding.Unicode.GetString(plainBytes, 0, plainBytes.Length);

                try
                {
                    // Fields alternate name, value, name, value. "A|1|B|2|C" gives five fields and
                    // two pairs, and the trailing "C" is ignored. Serialize writes its separator
                    // string between every name and value, so the two methods agree only while
                    // that separator is '|'.
                    string[] fields = payload.Split(new char[] { '|' });
                    // Unknown names are skipped, and a repeated name lets its last value win. A
                    // string value containing '|' shifts every later pair.
                    for (int i = 0; i < fields.Length / 2; i++)
                        if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyVersion)
                            Version = ParseInt(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyEditionCode)
                            EditionCode = ParseInt(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyCount)
                            Count = ParseInt(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyLevel)
                            Level = ParseInt(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeySerialNumber)
                            SerialNumber = ParseULong(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyIssueDate)
                            IssueDate = ParseDate(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyExpiryDate)
                            ExpiryDate = ParseDate(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyStartDate)
                            StartDate = ParseDate(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyActive)
                            Active = ParseBool(fields[i * 2 + 1]);
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyOwnerName)
                            OwnerName = fields[i * 2 + 1];
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyCompany)
                            Company = fields[i * 2 + 1];
                        else if (fields[i * 2] == ActivationLicenseProvider.KeyNames.KeyEmail)
                            Email = fields[i * 2 + 1];
                }
                catch
                {
                    // A parse failure returns false, but fields assigned before the failing pair
                    // keep their new values. The record may be partly updated.
                    return false;
                }
                return true;
            }






            /// <summary>
            /// Read a stored boolean value
            /// </summary>
            ///
            /// <param name="value">The stored text</param>

            internal bool ParseBool(string value)
            {
                // Only an exact match with the true text that AppendValue writes gives true. The
                // stored false text and any other value give false.
                if (value == ResourceStringReader.DecryptString(2884))
                    return true;
                return false;
            }





            /// <summary>
            /// Read a stored integer value
            /// </summary>
            ///
            /// <param name="value">The stored text</param>

            internal int ParseInt(string value)
            {
                // Convert.ToInt32 uses the current culture. Non-numeric text throws
                // FormatException, and out-of-range text throws OverflowException; DecryptAndParse
                // catches both.
                return Convert.ToInt32(value);
            }




            /// <summary>
            /// Read a stored unsigned long value
            /// </summary>
            ///
            /// <param name="value">The stored text</param>

            internal ulong ParseULong(string value)
            {
                // A negative number throws OverflowException, and non-numeric text throws
                // FormatException. DecryptAndParse catches both.
                return Convert.ToUInt64(value);
            }




            /// <summary>
            /// Read a stored date in the form yyyyMMdd
            /// </summary>
            ///
            /// <param name="value">The stored text</param>

            internal DateTime ParseDate(string value)
            {
                // Characters 0 to 3 are the year, 4 and 5 the month, and 6 and 7 the day. Text
                // shorter than eight characters throws ArgumentOutOfRangeException, and characters
                // past the eighth are ignored.
                string year = value.Substring(0, 4);
                string month = value.Substring(4, 2);
                string day = value.Substring(6, 2);
                // A month or day outside the valid range for that year makes the DateTime
                // constructor throw. The result has no time of day.
                return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
            }




            /// <summary>
            /// Write all fields as name and value pairs and encrypt them
            /// </summary>
            ///
            /// <param name="key">The cipher key</param>
            /// <param name="iv">The initialisation vector</param>
            ///
            /// <returns>
            /// The encrypted record as Base64 text
            /// </returns>

            internal string Serialize(byte[] key, byte[] iv)
            {
                // The buffer is cleared first, so AppendField's empty-buffer test omits the
                // leading separator on the first name.
                payloadBuffer = "";

                // Twelve pairs are written in a fixed order. DecryptAndParse matches by name, so
                // the order only matters to the encrypted bytes.
                AppendField(ActivationLicenseProvider.KeyNames.KeyVersion);
                AppendValue(Version);
                AppendField(ActivationLicenseProvider.KeyNames.KeyEditionCode);
                AppendValue(EditionCode);
                AppendField(ActivationLicenseProvider.KeyNames.KeyCount);
                AppendValue(Count);
                AppendField(ActivationLicenseProvider.KeyNames.KeyLevel);
                AppendValue(Level);
                AppendField(ActivationLicenseProvider.KeyNames.KeySerialNumber);
                AppendValue(SerialNumber);
                AppendField(ActivationLicenseProvider.KeyNames.KeyIssueDate);
                AppendValue(IssueDate);
                AppendField(ActivationLicenseProvider.KeyNames.KeyExpiryDate);
                AppendValue(ExpiryDate);
                AppendField(ActivationLicenseProvider.KeyNames.KeyStartDate);
                AppendValue(StartDate);
                AppendField(ActivationLicenseProvider.KeyNames.KeyActive);
                AppendValue(Active);
                AppendField(ActivationLicenseProvider.KeyNames.KeyOwnerName);
                AppendValue(OwnerName);
                AppendField(ActivationLicenseProvider.KeyNames.KeyCompany);
                AppendValue(Company);
                AppendField(ActivationLicenseProvider.KeyNames.KeyEmail);
                AppendValue(Email);

                // The text is encoded as UTF-16, the encoding DecryptAndParse expects.
                byte[] plainBytes = Encoding.Unicode.GetBytes(payloadBuffer);
                SymmetricAlgorithm algorithm = ResourceStringReader.CreateSymmetricAlgorithm();
                // Uses the same CBC mode as DecryptAndParse. The same key and iv must be passed
                // there to read the record back.
                algorithm.Mode = CipherMode.CBC;
                ICryptoTransform encryptor = algorithm.CreateEncryptor(key, iv);
                MemoryStream output = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                // FlushFinalBlock pads and writes the last block. The ciphertext is complete only
                // after this call.
                cryptoStream.FlushFinalBlock();
                byte[] cipherBytes = output.ToArray();

                output.Close();
                cryptoStream.Close();
                // The Base64 text replaces the plain text in payloadBuffer, so the unencrypted
                // form does not stay in the field.
                payloadBuffer = Convert.ToBase64String(cipherBytes);
                return payloadBuffer;
            }


            /// <summary>
            /// Append a field name, separated from what came before
            /// </summary>
            ///
            /// <param name="name">The field name</param>

            internal void AppendField(string name)
            {
                // A separator goes before every name except the first. Together with AppendValue
                // this gives name, separator, value, separator, and so on, with no trailing
                // separator.
                if (payloadBuffer.Length > 0)
                    payloadBuffer += ResourceStringReader.DecryptString(1168);
                payloadBuffer += name;
            }




            /// <summary>
            /// Append a field value in its stored text form
            /// </summary>
            ///
            /// <param name="value">The value to append</param>

            internal void AppendValue(object value)
            {
                // Every value is preceded by a separator, even an empty string. An empty Email
                // still produces a pair.
                payloadBuffer += ResourceStringReader.DecryptString(1168);
                // The type checks use exact boxed types. Only int, DateTime, ulong, string and
                // bool are accepted.
                if (value is int)
                {
                    payloadBuffer += ((int)value).ToString();
                    return;
                }
                if (value is DateTime)
                {
                    // The year and the two-digit parts use resource formats. ParseDate reads fixed
                    // widths of 4, 2 and 2, so these formats must produce exactly that many
                    // digits.
                    payloadBuffer += ((DateTime)value).Year.ToString(ResourceStringReader.DecryptString(4316)) + ((DateTime)value).Month.ToString(ResourceStringReader.DecryptString(4320)) + ((DateTime)value).Day.ToString(ResourceStringReader.DecryptString(4320));
                    return;
                }
                if (value is ulong)
                {
                    payloadBuffer += ((ulong)value).ToString();
                    return;
                }
                if (value is string)
                {
                    payloadBuffer += value.ToString();
                    return;
                }
                if (value is bool)
                {
                    if ((bool)value)
                    {
                        payloadBuffer += ResourceStringReader.DecryptString(2884);
                        return;
                    }
                    payloadBuffer += ResourceStringReader.DecryptString(596);
                    return;
                }
                // Any other type, including null, throws. The whole Serialize call fails before
                // any encryption.
                throw new Exception(ResourceStringReader.DecryptString(4324));
            }
        }




        /// <summary>
        /// Settings and messages that result from validating a licence
        /// </summary>

        internal partial class ValidationOutcome
        {
            /// <summary>
            /// The options default to false, and TrialLength defaults to 0. The later options are
            /// set to true by their initializers.
            /// </summary>
            internal bool Option01;
            internal bool Option02;
            internal bool Option03;
            internal bool Option04;
            internal bool Option05;
            internal bool Option06;
            internal bool Option07;
            internal bool Option08;
            internal bool Option09;
            internal bool Option10;
            internal bool Option11;
            internal bool Option12;
            internal bool Option13;
            internal int TrialLength;
            internal bool Option14;
            internal bool Option15;
            internal bool Option16;
            internal bool Option17;
            internal bool Option18;
            internal bool Option19;
            internal bool Option20;
            internal bool Option21;
            internal bool Option22;

            /// <summary>
            /// Key used to check licence signatures
            /// </summary>
            internal static SignatureKey Validator;

            /// <summary>
            /// Every initializer below runs on each construction, so each new instance reads its
            /// resource-table strings again.
            /// </summary>
            internal string Label = "";
            internal ArrayList Entries = new ArrayList();
            internal bool Option23 = true;
            internal bool Option24 = true;
            internal string Prefix = "";
            internal string Suffix = "";
            internal bool Option25 = true;
            internal bool Option26 = true;
            internal string Comment = "";
            internal bool Option27 = true;
            /// <summary>
            /// Strings read through ResourceStringReader fill the contact and message defaults.
            /// Their text is not fixed in this code.
            /// </summary>
            internal string ContactUrl = ResourceStringReader.DecryptString(4328);
            internal int GraceDays = 28;
            /// <summary>
            /// ProductKey defaults to the KeySlot14 name. This triggers the KeyNames static
            /// constructor if it has not run yet.
            /// </summary>
            internal string ProductKey = ActivationLicenseProvider.KeyNames.KeySlot14;
            internal int WarningDays = 5;
            internal int ExpiryDays = 31;
            /// <summary>
            /// ExpiresOn keeps the time of day and lies one day after construction. This differs
            /// from LicenseRecord's midnight dates.
            /// </summary>
            internal DateTime ExpiresOn = DateTime.Now.AddDays(1);
            internal int MaxUsers = 20;
            internal int RetryCount = 10;
            internal int TimeoutSeconds = 60;
            internal int EditionLevel = 1;
            internal bool Option28 = true;
            internal bool Option29 = true;
            internal bool Option30 = true;
            internal bool Option31 = true;
            internal bool Option32 = true;
            internal bool Option33 = true;
            internal bool Option34 = true;
            internal bool Option35 = true;
            internal bool Option36 = true;
            internal bool Option37 = true;
            internal bool Option38 = true;
            internal bool Option39 = true;
            internal bool Option40 = true;
            internal bool Option41 = true;
            internal bool Option42 = true;
            /// <summary>
            /// The eleven message defaults come from consecutive resource indexes.
            /// </summary>
            internal string Message01 = ResourceStringReader.DecryptString(4332);
            internal string Message02 = ResourceStringReader.DecryptString(4336);
            internal string Message03 = ResourceStringReader.DecryptString(4340);
            internal string Message04 = ResourceStringReader.DecryptString(4344);
            internal string Message05 = ResourceStringReader.DecryptString(4348);
            internal string Message06 = ResourceStringReader.DecryptString(4352);
            internal string Message07 = ResourceStringReader.DecryptString(4356);
            internal string Message08 = ResourceStringReader.DecryptString(4360);
            internal string Message09 = ResourceStringReader.DecryptString(4364);
            internal string Message10 = ResourceStringReader.DecryptString(4368);
            internal string Message11 = ResourceStringReader.DecryptString(4372);
            internal bool Option43 = true;
            internal int RenewalDays = 90;
            internal string Notes = "";
            internal string SupportEmail = ResourceStringReader.DecryptString(4376);
            /// <summary>
            /// Settings starts as an empty Hashtable for each instance.
            /// </summary>
            internal Hashtable Settings = new Hashtable();




            /// <summary>
            /// Check the signature of a signed licence file
            /// </summary>
            ///
            /// <param name="data">A length-prefixed signature followed by the signed content</param>
            ///
            /// <returns>
            /// True if the signature is valid
            /// </returns>

            internal bool VerifySignature(byte[] data)
            {
                try
                {
                    // The whole buffer is wrapped without copying. BinaryReader reads the Int32
                    // length prefix as little-endian.
                    MemoryStream stream = new MemoryStream(data);
                    BinaryReader reader = new BinaryReader(stream);
                    stream.Position = 0;
                    // The first four bytes give the signature length. A negative length makes
                    // ReadBytes throw, which returns false, and a length past the end yields a
                    // shorter signature.
                    byte[] signature = reader.ReadBytes(reader.ReadInt32());
                    // The content is everything after the prefix and signature. In a 100-byte
                    // array with a prefix of 64, the signature is 64 bytes and the content is 100
                    // - 4 - 64 = 32 bytes.
                    byte[] content = reader.ReadBytes((int)(stream.Length - 4 - signature.Length));
                    reader.Close();
                    // A new signature key is built from resource string 4020 and the value 2048 on
                    // every call, instead of reading the static Validator field.
                    if (ActivationLicenseProvider.VerifySignature(ActivationLicenseProvider.CreateSignatureKey(ResourceStringReader.DecryptString(4020), 2048), content, signature))
                        return true;
                    return false;
                }
                catch
                {
                    // Any exception, including a malformed prefix or a failure in key creation, is
                    // reported as an invalid signature.
                    return false;
                }
            }




            /// <summary>
            /// Read a chunk whose length is given by the byte at the position
            /// </summary>
            ///
            /// <param name="position">The position of the length byte, moved past the chunk</param>
            /// <param name="data">The source bytes</param>
            ///
            /// <returns>
            /// The chunk bytes
            /// </returns>

            private static byte[] ReadChunk(ref int position, byte[] data)
            {
                // The length byte allows chunks of 0 to 255 bytes. A position outside data throws
                // IndexOutOfRangeException.
                byte[] chunk = new byte[(int)data[position]];
                // The chunk starts one byte after the length byte. If data ends too early,
                // Array.Copy throws and position is left unchanged.
                Array.Copy(data, position + 1, chunk, 0, chunk.Length);
                // Moves past the length byte and the chunk. Starting at 5 with data[5] equal to 3,
                // the method copies data[6] to data[8] and leaves position at 9.
                position = position + 1 + chunk.Length;
                return chunk;
            }
        }
    }
}
