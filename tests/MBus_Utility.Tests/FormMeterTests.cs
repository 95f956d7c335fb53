using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using MBus_Utility;
using Xunit;

public class FormMeterTests
{
    /// <summary>
    /// Finds a control by Name among the form's direct children only; a control of the wrong type
    /// throws InvalidCastException.
    /// </summary>
    static T Ctl<T>(Form f, string name) where T : Control
    {
        return (T)f.Controls[name];
    }

    /// <summary>
    /// The columns are created untyped, so their cells hold strings; a cell never set would hold
    /// DBNull and make Cast throw.
    /// </summary>
    static string[] Row(Main m, int i)
    {
        return m.meterDT.Rows[i].ItemArray.Cast<string>().ToArray();
    }

    static Form_Meter Dialog(Main m, bool scan)
    {
        // scan is passed straight through; the scanned tests pass true only after setting Main's
        // Scan fields.
        var dlg = new Form_Meter(m, scan);
        m.MeterForm = dlg;
        dlg.Show();
        return dlg;
    }

    [Fact]
    public void EnMeterAddedByBusAddress()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                // Values start at register 0x20 so that the addresses below read as offsets: a
                // 4-byte value takes two registers and a 2-byte value takes one.
                m.CurrentModAddr = 0x20;
                var dlg = Dialog(m, false);
                Ctl<TextBox>(dlg, "Sntxt").Text = "12345678";
                Ctl<ComboBox>(dlg, "Mediumcbx").SelectedIndex = 4;
                Ctl<ComboBox>(dlg, "Addrcbx").Text = "5";
                Ctl<Button>(dlg, "button1").PerformClick();

                // The header row's last cell is the meter's register span, 0x2A - 0x20 = 10, which
                // is also MeterTemp[1]; medium index 4 is stored as medium byte 4.
                Assert.Equal(new[] { "1", "12345678", "EN 13757", "5", "4. Heat (outlet)", "", "", "60", "", "", "000A" }, Row(m, 0));
                // Record DIF 0x0C, VIF 0x06: coding 0xC is 8 digit BCD of 4 bytes, and VIF 6 is
                // the seventh Energy code counted from 10^-3 Wh, so 10^3 = 1000 Wh.
                Assert.Equal(new[] { "", "", "", "", "", "1000 Wh", "8 digit BCD", "", "", "Energy", "0020" }, Row(m, 1));
                // VIF 0x14 is Volume code 4 counted from 10^-6 m3, giving 10^-2 = 0.01 m3; the
                // previous 4-byte value moved the address from 0x20 to 0x22.
                Assert.Equal(new[] { "0.01 m3", "Volume", "0022" }, Row(m, 2).Where((c, i) => i == 5 || i == 9 || i == 10));
                // DIF 0x0A is 4 digit BCD, two bytes, so this value takes one register and the
                // next one starts at 0x25.
                Assert.Equal(new[] { "0.1 °C", "4 digit BCD", "Flow temperature", "0024" }, Row(m, 3).Skip(5).Where(c => c != ""));
                Assert.Equal(new[] { "Return temperature", "0025" }, Row(m, 4).Skip(9));
                Assert.Equal(new[] { "type F", "32 bit integer", "Date and time", "0026" }, Row(m, 5).Skip(5).Where(c => c != ""));
                // DIF 0x4C sets bit 6, so this repeat of the energy record carries storage number
                // 1 in MeterTemp.
                Assert.Equal(new[] { "1000 Wh", "Energy", "0028" }, Row(m, 6).Where((c, i) => i == 5 || i == 9 || i == 10));
                Assert.Equal(7, m.meterDT.Rows.Count);
                Assert.Equal(0x2A, m.CurrentModAddr);
                // Layout: protocol 1, register span 10, bus address 5, serial 12345678 as BCD
                // least significant byte first, medium 4, record count 6, then DIF, VIF, storage
                // number and data length per record, 9 + 6 x 4 = 33 bytes.
                Assert.Equal(new byte[] { 1, 10, 5, 0x78, 0x56, 0x34, 0x12, 4, 6,
                                          0x0C, 0x06, 0, 4, 0x0C, 0x14, 0, 4, 0x0A, 0x5A, 0, 2,
                                          0x0A, 0x5E, 0, 2, 0x04, 0x6D, 0, 4, 0x4C, 0x06, 1, 4 }, m.MeterTemp.Take(33));
                Assert.All(m.MeterTemp.Skip(33), b => Assert.Equal(0, b));
                Assert.Equal(1, m.MeterQuantity);
                Assert.Equal(1, m.currentMeterProtocols[0]);
                Assert.Equal(4, m.currentMeterMediums[0]);
                Assert.Equal(1, m.MeterProtocol);
                Assert.True(m.FormMeterSetOK);
                // The OK click clears Main.MeterForm, which Dialog had set.
                Assert.Null(m.MeterForm);
            }
        });
    }

    [Fact]
    public void CjMeterAddedByHandInBothFrameSizes()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                var dlg = Dialog(m, false);
                // Index 1 is CJ/T-188; left at its defaults, this meter gets medium 0x10 and 19
                // data bytes.
                Ctl<ComboBox>(dlg, "Procbx").SelectedIndex = 1;
                Ctl<TextBox>(dlg, "Sntxt").Text = "12345678901234";
                Ctl<Button>(dlg, "button1").PerformClick();
                // Copied now because the second dialog overwrites MeterTemp.
                byte[] first = m.MeterTemp.Take(10).ToArray();

                dlg = Dialog(m, false);
                Ctl<ComboBox>(dlg, "Procbx").SelectedIndex = 1;
                Ctl<ComboBox>(dlg, "Mediumcbx").SelectedIndex = 4;
                // The 14-digit serial packs into 7 BCD bytes in text order, so the 'A' lands as
                // the byte 0x0A.
                Ctl<TextBox>(dlg, "Sntxt").Text = "000000000A4321";
                Ctl<Button>(dlg, "button1").PerformClick();

                // A 19-byte meter spans 11 registers, shown as hex B, with four value rows.
                Assert.Equal(new[] { "1", "12345678901234", "CJ/T-188", "-", "10H. 冷水水表", "19 (bytes)", "", "60", "", "", "B" }, Row(m, 0));
                Assert.Equal(new[] { "5", "BCD碼", "", "", "當前累積流量", "0000" }, Row(m, 1).Skip(5));
                // The first meter's last value sits at register 10, so the second meter begins at
                // 0x0B.
                Assert.Equal("000A", Row(m, 4)[10]);
                Assert.Equal(new byte[] { 2, 19, 0x10, 0x12, 0x34, 0x56, 0x78, 0x90, 0x12, 0x34 }, first);
                // Medium index 4 in the CJ list is type 0x20, whose 43 data bytes span 26
                // registers, hex 1A.
                Assert.Equal(new[] { "2", "000000000A4321", "CJ/T-188", "-", "20H. 熱量表(計熱量)", "43 (bytes)", "", "60", "", "", "1A" }, Row(m, 5));
                Assert.Equal(new[] { "結算日熱量", "000B" }, Row(m, 6).Skip(9));
                Assert.Equal(new[] { "狀態", "0024" }, Row(m, 15).Skip(9));
                Assert.Equal(16, m.meterDT.Rows.Count);
                // The 11 registers of the first meter plus the 26 of the second.
                Assert.Equal(11 + 26, m.CurrentModAddr);
                Assert.Equal(new byte[] { 2, 43, 0x20, 0, 0, 0, 0, 0x0A, 0x43, 0x21, 0 }, m.MeterTemp.Take(11));
                Assert.Equal(new byte[] { 0x10, 0x20 }, m.currentMeterMediums.Take(2));
                Assert.Equal(2, m.MeterQuantity);
                // Only bit 1 is set because no EN 13757 meter was added.
                Assert.Equal(2, m.MeterProtocol);
            }
        });
    }

    [Fact]
    public void ScannedEnMeterShowsItsOwnMediumLocked()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                byte[] data = rig.Device.Meters[12];
                byte[] frame = new byte[] { 1, 0x2B, (byte)data.Length }.Concat(data).Concat(new byte[2]).ToArray();
                m.MeterScanned = true;
                m.ScanEuMeter = true;
                m.ScanEuAddr = 12;
                // Fills ScanEuID and ScanEuType from the identification and medium fields of the
                // fixed header.
                m.Process_Eu_MeterData(frame, frame.Length);
                var dlg = Dialog(m, true);

                Assert.Equal("87654321", Ctl<TextBox>(dlg, "Sntxt").Text);
                // The header's medium byte 0x16 is 22, so the EN list shows entry 22.
                Assert.Equal("22. Cold water", Ctl<ComboBox>(dlg, "Mediumcbx").Text);
                Assert.Equal("12", Ctl<ComboBox>(dlg, "Addrcbx").Text);
                Assert.False(Ctl<ComboBox>(dlg, "Mediumcbx").Enabled || Ctl<ComboBox>(dlg, "Procbx").Enabled || Ctl<ComboBox>(dlg, "Addrcbx").Enabled);
                Ctl<Button>(dlg, "button1").PerformClick();

                Assert.Equal(new[] { "1", "87654321", "EN 13757", "12", "22. Cold water", "", "", "60", "", "", "6" }, Row(m, 0));
                // The value is the fourth Volume flow code counted from 10^-6 m3/h, giving 10^-3;
                // 6 digit BCD is three bytes and takes two registers.
                Assert.Equal(new[] { "0.001 m3/h", "6 digit BCD", "Volume flow", "0002" }, Row(m, 2).Skip(5).Where(c => c != ""));
                // VIF code 0x7D only names the extension table, so its unit text stays see VIFE.
                Assert.Equal(new[] { "see VIFE", "8 bit integer", "Extension table 0xFD", "0005" }, Row(m, 4).Skip(5).Where(c => c != ""));
                Assert.Equal(new byte[] { 1, 6, 12, 0x21, 0x43, 0x65, 0x87, 0x16, 4 }, m.MeterTemp.Take(9));
                // The OK click clears MeterScanned.
                Assert.False(m.MeterScanned);
            }
        });
    }

    [Fact]
    public void ScannedCjMeterShowsItsOwnMediumLocked()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                m.MeterScanned = true;
                m.ScanCnMeter = true;
                // Sets the fields a CJ/T-188 scan would leave, from which the dialog takes serial,
                // type and data length.
                m.ScanCnID = "12345678901234";
                m.ScanCnType = 0x20;
                m.ScanCnDataLen = 43;
                m.retCnID = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0x12, 0x34 };
                var dlg = Dialog(m, true);

                Assert.Equal("20H. 熱量表(計熱量)", Ctl<ComboBox>(dlg, "Mediumcbx").Text);
                Assert.Equal("--", Ctl<ComboBox>(dlg, "Addrcbx").Text);
                // Scanned values lock the serial and medium inputs.
                Assert.False(Ctl<TextBox>(dlg, "Sntxt").Enabled || Ctl<ComboBox>(dlg, "Mediumcbx").Enabled);
                Ctl<Button>(dlg, "button1").PerformClick();

                Assert.Equal(new[] { "1", "12345678901234", "CJ/T-188", "-", "20H. 熱量表(計熱量)", "43 (bytes)", "", "60", "", "", "1A" }, Row(m, 0));
                // A 43-byte meter gets ten value rows, running from register 0 to 0x19.
                Assert.Equal(new[] { "結算日熱量", "0000" }, Row(m, 1).Skip(9));
                Assert.Equal(new[] { "狀態", "0019" }, Row(m, 10).Skip(9));
                Assert.Equal(11, m.meterDT.Rows.Count);
                Assert.Equal(new byte[] { 2, 43, 0x20, 0x12, 0x34, 0x56, 0x78, 0x90, 0x12, 0x34, 0 }, m.MeterTemp.Take(11));
                Assert.Equal(0x20, m.currentMeterMediums[0]);
                Assert.False(m.MeterScanned);

                // MeterScanned must be set again because the previous OK cleared it; ScanCnID and
                // retCnID are reused with a 19-byte type 0x10.
                m.MeterScanned = true;
                m.ScanCnType = 0x10;
                m.ScanCnDataLen = 19;
                Ctl<Button>(Dialog(m, true), "button1").PerformClick();

                // The second meter's header shows its own span of 11 registers, hex B.
                Assert.Equal(new[] { "19 (bytes)", "", "60", "", "", "B" }, Row(m, 11).Skip(5));
                Assert.Equal(new[] { "當前累積流量", "001A" }, Row(m, 12).Skip(9));
                Assert.Equal(new[] { "狀態", "0024" }, Row(m, 15).Skip(9));
                // 26 registers for the first meter, then 11 for the second.
                Assert.Equal(26 + 11, m.CurrentModAddr);
            }
        });
    }

    [Fact]
    public void BadCycleOrSerialNumberAddsNothing()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                var dlg = Dialog(m, false);
                Ctl<ComboBox>(dlg, "Procbx").SelectedIndex = 1;
                Ctl<TextBox>(dlg, "Sntxt").Text = "12345678901234";
                Ctl<TextBox>(dlg, "Cycletxt").Text = "";
                // An empty cycle makes the click throw FormatException out of PerformClick, and a
                // 4-digit serial throws ArgumentOutOfRangeException; the table, count and address
                // stay unchanged, so both checks come before anything is added.
                Assert.Throws<FormatException>(() => Ctl<Button>(dlg, "button1").PerformClick());
                Ctl<TextBox>(dlg, "Cycletxt").Text = "60";
                Ctl<TextBox>(dlg, "Sntxt").Text = "1234";
                Assert.Throws<ArgumentOutOfRangeException>(() => Ctl<Button>(dlg, "button1").PerformClick());

                Assert.Equal(0, m.meterDT.Rows.Count);
                Assert.Equal(0, m.MeterQuantity);
                Assert.Equal(0, m.CurrentModAddr);
            }
        });
    }

    [Fact]
    public void SilentBusEndsBothWaits()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                rig.Device.Stop();
                var dlg = Dialog(m, false);
                Ctl<ComboBox>(dlg, "Addrcbx").Text = "5";
                var watch = Stopwatch.StartNew();
                // Without the mend the second wait never ends; five bytes after 20 s end it.
                using (var gateway = new SerialPort(Path.Combine(Path.GetDirectoryName(rig.Port), "gateway")))
                using (new System.Threading.Timer(_ => gateway.Write(new byte[5], 0, 5), null, 20000, -1))
                {
                    gateway.Open();
                    // Dismissing wraps the click and must return 2.
                    Assert.Equal(2, Rig.Dismissing(() => Ctl<Button>(dlg, "button1").PerformClick()));
                }

                // The bound is below the timer's 20 s, so the test passes only if both waits end
                // without the written bytes.
                Assert.True(watch.Elapsed.TotalSeconds < 15);
            }
        });
    }

    [Fact]
    public void SwitchingProtocolReloadsMedia()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                var dlg = Dialog(rig.Open(), false);
                var medium = Ctl<ComboBox>(dlg, "Mediumcbx");
                Ctl<ComboBox>(dlg, "Procbx").SelectedIndex = 1;
                // CJ/T-188 offers 9 media, defaults to 10H and shows no bus address.
                Assert.Equal(9, medium.Items.Count);
                Assert.Equal("10H. 冷水水表", medium.Text);
                Assert.Equal("--", Ctl<ComboBox>(dlg, "Addrcbx").Text);

                Ctl<ComboBox>(dlg, "Procbx").SelectedIndex = 0;
                // Switching back reloads the 36 EN media, with entry 7 and bus address 0.
                Assert.Equal(36, medium.Items.Count);
                Assert.Equal("7. Water", medium.Text);
                Assert.Equal("0", Ctl<ComboBox>(dlg, "Addrcbx").Text);
            }
        });
    }

    [Fact]
    public void CancelAddsNothing()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                var dlg = Dialog(m, false);
                // button2 hides the dialog without setting FormMeterSetOK or touching the table.
                Ctl<Button>(dlg, "button2").PerformClick();

                Assert.False(dlg.Visible);
                Assert.False(m.FormMeterSetOK);
                Assert.Equal(0, m.meterDT.Rows.Count);
                Assert.Equal(0, m.MeterQuantity);
                Assert.Equal(0, m.CurrentModAddr);
            }
        });
    }
}
