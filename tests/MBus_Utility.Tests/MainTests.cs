/*
 * Drives the Main form through Rig, which opens the program on one end of a pty pair while a
 * Gateway object answers on the other. The tests check the text shown, the bytes that Set and Clr
 * write into Device.Slots, and how many message boxes appear. M position p maps to slot 0x10 +
 * 2*(p-10) and S position p maps to 0x20 + 2*(p-10), so M 11 is slot 0x12 and S 15 is slot 0x2A.
 */
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MBus_Utility;
using Xunit;

public class MainTests
{
    static TextBox Box(Main m, string side, int position)
    {
        return Rig.Field<TextBox[]>(m, side + "BaudText")[position];
    }

    static Button Btn(Main m, string side, int position)
    {
        // Button arrays start at position 10, so position 10 is element 0 and only positions from
        // 10 upward can be passed here.
        return Rig.Field<Button[]>(m, side + "SetButton")[position - 10];
    }

    [Fact]
    public void OpeningMainReadsIdentityAndBothSides()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                // 0xF0 = 240 divides 1152000 to 4800, and 0x0E gives 7 data bits, odd parity and 2
                // stop bits; unseeded positions stay User Defined with a Set button.
                rig.Device.Slots[0x12] = new byte[] { 0x10, 0x00, 0xF0, 0x0E };
                rig.Device.Slots[0x2A] = new byte[] { 0x10, 0x00, 0x0A, 0x03 };
                Main m = rig.Open();

                // Opening hides the start window and fills the tab title and firmware version from
                // the gateway's replies.
                Assert.False(rig.Start.Visible);
                Assert.Equal("X-1234", ((TabControl)m.Controls["Devicetab"]).TabPages[0].Text);
                Assert.Equal("2.07", Rig.Field<TextBox>(m, "FwVerTxb").Text);
                // Positions below 10 show a setting without any seeded slot, as M 9 and S 0 do
                // here.
                Assert.Equal("115200,8,e,1", Box(m, "M", 9).Text);
                Assert.Equal("300,8,n,1", Box(m, "S", 0).Text);
                Assert.Equal("4800,7,o,2", Box(m, "M", 11).Text);
                Assert.Equal("Clr", Btn(m, "M", 11).Text);
                Assert.Equal("115200,8,n,1", Box(m, "S", 15).Text);
                Assert.Equal("Clr", Btn(m, "S", 15).Text);
                Assert.Equal("User Defined", Box(m, "M", 10).Text);
                Assert.Equal("Set", Btn(m, "M", 10).Text);
                Assert.Equal("User Defined", Box(m, "S", 14).Text);
                Assert.Equal("Set", Btn(m, "S", 14).Text);
            }
        });
    }

    [Fact]
    public void SetOnMBusPositionWritesEncodedBytes()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                Box(m, "M", 10).Text = "9600,8,E,1";
                Assert.Equal(1, Rig.Dismissing(() => Btn(m, "M", 10).PerformClick()));

                // 0x78 = 120 is the divisor for 9600, and the upper-case E typed in is shown back
                // lower-case.
                Assert.Equal(new byte[] { 0x10, 0x00, 0x78, 0x1B }, rig.Device.Slots[0x10]);
                Assert.Equal("9600,8,e,1", Box(m, "M", 10).Text);
                Assert.Equal("Clr", Btn(m, "M", 10).Text);
            }
        });
    }

    [Fact]
    public void StrayByteBeforeAnExchangeIsDropped()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                // Writes one zero byte from the gateway end so an unread byte is waiting before
                // the next exchange; the Sleep gives it time to arrive.
                using (var gateway = new SerialPort(Path.Combine(Path.GetDirectoryName(rig.Port), "gateway")))
                {
                    gateway.Open();
                    gateway.Write(new byte[1], 0, 1);
                }
                Thread.Sleep(100);
                Box(m, "M", 10).Text = "9600,8,E,1";
                Assert.Equal(1, Rig.Dismissing(() => Btn(m, "M", 10).PerformClick()));

                Assert.Equal("9600,8,e,1", Box(m, "M", 10).Text);
            }
        });
    }

    [Fact]
    public void ClrWritesFFAndOffersSet()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                rig.Device.Slots[0x14] = new byte[] { 0x10, 0x00, 0x78, 0x1B };
                Main m = rig.Open();
                Rig.Dismissing(() => Btn(m, "M", 12).PerformClick());

                // Clr leaves the same four 0xFF bytes that an unwritten slot holds, so the
                // position reads as User Defined again.
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, rig.Device.Slots[0x14]);
                Assert.Equal("User Defined", Box(m, "M", 12).Text);
                Assert.Equal("Set", Btn(m, "M", 12).Text);
            }
        });
    }

    [Fact]
    public void SetOnSerialPositionWritesEncodedBytes()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                Box(m, "S", 13).Text = "19200,7,o,2";
                Rig.Dismissing(() => Btn(m, "S", 13).PerformClick());

                // 0x3C = 60 is the divisor for 19200.
                Assert.Equal(new byte[] { 0x10, 0x00, 0x3C, 0x0E }, rig.Device.Slots[0x26]);
                Assert.Equal("19200,7,o,2", Box(m, "S", 13).Text);
                Assert.Equal("Clr", Btn(m, "S", 13).Text);
            }
        });
    }

    [Fact]
    public void RefusedTextSendsNothing()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                Box(m, "S", 10).Text = "9600,9,e,1";
                // Nine data bits raise one message box, and the slot keeps its unwritten bytes.
                Assert.Equal(1, Rig.Dismissing(() => Btn(m, "S", 10).PerformClick()));

                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, rig.Device.Slots[0x20]);
                Assert.Equal("Set", Btn(m, "S", 10).Text);
                Assert.True(Btn(m, "S", 10).Enabled);
            }
        });
    }

    [Fact]
    public void ReopenedMainShowsWhatWasSet()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig())
            {
                Main m = rig.Open();
                Box(m, "M", 15).Text = "2400,6,1,1";
                Rig.Dismissing(() => Btn(m, "M", 15).PerformClick());
                // Open closes Main and the start window's port first, so the text below is read
                // back from the gateway.
                m = rig.Open();

                Assert.Equal("2400,6,1,1", Box(m, "M", 15).Text);
                Assert.Equal("Clr", Btn(m, "M", 15).Text);
            }
        });
    }

    [Fact]
    public void SilentGatewayEndsTheProgram()
    {
        Rig.OnUiThread(() =>
        {
            using (var rig = new Rig(answering: false))
            {
                // With no Gateway answering, one message box appears and every form ends up
                // disposed.
                Assert.Equal(1, Rig.Dismissing(() => rig.Open()));

                Assert.True(rig.Start.IsDisposed);
                Assert.All(Application.OpenForms.Cast<Form>(), f => Assert.True(f.IsDisposed));
            }
        });
    }
}
