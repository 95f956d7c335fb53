/*
 * Round-trips "rate,data,parity,stop" text through Setting.GetParaMeter, which packs it into four
 * bytes, and GetDisplayValue, which unpacks them. The tests also check Setting's CRC16 and its
 * refusals of bad input.
 */
using System.Linq;
using MBus_Utility;
using Xunit;

public class SettingTests
{
    readonly Setting setting = new Setting();

    byte[] Encode(string text)
    {
        byte fdr = 0, dlm = 0, dll = 0, lcr = 0;
        Assert.True(setting.GetParaMeter(text.Split(','), ref fdr, ref dlm, ref dll, ref lcr));
        return new[] { fdr, dlm, dll, lcr };
    }

    string Decode(byte[] b)
    {
        string[] para = new string[4];
        setting.GetDisplayValue(ref para, b[0], b[1], b[2], b[3]);
        return string.Join(",", para);
    }

    [Fact]
    public void CrcOfKnownFrameCoversOnlyTheGivenLength()
    {
        byte hi = 0, lo = 0;
        // The seventh byte, 0x55, lies past the given length and must not change the CRC.
        setting.GetCRC16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0x55 }, 6, ref hi, ref lo);
        Assert.Equal(0xC5, lo);
        Assert.Equal(0xCD, hi);
    }

    [Fact]
    public void EachParityLetterBothWays()
    {
        var lcr = new[] { "n", "o", "e", "1", "0" }.ToDictionary(p => p, p => Encode("9600,8," + p.ToUpper() + ",1")[3]);
        // Parity sets bits 3 to 5 above the 0x03 of 8 data bits and 1 stop bit; letters go in
        // upper-case and come back lower-case.
        Assert.Equal(new byte[] { 0x03, 0x0B, 0x1B, 0x2B, 0x3B }, lcr.Values.ToArray());
        foreach (var p in lcr)
            Assert.Equal("9600,8," + p.Key + ",1", Decode(new byte[] { 0x10, 0x00, 0x78, p.Value }));
    }

    [Fact]
    public void DataWidthAndStopCountBothWays()
    {
        foreach (int data in new[] { 5, 6, 7, 8 })
            foreach (int stop in new[] { 1, 2 })
            {
                string text = "1200," + data + ",n," + stop;
                byte[] b = Encode(text);
                // The low two bits hold data width minus 5 and bit 2 marks 2 stop bits, so 7 and 2
                // give 6.
                Assert.Equal(data - 5 | (stop == 2 ? 4 : 0), b[3]);
                Assert.Equal(text, Decode(b));
            }
    }

    [Fact]
    public void DivisorForFixedRatesAndFractionForOthers()
    {
        // 300 gives divisor 0x0F00 = 3840 and 115200 gives 10, each being 1152000 divided by the
        // rate.
        Assert.Equal(new byte[] { 0x10, 0x0F, 0x00, 0x03 }, Encode("300,8,n,1"));
        Assert.Equal(new byte[] { 0x10, 0x00, 0x0A, 0x03 }, Encode("115200,8,n,1"));

        // 250000 is not encoded with 0x10 first, and it only needs to decode to within 1000 of
        // itself.
        byte[] b = Encode("250000,8,n,1");
        Assert.NotEqual(0x10, b[0]);
        Assert.InRange(int.Parse(Decode(b).Split(',')[0]), 249000, 251000);
    }

    [Fact]
    public void RefusesEachBadFieldWithAMessage()
    {
        Rig.OnUiThread(() =>
        {
            foreach (string text in new[] { "9600,8,e", "0,8,e,1", "fast,8,e,1", "1,8,e,1", "9600,4,e,1", "9600,8,x,1", "9600,8,,1", "9600,8,e,3" })
            {
                byte fdr = 1, dlm = 2, dll = 3, lcr = 4;
                bool ok = true;
                // Each bad field raises exactly one message box, returns false and leaves every
                // byte at its 1, 2, 3, 4 marker.
                Assert.Equal(1, Rig.Dismissing(() => ok = setting.GetParaMeter(text.Split(','), ref fdr, ref dlm, ref dll, ref lcr)));
                Assert.False(ok, text);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { fdr, dlm, dll, lcr });
            }
        });
    }
}
