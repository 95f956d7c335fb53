using System;
using System.Data;

namespace MBus_Utility
{
    /// <summary>
    /// The meter state that the Add Meter dialog (Form_Meter) reads and writes. This window does not
    /// open the dialog; a caller opens it on a connected Main.
    /// </summary>
    public partial class Main
    {
        /// <summary>Meters one gateway holds.</summary>
        public const int MaxMeterNum = 100;
        /// <summary>Records kept for one EN 13757 meter: MeterTemp holds 9 + 4 x 13 bytes.</summary>
        public const int MaxEuRecord = 13;

        // Flags and scan results that a caller sets before opening the dialog.
        public bool FormMeterSetOK = false;
        public bool MeterScanned = false;
        public bool ScanEuMeter = false;
        public string ScanEuID = "";
        public int ScanEuType = 0;
        public int ScanEuAddr = 0;
        public bool ScanCnMeter = false;
        public string ScanCnID = "";
        public int ScanCnType = 0;
        public int ScanCnDataLen = 0;
        public byte[] retCnID = new byte[7];
        public Form_Meter MeterForm;

        /// <summary>The meter list: a header row per meter and one row per value.</summary>
        public DataTable meterDT = NewMeterTable();
        public int MeterQuantity = 0;
        public string[] currentMeterIDs = new string[MaxMeterNum];
        public byte[] currentMeterProtocols = new byte[MaxMeterNum];
        public byte[] currentMeterMediums = new byte[MaxMeterNum];
        /// <summary>Bit 0: an EN 13757 meter was added, bit 1: a CJ/T-188 meter.</summary>
        public int MeterProtocol = 0;
        public short MeterPollingTime = 0;
        /// <summary>Next free register address for meter values.</summary>
        public int CurrentModAddr = 0;
        /// <summary>The record of the last meter added.</summary>
        public byte[] MeterTemp = new byte[64];

        // One EN 13757 meter's parsed data, filled by Process_Eu_MeterData.
        public byte[] retEuID = new byte[4];
        public int currentEuDataNum = 0;
        public int[] EuMeterunit = new int[MaxEuRecord];
        public int[] EuMeterdecrip = new int[MaxEuRecord];
        public int currentEuMeterNum = 0;
        public int[] EuMeterTotolVarible = new int[MaxMeterNum];
        public int[,] EuMeterDIF = new int[MaxMeterNum, MaxEuRecord];
        public int[,] EuMeterVIF = new int[MaxMeterNum, MaxEuRecord];
        public int[,] EuMeterStoreLen = new int[MaxMeterNum, MaxEuRecord];

        /// <summary>Name of each data field coding (DIF bits 0-3).</summary>
        public string[] EU_Unit = { "No data", "8 bit integer", "16 bit integer", "24 bit integer",
                                    "32 bit integer", "32 bit real", "48 bit integer", "64 bit integer",
                                    "Selection for readout", "2 digit BCD", "4 digit BCD", "6 digit BCD",
                                    "8 digit BCD", "Variable length", "12 digit BCD", "Special functions" };
        /// <summary>Length in bytes of each data field coding; variable length has none fixed.</summary>
        public int[] EU_UnitLen = { 0, 1, 2, 3, 4, 4, 6, 8, 0, 1, 2, 3, 4, 0, 6, 0 };
        /// <summary>Quantity of each primary VIF (VIF and 0x7F).</summary>
        public string[] EU_Description = VifTable(false);
        /// <summary>Unit with the scale that each primary VIF gives.</summary>
        public string[] EU_VariableDataValue = VifTable(true);

        static DataTable NewMeterTable()
        {
            DataTable dt = new DataTable("Meter");
            foreach (string name in new[] { "No.", "Serial Num", "Protocol", "Address", "Medium", "Value/Size",
                                            "Unit", "Cycle (S)", "User Label", "Description", "Modbus Addr" })
                dt.Columns.Add(name);
            return dt;
        }

        static string[] VifTable(bool unit)
        {
            string[] t = new string[128];
            string[] time = { "s", "min", "h", "d" };
            for (int v = 0; v < 128; v++)
                t[v] = unit ? "" : "Reserved";
            Scaled(t, unit, 0x00, 8, -3, "Energy", "Wh");
            Scaled(t, unit, 0x08, 8, 0, "Energy", "J");
            Scaled(t, unit, 0x10, 8, -6, "Volume", "m3");
            Scaled(t, unit, 0x18, 8, -3, "Mass", "kg");
            Named(t, unit, 0x20, "On time", time);
            Named(t, unit, 0x24, "Operating time", time);
            Scaled(t, unit, 0x28, 8, -3, "Power", "W");
            Scaled(t, unit, 0x30, 8, 0, "Power", "J/h");
            Scaled(t, unit, 0x38, 8, -6, "Volume flow", "m3/h");
            Scaled(t, unit, 0x40, 8, -7, "Volume flow", "m3/min");
            Scaled(t, unit, 0x48, 8, -9, "Volume flow", "m3/s");
            Scaled(t, unit, 0x50, 8, -3, "Mass flow", "kg/h");
            Scaled(t, unit, 0x58, 4, -3, "Flow temperature", "°C");
            Scaled(t, unit, 0x5C, 4, -3, "Return temperature", "°C");
            Scaled(t, unit, 0x60, 4, -3, "Temperature difference", "K");
            Scaled(t, unit, 0x64, 4, -3, "External temperature", "°C");
            Scaled(t, unit, 0x68, 4, -3, "Pressure", "bar");
            Named(t, unit, 0x6C, "Date", "type G");
            Named(t, unit, 0x6D, "Date and time", "type F");
            Named(t, unit, 0x6E, "Units for H.C.A.", "");
            Named(t, unit, 0x70, "Averaging duration", time);
            Named(t, unit, 0x74, "Actuality duration", time);
            Named(t, unit, 0x78, "Fabrication number", "");
            Named(t, unit, 0x79, "Enhanced identification", "");
            Named(t, unit, 0x7A, "Bus address", "");
            Named(t, unit, 0x7B, "Extension table 0xFB", "see VIFE");
            Named(t, unit, 0x7C, "VIF in following string", "");
            Named(t, unit, 0x7D, "Extension table 0xFD", "see VIFE");
            Named(t, unit, 0x7E, "Any VIF", "");
            Named(t, unit, 0x7F, "Manufacturer specific", "");
            return t;
        }

        /// <summary>count codes from first whose unit scale is 10^exp, 10^(exp+1), ...</summary>
        static void Scaled(string[] t, bool unit, int first, int count, int exp, string name, string symbol)
        {
            for (int i = 0; i < count; i++, exp++)
                t[first + i] = !unit ? name : (exp < 0 ? "0." + new string('0', -exp - 1) + "1" : "1" + new string('0', exp)) + " " + symbol;
        }

        static void Named(string[] t, bool unit, int first, string name, params string[] units)
        {
            for (int i = 0; i < units.Length; i++)
                t[first + i] = unit ? units[i] : name;
        }

        /// <summary>
        /// Reads a 0x2B reply (01 2B count, the data, 2 CRC bytes) whose data is the meter's
        /// EN 13757-3 user data: CI field, 12-byte fixed header, then the data records.
        /// </summary>
        public void Process_Eu_MeterData(byte[] frame, int length)
        {
            int end = length - 2, pos = 3 + 13, k = 0;
            if (end >= pos)
            {
                // Identification number: 4 BCD bytes, least significant first.
                Array.Copy(frame, 4, retEuID, 0, 4);
                ScanEuID = retEuID[3].ToString("X2") + retEuID[2].ToString("X2") + retEuID[1].ToString("X2") + retEuID[0].ToString("X2");
                ScanEuType = frame[3 + 8];
            }
            while (pos < end && k < MaxEuRecord)
            {
                int dif = frame[pos++];
                if (dif == 0x2F)
                    continue;   // idle filler
                if ((dif & 0x0F) == 0x0F)
                    break;      // manufacturer specific data to the end
                int storage = (dif >> 6) & 1, last = dif;
                for (int i = 0; (last & 0x80) != 0; i++)
                {
                    last = frame[pos++];
                    storage |= (last & 0x0F) << (1 + 4 * i);
                }
                int vif = frame[pos++];
                for (last = vif; (last & 0x80) != 0; )
                    last = frame[pos++];
                int coding = dif & 0x0F, len = EU_UnitLen[coding];
                if (coding == 0x0D)
                {
                    int lvar = frame[pos++];
                    len = lvar < 0xC0 ? lvar : lvar < 0xE0 ? lvar & 0x0F : lvar < 0xF0 ? lvar - 0xE0 : lvar < 0xF5 ? 4 * (lvar - 0xEC) : lvar == 0xF5 ? 6 : 8;
                }
                pos += len;

                EuMeterunit[k] = coding;
                EuMeterdecrip[k] = vif & 0x7F;
                EuMeterDIF[currentEuMeterNum, k] = dif;
                EuMeterVIF[currentEuMeterNum, k] = vif;
                EuMeterStoreLen[currentEuMeterNum, k] = storage;
                k++;
            }
            currentEuDataNum = k;
            EuMeterTotolVarible[currentEuMeterNum] = k;
        }
    }
}
