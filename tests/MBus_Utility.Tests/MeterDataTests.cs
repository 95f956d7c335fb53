/*
 * Feeds hand-built 0x2B reply frames to Main.Process_Eu_MeterData and checks the per-record tables
 * it fills: data coding and length, DIF and VIF bytes, storage bits, and where parsing stops.
 */
using System;
using System.Linq;
using MBus_Utility;
using Xunit;

public class MeterDataTests
{
    readonly Main m = new Main(null);

    /// <summary>Parses a 0x2B reply whose data is CI 0x72, a fixed header, then the given records.</summary>
    void Parse(string records)
    {
        string hex = "72 78563412 3A63 01 07 2A 00 0000 " + records;
        // A token may hold several bytes, so "78563412" becomes four bytes; the double spaces
        // leave empty tokens, which are skipped.
        byte[] data = hex.Split(' ').Where(s => s != "").SelectMany(s => Enumerable.Range(0, s.Length / 2)
            .Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16))).ToArray();
        // The length byte counts only the data, and two zero bytes follow it.
        byte[] frame = new byte[] { 1, 0x2B, (byte)data.Length }.Concat(data).Concat(new byte[2]).ToArray();
        m.Process_Eu_MeterData(frame, frame.Length);
    }

    int[] Row(int[,] table)
    {
        // Reads the first currentEuDataNum entries of the current meter's row.
        return Enumerable.Range(0, m.currentEuDataNum).Select(k => table[m.currentEuMeterNum, k]).ToArray();
    }

    [Fact]
    public void EachCodingTakesItsLengthAndThirteenRecordsAreKept()
    {
        // Fourteen records go in but only thirteen are kept; coding 5 takes 4 bytes, 7 takes 8 and
        // 0x0E takes 6.
        Parse("00 13  01 13 AA  02 13 AAAA  03 13 AAAAAA  04 13 AAAAAAAA  05 13 AAAAAAAA  06 13 AAAAAAAAAAAA " +
              "07 13 AAAAAAAAAAAAAAAA  09 13 AA  0A 13 AAAA  0B 13 AAAAAA  0C 13 AAAAAAAA  0E 13 AAAAAAAAAAAA  0C 13 AAAAAAAA");

        Assert.Equal(13, m.currentEuDataNum);
        Assert.Equal(13, m.EuMeterTotolVarible[0]);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 9, 10, 11, 12, 14 }, m.EuMeterunit);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 4, 6, 8, 1, 2, 3, 4, 6 }, m.EuMeterunit.Select(c => m.EU_UnitLen[c]));
        Assert.All(Row(m.EuMeterVIF), v => Assert.Equal(0x13, v));
        Assert.Equal("12 digit BCD", m.EU_Unit[14]);
        Assert.Equal("0.001 m3", m.EU_VariableDataValue[0x13]);
    }

    [Fact]
    public void DifeStorageBitsVifeAndExtensionTables()
    {
        Parse("8C 01 96 3C 11223344  C2 82 01 FD 17 0000  01 FB 9A 01 00");

        Assert.Equal(new[] { 0x8C, 0xC2, 0x01 }, Row(m.EuMeterDIF));
        Assert.Equal(new[] { 0x96, 0xFD, 0xFB }, Row(m.EuMeterVIF));
        // Storage is DIF bit 6 plus four bits from each DIFE, shifted up by 1 and then 5, so C2 82
        // 01 gives 1 | 2<<1 | 1<<5 = 37.
        Assert.Equal(new[] { 2, 1 | 2 << 1 | 1 << 5, 0 }, Row(m.EuMeterStoreLen));
        Assert.Equal(new[] { 0x16, 0x7D, 0x7B }, m.EuMeterdecrip.Take(3));
        Assert.Equal("Extension table 0xFD", m.EU_Description[0x7D]);
    }

    [Fact]
    public void VariableLengthFillersAndEndMark()
    {
        // 2F fillers are skipped, E2 and C2 each take two bytes, and 0F ends parsing, so the
        // record after it is not counted.
        Parse("2F 2F 0D FD0C 03 414243  0D 13 E2 AAAA  0D 13 C2 AAAA  2F 0C 13 11223344  0F 0C 13 11223344");

        // ID bytes 78 56 34 12 are shown reversed.
        Assert.Equal("12345678", m.ScanEuID);
        Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, m.retEuID);
        Assert.Equal(7, m.ScanEuType);
        Assert.Equal(4, m.currentEuDataNum);
        Assert.Equal(new[] { 0x0D, 0x0D, 0x0D, 0x0C }, Row(m.EuMeterDIF));
        Assert.Equal(new[] { 0xFD, 0x13, 0x13, 0x13 }, Row(m.EuMeterVIF));
    }
}
