using System;
using System.Windows.Forms;

namespace MBus_Utility
{
    /// <summary>
    /// Frame checksum and the conversion between a slot's "baud,data,parity,stop" text and the
    /// four UART register bytes (FDR, DLM, DLL, LCR) that the gateway stores for it.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// UART clock of the gateway. 18.432 MHz divides exactly into every fixed rate from 300 to
        /// 115200 with FDR 0x10 (no fraction).
        /// </summary>
        const double PCLK = 18432000;

        // Parity letters in the order of LCR bits 4-5: odd, even, forced 1, forced 0.
        const string ParityLetters = "oe10";

        /// <summary>
        /// Modbus CRC-16 (reflected polynomial 0xA001, start 0xFFFF) of the first length bytes.
        /// </summary>
        public void GetCRC16(byte[] data, byte length, ref byte hi, ref byte lo)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            hi = (byte)(crc >> 8);
            lo = (byte)crc;
        }

        /// <summary>
        /// Encodes the split slot text. Returns false, after a message naming the bad field, when
        /// the text is not one of the formats in the Support Data Format table.
        /// </summary>
        public bool GetParaMeter(string[] fields, ref byte FDR, ref byte DLM, ref byte DLL, ref byte LCR)
        {
            int baud, data, stop;
            if (fields.Length != 4)
            {
                MessageBox.Show("Format error! Use baud,data,parity,stop");
                return false;
            }
            if (!int.TryParse(fields[0].Trim(), out baud) || baud <= 0)
            {
                MessageBox.Show("Baud rate error!");
                return false;
            }
            if (!int.TryParse(fields[1].Trim(), out data) || data < 5 || data > 8)
            {
                MessageBox.Show("Data bit error!");
                return false;
            }
            string parity = fields[2].Trim().ToLower();
            if (parity.Length != 1 || ("n" + ParityLetters).IndexOf(parity) < 0)
            {
                MessageBox.Show("Parity bit error!");
                return false;
            }
            if (!int.TryParse(fields[3].Trim(), out stop) || stop < 1 || stop > 2)
            {
                MessageBox.Show("Stop bit error!");
                return false;
            }

            // Picks the divisor latch and fractional divider whose rate comes closest; an exact
            // rate keeps FDR 0x10 because it is tried first.
            double best = double.MaxValue;
            int bestDiv = 0, bestFdr = 0;
            for (int mul = 1; mul < 16; mul++)
            {
                for (int add = 0; add < mul; add++)
                {
                    int div = (int)Math.Round(PCLK * mul / (16.0 * baud * (mul + add)));
                    if (div < 1 || div > 0xFFFF)
                        continue;
                    double err = Math.Abs(PCLK * mul / (16.0 * div * (mul + add)) - baud);
                    if (err < best)
                    {
                        best = err;
                        bestDiv = div;
                        bestFdr = mul << 4 | add;
                    }
                }
            }
            if (bestDiv == 0)
            {
                MessageBox.Show("Baud rate error!");
                return false;
            }

            FDR = (byte)bestFdr;
            DLM = (byte)(bestDiv >> 8);
            DLL = (byte)bestDiv;
            LCR = (byte)(data - 5);
            if (stop == 2)
                LCR |= 0x04;
            if (parity != "n")
                LCR |= (byte)(0x08 | ParityLetters.IndexOf(parity) << 4);
            return true;
        }

        /// <summary>
        /// Decodes the four register bytes into para[0..3]: baud, data bits, parity letter and
        /// stop bits.
        /// </summary>
        public void GetDisplayValue(ref string[] para, byte FDR, byte DLM, byte DLL, byte LCR)
        {
            int mul = FDR >> 4, add = FDR & 0x0F;
            double baud = PCLK * mul / (16.0 * (DLM << 8 | DLL) * (mul + add));
            para[0] = Math.Round(baud).ToString();
            para[1] = ((LCR & 0x03) + 5).ToString();
            para[2] = (LCR & 0x08) == 0 ? "n" : ParityLetters[(LCR >> 4) & 0x03].ToString();
            para[3] = (LCR & 0x04) == 0 ? "1" : "2";
        }
    }
}
