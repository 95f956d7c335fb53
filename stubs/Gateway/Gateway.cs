// Stand-in for the M-Bus gateway (a device): not part of the program. It answers the utility's
// frames on the other end of a socat pty pair so that the program can run without hardware.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

public class Gateway
{
    /// <summary>
    /// The stand-in's own identity, read as 3 registers at address 0: model number 0x1234, the
    /// letter 'X' and firmware 2.07.
    /// </summary>
    static readonly byte[] Identity = { 0x12, 0x34, 0x00, (byte)'X', 0x02, 0x07 };

    /// <summary>Four stored bytes per rotary-switch slot, keyed by register address.</summary>
    public readonly Dictionary<int, byte[]> Slots = new Dictionary<int, byte[]>();

    /// <summary>EN 13757 meters' user data by bus address, from meters.txt.</summary>
    public readonly Dictionary<int, byte[]> Meters = new Dictionary<int, byte[]>();
    byte[] meterData = new byte[0];

    readonly SerialPort port;
    volatile bool running = true;
    Thread thread;

    public Gateway(string portName)
    {
        for (int a = 0x10; a <= 0x1A; a += 2)
        {
            Slots[a] = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
            Slots[a + 0x10] = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
        }
        port = new SerialPort(portName);
        port.ReadTimeout = 100;
        foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "meters.txt")))
        {
            string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts[0].StartsWith("#"))
                continue;
            string hex = parts[1].Replace(" ", "");
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            Meters[int.Parse(parts[0])] = data;
        }
    }

    public static void Main(string[] args)
    {
        Gateway g = new Gateway(args[0]);
        g.port.Open();
        Console.WriteLine("Gateway stand-in answering on " + args[0]);
        g.Run();
    }

    public void Start()
    {
        port.Open();
        thread = new Thread(Run) { IsBackground = true };
        thread.Start();
    }

    public void Stop()
    {
        running = false;
        thread.Join();
        port.Close();
    }

    void Run()
    {
        List<byte> buf = new List<byte>();
        byte[] chunk = new byte[256];
        while (running)
        {
            try
            {
                int n = port.Read(chunk, 0, chunk.Length);
                for (int i = 0; i < n; i++)
                    buf.Add(chunk[i]);
            }
            catch (TimeoutException)
            {
                // A partial frame that no more bytes follow is dropped.
                buf.Clear();
                continue;
            }
            int len = FrameLength(buf);
            if (len < 0)
                buf.Clear();
            else if (buf.Count >= len)
            {
                byte[] frame = buf.GetRange(0, len).ToArray();
                buf.Clear();
                byte[] reply = Crc(frame, len - 2) == (frame[len - 2] | frame[len - 1] << 8) ? Answer(frame) : null;
                if (reply != null)
                    port.Write(reply, 0, reply.Length);
            }
        }
    }

    /// <summary>Request length by function code, 0 while too short to tell, -1 if unknown.</summary>
    static int FrameLength(List<byte> b)
    {
        if (b.Count < 2)
            return 0;
        switch (b[1])
        {
            case 0x04: return 8;
            case 0x2A: return 8;
            case 0x2B: return 9;
            case 0x10: return b.Count < 7 ? 0 : 9 + b[6];
            default: return -1;
        }
    }

    byte[] Answer(byte[] f)
    {
        int addr = f[2] << 8 | f[3], count = f[4] << 8 | f[5];
        if (f[1] == 0x04 && addr == 0 && count == 3)
            return Reply(0x04, Identity);
        if (f[1] == 0x04 && count == 2 && Slots.ContainsKey(addr))
            return Reply(0x04, Slots[addr]);
        if (f[1] == 0x10 && count == 2 && f[6] == 4 && Slots.ContainsKey(addr))
        {
            Array.Copy(f, 7, Slots[addr], 0, 4);
            return WithCrc(new byte[] { 1, 0x10, f[2], f[3], f[4], f[5], 0, 0 });
        }
        if (f[1] == 0x2A)
        {
            // Reads the meter at the bus address in byte 5 and answers its data length.
            if (!Meters.TryGetValue(f[5], out meterData))
                meterData = new byte[0];
            return WithCrc(new byte[] { 1, 0x2A, (byte)meterData.Length, 0, 0 });
        }
        if (f[1] == 0x2B)
        {
            // The last meter's data, padded with 0x2F idle fillers to the byte count in byte 6.
            byte[] data = new byte[f[6]];
            for (int i = 0; i < data.Length; i++)
                data[i] = i < meterData.Length ? meterData[i] : (byte)0x2F;
            return Reply(0x2B, data);
        }
        return null;
    }

    /// <summary>01, function, byte count, data, CRC.</summary>
    static byte[] Reply(byte function, byte[] data)
    {
        byte[] r = new byte[data.Length + 5];
        r[0] = 1;
        r[1] = function;
        r[2] = (byte)data.Length;
        data.CopyTo(r, 3);
        return WithCrc(r);
    }

    /// <summary>Fills the last two bytes with the CRC, low byte first.</summary>
    static byte[] WithCrc(byte[] r)
    {
        int crc = Crc(r, r.Length - 2);
        r[r.Length - 2] = (byte)crc;
        r[r.Length - 1] = (byte)(crc >> 8);
        return r;
    }

    static int Crc(byte[] d, int n)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < n; i++)
        {
            crc ^= d[i];
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ ((crc & 1) * 0xA001);
        }
        return crc;
    }
}
