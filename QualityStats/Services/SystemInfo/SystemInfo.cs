namespace QualityStats.Services.SystemInfo
{
    using System;
    using System.Globalization;
    using System.Management;
    using System.Text;
    using QualityStats.CoreTypes;

    internal sealed class SystemInfo
    {
        private const byte NULL = 0;
        private byte[] raw;

        internal string modelNumber { get; private set; }

        internal string serialNumber { get; private set; }

        internal string brand { get; private set; }

        internal string family { get; private set; }

        internal string subbrand { get; private set; }

        internal string os { get; private set; }

        internal string locale { get; private set; }

        internal string country { get; private set; }

        /// <summary>
        /// Constructor with default value parameters
        /// </summary>
        /// <param name="SaveInRegistry">Not used.</param>
        internal SystemInfo(bool SaveInRegistry = false)
        {
            this.raw = null;
            this.modelNumber = null;
            this.serialNumber = null;
            this.brand = null;
            this.subbrand = null;
            this.family = null;
            this.country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            this.locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            try
            {
                // Try to read the SMBios table using native API 
                raw = SafeNativeMethods.ReadSMBiosTable();

                // If we couldn't read table, try using WMI query
                if (raw == null || raw.Length == 0)
                {
                    GetSMBiosTableFromWMI();
                }

                this.ParseSMBiosTable();

                if (subbrand == null && family != null)
                {
                    subbrand = family.Split(' ')[0];
                }

                if (subbrand != null && brand == null)
                {
                    if (subbrand.Contains("think", StringComparison.OrdinalIgnoreCase))
                    {
                        this.brand = "Think";
                    }
                    else if (subbrand.Contains("idea", StringComparison.OrdinalIgnoreCase))
                    {
                        this.brand = "Idea";
                    }
                    else if (subbrand.Contains("evritra", StringComparison.OrdinalIgnoreCase))
                    {
                        this.brand = "Evritra";
                    }
                    else if (subbrand.Contains("nec", StringComparison.OrdinalIgnoreCase))
                    {
                        this.brand = "NEC";
                    }
                    else if (subbrand.Contains("medion", StringComparison.OrdinalIgnoreCase))
                    {
                        this.brand = "Medion";
                    }
                    else
                    {
                        this.brand = "Other";
                    }
                }
            }
            catch
            {
                //  Something is wrong with the WMI query
            }
        }

        /// <summary>
        /// Parses the Type0 SM BIOS structure.
        /// </summary>
        /// <param name="offset">Offset of the current structure.</param>
        /// <param name="enclosureType">Type of the enclosure.</param>
        /// <param name="brandType">Type of the brand.</param>
        private void ParseType0SMBiosStructure(int offset, out byte enclosureType, out byte brandType)
        {
            enclosureType = 0;
            brandType = 0;

            try
            {
                enclosureType = (byte)(raw[offset + 16] & 0x07);
                brandType = (byte)((byte)(raw[offset + 16] & 0xf8) >> 3);
            }
            catch
            {
                // Intentionally left blank.  We just need to snag all this of the first chance at an invalid index as quick as possible.
            }
        }

        /// <summary>
        /// Parses the Type1 SM BIOS structure.
        /// </summary>
        /// <param name="offset">Offset of the current structure.</param>
        /// <param name="serial_type1">The serial_type1.</param>
        private void ParseType1SMBiosStructure(int offset, out string serial_type1)
        {
            if (this.modelNumber == null)
            {
                this.modelNumber = this.GetString(raw[offset + 5], offset);
            }

            serial_type1 = this.GetString(raw[offset + 7], offset);

            if (family == null)
            {
                this.family = this.GetString(raw[offset + 6], offset);

                if (this.family == null || this.family.Length == 0)
                {
                    this.family = this.GetString(raw[offset + 26], offset);
                }
            }
        }

        /// <summary>
        /// Parse SMBIOS table in order to get model number, brand and serial number
        /// </summary>
        private void ParseSMBiosTable()
        {
            byte enclosure_type_type0 = 0;
            byte brand_type_type0 = 0;
            string serial_type1 = null;
            string serial_type2 = null;

            if (raw != null && raw.Length > 0)
            {
                int actStruct = 0;
                for (int i = 0; i < raw.Length; i += GetLengthOfStructure(i))
                {
                    if (raw[i] == 0)  // Structure type 0 - BIOS
                    {
                        ParseType0SMBiosStructure(i, out enclosure_type_type0, out brand_type_type0);

                        if (3 <= ++actStruct)
                        {
                            break;
                        }
                    }
                    else if (raw[i] == 1)   // Structure type 1 - system
                    {
                        ParseType1SMBiosStructure(i, out serial_type1);

                        if (3 <= ++actStruct)
                        {
                            break;
                        }
                    }
                    else if (raw[i] == 2)   // Structure type 2 - baseboard
                    {
                        serial_type2 = GetString(raw[i + 7], i);
                        if (3 <= ++actStruct)
                        {
                            break;
                        }
                    }
                }

                if (this.serialNumber == null)
                {
                    if (IsIdeaPad(brand_type_type0, enclosure_type_type0))
                    {
                        this.serialNumber = serial_type2;
                    }
                    else
                    {
                        this.serialNumber = serial_type1;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether this is a device from IdeaPad series.
        /// </summary>
        /// <param name="_brandType">Brand type.</param>
        /// <param name="_enclosureType">Type of the computer enclosure.</param>
        /// <returns>
        /// true if it is a device from IdeaPad series; otherwise, false.
        /// </returns>
        private bool IsIdeaPad(byte _brandType, byte _enclosureType)
        {
            return _brandType == 3 && _enclosureType == 2;
        }

        /// <summary>
        /// Gets the length of SMBIOS structure.
        /// </summary>
        /// <param name="p">The current byte offset.</param>
        /// <returns>Number of bytes of the current Structure's length.</returns>
        private int GetLengthOfStructure(int p)
        {
            int length = this.raw[p + 1];
            while (this.raw[p + length] != NULL || this.raw[p + length + 1] != NULL)
            {
                length++;
            }

            return length + 2;
        }

        /// <summary>
        /// Gets the string of SMBIOS structure.
        /// </summary>
        /// <param name="strNum">The offset of the string.</param>
        /// <param name="p">Position in the array.</param>
        /// <returns>The string, or null if it is not present or empty.</returns>
        private string GetString(int strNum, int p)
        {
            int currStr = 1;
            p += this.raw[p + 1];

            if (strNum == 0 || this.raw[p] == NULL)
            {
                return null;
            }

            while (currStr != strNum)
            {
                while (this.raw[p] != NULL)
                {
                    p++;
                }

                p++;
                currStr++;
            }

            int stringSize = 0;
            while (raw[p + stringSize] != NULL)
            {
                stringSize++;
            }

            return stringSize == 0 ? null : Encoding.ASCII.GetString(this.raw, p, stringSize);
        }

        /// <summary>
        /// Reads the SMBIOS Table out of WMI
        /// </summary>
        /// <returns>true if we were able to get the SMBIOS data via this methodology, false otherwise</returns>
        private bool GetSMBiosTableFromWMI()
        {
            bool wmiReadSucceeded = false;
            ManagementObjectCollection smBIOSObjects = null;
            ManagementObjectSearcher sMBIOSSearcher = null;
            try
            {
                sMBIOSSearcher = new ManagementObjectSearcher(
                    @"root\WMI",
                    "SELECT SMBiosData FROM MSSMBios_RawSMBiosTables");

                smBIOSObjects = sMBIOSSearcher.Get();

                if (smBIOSObjects != null)
                {
                    foreach (ManagementObject smBIOS in smBIOSObjects)
                    {
                        this.raw = (byte[])smBIOS["SMBiosData"];
                        break;
                    }
                }

                if (raw != null && raw.Length > 0)
                {
                    wmiReadSucceeded = true;
                }
            }
            catch
            {
                // Something is wrong with the WMI query
            }
            finally
            {
                if (smBIOSObjects != null)
                {
                    smBIOSObjects.Dispose();
                }

                if (sMBIOSSearcher != null)
                {
                    sMBIOSSearcher.Dispose();
                }
            }

            return wmiReadSucceeded;
        }
    }
}
