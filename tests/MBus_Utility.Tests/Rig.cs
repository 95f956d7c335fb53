using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MBus_Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A socat pty pair with the stand-in gateway on one end, and the program started on the other
/// end through its own Startup window.
/// </summary>
class Rig : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly Process socat;
    public readonly Gateway Device;
    public Startup Start;
    public Main Main;

    public string Port { get { return Path.Combine(dir, "port"); } }

    public Rig(bool answering = true)
    {
        Directory.CreateDirectory(dir);
        socat = Process.Start(new ProcessStartInfo("socat",
            "pty,raw,echo=0,link=" + dir + "/gateway pty,raw,echo=0,link=" + Port) { UseShellExecute = false });
        for (int i = 0; i < 100 && !File.Exists(Port); i++)
            Thread.Sleep(50);
        if (answering)
        {
            Device = new Gateway(Path.Combine(dir, "gateway"));
            Device.Start();
        }
    }

    /// <summary>Types the port into a new start window and presses its button, as a user does.</summary>
    public Main Open()
    {
        if (Main != null)
        {
            Main.Close();
            Start.COMPort.Close();
        }
        Start = new Startup();
        Start.Show();
        Start.Controls["Portcbx"].Text = Port;
        ((Button)Start.Controls["button1"]).PerformClick();
        Main = Application.OpenForms.OfType<Main>().LastOrDefault();
        return Main;
    }

    public void Dispose()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
        {
            f.Close();
            f.Dispose();
        }
        if (Start != null && Start.COMPort != null)
            Start.COMPort.Close();
        if (Device != null)
            Device.Stop();
        socat.Kill();
        socat.WaitForExit();
        Directory.Delete(dir, true);
    }

    public static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    /// <summary>
    /// Runs act with a timer that closes every message box it opens, and returns how many it
    /// closed.
    /// </summary>
    public static int Dismissing(Action act)
    {
        int closed = 0;
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    f.Close();
                    closed++;
                }
            };
            timer.Start();
            act();
        }
        return closed;
    }

    /// <summary>Runs a test body on its own UI thread, so each test has a fresh message queue.</summary>
    public static void OnUiThread(Action body)
    {
        Exception error = null;
        var t = new Thread(() =>
        {
            try { body(); }
            catch (Exception e) { error = e; }
        });
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        t.Join();
        if (error != null)
            throw new Exception("UI thread failed", error);
    }
}
