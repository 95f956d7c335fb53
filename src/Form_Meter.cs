/*
 * Collects one meter's settings in a small dialog and adds that meter to the main form's data: a
 * header row plus one row per data value in meterDT, a configuration record in MForm.MeterTemp
 * zero-filled up to index 63, and an entry in the per-meter ID, protocol and medium arrays.
 * Form_Meter_Load fills the address list first and then picks the protocol, whose change handler
 * reloads the medium list; for a scanned meter it also copies in the scan results and locks the
 * fields. On OK, an EN 13757 meter either uses data the main form already scanned or first asks
 * the device over the serial port for a length and then for the data. A CJ/T-188 meter gets a
 * fixed row layout of 19 or 43 bytes. Each value row is given a 4-digit hex start address from the
 * shared MForm.CurrentModAddr counter, which then advances, so a meter added later starts where
 * this one ended.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace MBus_Utility
{
    public partial class Form_Meter : Form
    {
        /// <summary>
        /// Main form whose public fields this dialog reads (scan results, EU tables, the serial
        /// port on Startup_Form) and writes (meterDT rows, MeterTemp, meter counters and per-meter
        /// arrays).
        /// </summary>
        private Main MForm;
        /// <summary>
        /// Set from the MeterScan argument. When true, Form_Meter_Load may fill and lock the fields
        /// from the main form's scan results, and it skips choosing a default protocol.
        /// </summary>
        private bool Fixable;

        /// <summary>
        /// MeterScan becomes Fixable. main_Form must not be null, because Load, OK, Cancel and
        /// FormClosing all dereference MForm.
        /// </summary>
        public Form_Meter(Main main_Form, bool MeterScan)
        {
            InitializeComponent();
            MForm = main_Form;
            Fixable = MeterScan;

        }


        /// <summary>
        /// Compact list shown in the medium box. Above 15 the position is not the medium code: "20.
        /// Calorific value" sits at index 16. Procbx_SelectedIndexChanged loads all entries.
        /// </summary>
        string[] EU_Medium = { "0. Other",
                                  "1. Oil",
                                  "2. Electricity",
                                  "3. Gas",
                                  "4. Heat (outlet)",
                                  "5. Steam",
                                  "6. Warm water",
                                  "7. Water",
                                  "8. Heat cost allocator",
                                  "9. Compressed air",
                                  "10. Cooling (outlet)",
                                  "11. Cooling (inlet)",
                                  "12. Heat (inlet)",
                                  "13. Combined heat / cooling",
                                  "14. Bus / System component",
                                  "15. Unknown medium",
                                  "20. Calorific value",
                                  "21. Hot water",
                                  "22. Cold water",
                                  "23. Dual register (hot/cold) water",
                                  "24. Pressure",
                                  "25. A/D Converter",
                                  "26. Smoke detector",
                                  "27. Room sensor",
                                  "28. Gas detector",
                                  "32. Breaker (electricity)",
                                  "33. Valve (gas or water)",
                                  "37. Customer unit",
                                  "40. Waste water",
                                  "41. Waste",
                                  "42. Carbon dioxide",
                                  "49. Communication controller",
                                  "50. Unidirectional repeater",
                                  "51. Bidirectional repeater",
                                  "54. Radio converter (system side)",
                                  "55. Radio converter (meter side)",
        };

        /// <summary>
        /// CJ/T-188 medium list. button1_Click turns its positions into type codes: 0 to 3 become
        /// 0x10 to 0x13, 6 becomes 0x30 and 7 becomes 0x40. Positions 4, 5 and 8 take the 43-byte
        /// branch, where the code is position plus 0x1c.
        /// </summary>
        string[] CN_Medium ={
                                   "10H. 冷水水表",
                                   "11H. 生活熱水水表",
                                   "12H. 直飲水水表",
                                   "13H. 中水水表",
                                   "20H. 熱量表(計熱量)",
                                   "21H. 熱量表(計冷量)",
                                   "30H. 燃氣表",
                                   "40H. 電度表",
                                   "其他"        
        };

        /// <summary>
        /// Indexed by CJ/T-188 type code, so Form_Meter_Load can turn ScanCnType into list text:
        /// 0x10 to 0x13 sit at 16 to 19, 0x20 and 0x21 at 32 and 33, 0x30 at 48, 0x40 at 64, and
        /// the last entry at 65. Every other index holds an empty string.
        /// </summary>
        string[] C_metemedium ={
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "10H. 冷水水表",
                                   "11H. 生活熱水水表",
                                   "12H. 直飲水水表",
                                   "13H. 中水水表",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "20H. 熱量表(計熱量)",
                                   "21H. 熱量表(計冷量)",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "30H. 燃氣表",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "40H. 電度表",
                                   "其他"
                                  
        };

        /// <summary>
        /// Indexed by EN 13757 medium code, so E_metemedium[20] is the "20." entry, while EU_Medium
        /// has that entry at position 16. Codes 0 to 55 are covered, and codes with no entry give
        /// an empty string.
        /// </summary>
        string[] E_metemedium = {
                                     "0. Other",
                                   "1. Oil",
                                   "2. Electricity",
                                   "3. Gas",
                                   "4. Heat (outlet)",
                                   "5. Steam",
                                   "6. Warm water",
                                   "7. Water",
                                   "8. Heat cost allocator",
                                   "9. Compressed air",
                                   "10. Cooling (outlet)",
                                   "11. Cooling (inlet)",
                                   "12. Heat (inlet)",
                                   "13. Combined heat / cooling",
                                   "14. Bus / System component",
                                   "15. Unknown medium",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "20. Calorific value",
                                   "21. Hot water",
                                   "22. Cold water",
                                   "23. Dual register (hot/cold) water",
                                   "24. Pressure",
                                   "25. A/D Converter",
                                   "26. Smoke detector",
                                   "27. Room sensor",
                                   "28. Gas detector",
                                   "",
                                   "",
                                   "",
                                   "32. Breaker (electricity)",
                                   "33. Valve (gas or water)",
                                   "",
                                   "",
                                   "",
                                   "37. Customer unit",
                                   "",
                                   "",
                                   "40. Waste water",
                                   "41. Waste",
                                   "42. Carbon dioxide",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "",
                                   "49. Communication controller",
                                   "50. Unidirectional repeater",
                                   "51. Bidirectional repeater",
                                   "",
                                   "",
                                   "54. Radio converter (system side)",
                                   "55. Radio converter (meter side)",
        };

        /// <summary>
        /// Runs when the form loads. It positions the form and fills the address list, then either
        /// copies a scanned meter into locked fields or, for manual entry, selects EN 13757 with
        /// address 0.
        /// </summary>
        private void Form_Meter_Load(object sender, EventArgs e)
        {
            //自訂表格顯示位置
            this.Location = new Point(500, 200);
            // The address list holds "--" and then 0 to 100, so each address sits one position
            // past its value. It must be filled before any Procbx selection, because
            // Procbx_SelectedIndexChanged sets Addrcbx.SelectedIndex, and that throws on an empty
            // list.
            Addrcbx.Items.Add("--");

            // If Fixable is set but neither scan flag is true, only the address list is filled. No
            // protocol is selected and the medium list stays empty.
            if (Fixable)
            {
                for (int i = 0; i < 101; i++)
                {
                    Addrcbx.Items.Add(Convert.ToString(i));
                }

                if (MForm.ScanEuMeter)
                {
                    Sntxt.Text = MForm.ScanEuID;
                    Sntxt.Enabled = false;
                    // Setting the protocol raises Procbx_SelectedIndexChanged, which reloads the
                    // medium list and resets the medium and address selection. The medium and the
                    // address are set after it so the scanned ones stay.
                    Procbx.SelectedIndex = 0;
                    Procbx.Enabled = false;
                    // The text looked up by medium code equals that code's EU_Medium entry, so the
                    // code's own entry is selected even though list positions above 15 differ from
                    // codes.
                    Mediumcbx.Text = E_metemedium[MForm.ScanEuType];
                    Mediumcbx.Enabled = false;
                    // Adding 1 skips the "--" entry, so scanned address 5 selects position 6.
                    Addrcbx.SelectedIndex = MForm.ScanEuAddr + 1;
                    Addrcbx.Enabled = false;
                }
                else if (MForm.ScanCnMeter)
                {
                    Sntxt.Text = MForm.ScanCnID;
                    Sntxt.Enabled = false;
                    // Selecting CJ/T-188 loads CN_Medium and sets the address to "--". The address
                    // is set to "--" again after the medium text.
                    Procbx.SelectedIndex = 1;
                    Procbx.Enabled = false;
                    // C_metemedium turns the scanned type code into CN_Medium text. For example,
                    // 0x30 gives the entry at CN_Medium position 6.
                    Mediumcbx.Text = C_metemedium[MForm.ScanCnType];
                    Mediumcbx.Enabled = false;
                    Addrcbx.SelectedIndex = 0;
                    Addrcbx.Enabled = false;
                }
                return;
            }
            else
            {
                // Manual entry uses the same address list. Selecting EN 13757 makes the handler
                // load EU_Medium at position 7 and address position 1, and the next line sets
                // position 1, which is address 0, once more.
                for (int i = 0; i < 101; i++)
                {
                    Addrcbx.Items.Add(Convert.ToString(i));
                }
                Procbx.SelectedIndex = 0;
                Addrcbx.SelectedIndex = 1;
            }





        }

        /// <summary>
        /// OK: builds the new meter's rows and record by one of four paths (scanned or manual, EN
        /// 13757 or CJ/T-188) and then calls Close. Close raises Form_Meter_FormClosing, which
        /// clears MForm.MeterForm.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int i;
            byte[] cmd_ary = new byte[256];
            // Both buffers are created zeroed on every click, so after a timed-out first exchange
            // ret_ary still holds zeros and aryLen stays 0.
            byte[] ret_ary = new byte[256];
            String SN;
            String protocol = "";
            String adr;
            String medium;
            String cy;
            String coustomlab;
            String datalen;
            String datasize = "";
            byte sub_crc = 0x0, crc = 0x0;
            // Number of bytes waiting in the port's input buffer, sampled on each 1 ms poll.
            int readtime = 0;
            // Shared wait budget of 1 ms sleeps, so at least 3 s in all. It is not reset between
            // the two serial exchanges, so the second reply only gets what the first left over,
            // and one poll when the first used it all.
            // Both waits block the UI thread.
            int to = 3000;
            // Data length reported by the device in reply to the 0x2a request. It stays 0 if no
            // such reply arrives or if the reply does not start with 0x01 0x2a.
            int aryLen = 0;
            // Sum of the per-value address steps. It goes into the header's last cell and into
            // MeterTemp[1].
            int meterdata_Len = 0;

            // Trim removes outer spaces, so the manual CJ/T-188 ID parse sees only the typed
            // characters.
            SN = Sntxt.Text.Trim();
            medium = Mediumcbx.Text;
            cy = Cycletxt.Text;
            coustomlab = Usrtxt.Text;
            // Marks the dialog as accepted for the main form. button2_Click sets this false
            // instead.
            MForm.FormMeterSetOK = true;
            // Converted before any row or count changes, so a bad cycle throws with nothing added.
            MForm.MeterPollingTime = Convert.ToInt16(cy);

            // Scanned meter: its data is already on the main form, so no serial exchange is made.
            // The branch ends with Close and return, so the manual code below does not run.
            if (MForm.MeterScanned)
            {
                if (Procbx.SelectedIndex == 0)
                {
                    protocol = "EN 13757";
                    adr = Addrcbx.Text;
                    // Meter number for the first column. With 2 meters already added it reads "3".
                    datalen = Convert.ToString((byte)(MForm.MeterQuantity + 1));


                    // Each value takes half its unit length, rounded up, in address steps: length
                    // 4 adds 2 and length 5 adds 3. Units of length 4, 5 and 2 give 2 + 3 + 1 = 6.
                    for (int cnt1 = 0; cnt1 < MForm.currentEuDataNum; cnt1++)
                    {
                        if ((MForm.EU_UnitLen[MForm.EuMeterunit[cnt1]] % 2) == 0)
                        {
                            meterdata_Len += MForm.EU_UnitLen[MForm.EuMeterunit[cnt1]] / 2;
                        }
                        else
                        {
                            meterdata_Len += (MForm.EU_UnitLen[MForm.EuMeterunit[cnt1]] + 1) / 2;
                        }
                    }
                    // Header row cells are: meter number, serial, protocol, address, medium, empty
                    // value and unit, cycle, user label, empty description, and the meter's total
                    // step count in hex. Value rows leave the first five cells empty and fill
                    // value, unit and description.
                    MForm.meterDT.Rows.Add(datalen, SN, protocol, adr, medium, "", "", cy, coustomlab, "", meterdata_Len.ToString("X"));

                    for (int cnt = 0; cnt < MForm.currentEuDataNum; cnt++)
                    {
                        String value;
                        String unit;
                        String description;

                        value = MForm.EU_VariableDataValue[MForm.EuMeterdecrip[cnt]];
                        unit = MForm.EU_Unit[MForm.EuMeterunit[cnt]];
                        description = MForm.EU_Description[MForm.EuMeterdecrip[cnt]];

                        // Each value row shows its own start address, read before the counter
                        // moves. Starting at 0x0010 with steps 2 and 3, the rows show 0010 and
                        // 0012, and the counter ends at 0x0015.
                        MForm.meterDT.Rows.Add("", "", "", "", "", value, unit, "", coustomlab, description, MForm.CurrentModAddr.ToString("X4"));

                        if ((MForm.EU_UnitLen[MForm.EuMeterunit[cnt]] % 2) == 0)
                        {
                            MForm.CurrentModAddr += MForm.EU_UnitLen[MForm.EuMeterunit[cnt]] / 2;
                        }
                        else
                        {
                            MForm.CurrentModAddr += (MForm.EU_UnitLen[MForm.EuMeterunit[cnt]] + 1) / 2;
                        }
                    }
                    // EN 13757 record: protocol tag 1, total step count, address, 4 ID bytes at 3
                    // to 6, medium at 7, variable count N at 8, then 4 bytes per variable starting
                    // at 9.
                    MForm.MeterTemp[0] = 1;
                    MForm.MeterTemp[1] = (byte)meterdata_Len;
                    // The address text must be a number. The "--" entry would make Convert.ToInt32
                    // throw after the rows above were added.
                    MForm.MeterTemp[2] = (byte)Convert.ToInt32(adr);

                    for (int j = 0; j < 4; j++)
                    {
                        MForm.MeterTemp[3 + j] = MForm.retEuID[j];
                    }

                    MForm.MeterTemp[7] = (byte)MForm.ScanEuType;
                    MForm.MeterTemp[8] = (byte)MForm.EuMeterTotolVarible[MForm.currentEuMeterNum];

                    // Variable k fills 9+4k to 12+4k with its DIF, VIF, storage length and unit
                    // length, so N=3 uses bytes 9 through 20.
                    for (int k = 0; k < MForm.MeterTemp[8]; k++)
                    {
                        MForm.MeterTemp[9 + 4 * k] = (byte)MForm.EuMeterDIF[MForm.currentEuMeterNum, k];
                        MForm.MeterTemp[10 + 4 * k] = (byte)MForm.EuMeterVIF[MForm.currentEuMeterNum, k];
                        MForm.MeterTemp[11 + 4 * k] = (byte)MForm.EuMeterStoreLen[MForm.currentEuMeterNum, k];
                        MForm.MeterTemp[12 + 4 * k] = (byte)MForm.EU_UnitLen[MForm.EuMeterunit[k]];
                    }
                    // Zero-fills from the byte after the last variable up to 63, so N=3 clears 21
                    // through 63 and no bytes from an earlier record remain there.
                    for (int h = 9 + MForm.MeterTemp[8] * 4; h < 64; h++)
                    {
                        MForm.MeterTemp[h] = 0;
                    }

                    // The per-meter arrays are indexed by the count before it is incremented, so
                    // the first meter goes to index 0.
                    MForm.currentMeterIDs[MForm.MeterQuantity] = SN;
                    MForm.currentMeterProtocols[MForm.MeterQuantity] = 1;  //EN 13757
                    MForm.currentMeterMediums[MForm.MeterQuantity] = (byte)MForm.ScanEuType;
                    MForm.MeterQuantity++;
                    // Bit 0 records that an EN 13757 meter exists; CJ/T-188 sets bit 1.
                    MForm.MeterProtocol |= 1;
                    // One value on the main form, overwritten by each meter added. The text was
                    // already converted at the top, so this does not throw.
                    MForm.MeterPollingTime = Convert.ToInt16(Cycletxt.Text);
                    // Moves to the next row of the per-meter EU tables (EuMeterTotolVarible,
                    // EuMeterDIF and the rest), which the next EN 13757 meter reads.
                    MForm.currentEuMeterNum += 1;
                }
                else
                {
                    protocol = "CJ/T-188";
                    adr = "-";
                    datalen = Convert.ToString((byte)(MForm.MeterQuantity + 1));

                    // Only 19 and 43 are handled. 19 gives 11 (0x0b) steps, matching the four rows
                    // below, 3 + 3 + 4 + 1. 43 gives 26 (0x1a), matching the ten rows of the else
                    // branch, 5 × 3 + 3 × 2 + 4 + 1. Any other length keeps 0 and an empty size
                    // cell, and the else branch still adds the 43-byte rows.
                    if (MForm.ScanCnDataLen == 19)
                    {
                        meterdata_Len = 0x0b;
                        datasize = "19" + " (bytes)";
                    }
                    else if (MForm.ScanCnDataLen == 43)
                    {
                        meterdata_Len = 0x1a;
                        datasize = "43" + " (bytes)";
                    }
                    // The size cell shows the data length, and the last cell shows the step count,
                    // written "B" or "1A".
                    MForm.meterDT.Rows.Add(datalen, SN, protocol, adr, medium, datasize, "", cy, coustomlab, "", meterdata_Len.ToString("X"));


                    if (MForm.ScanCnDataLen == 19)
                    {
                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "當前累積流量", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "結算日累積流量", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "7", "BCD碼", "", "", "實際時間", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 4;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "2", "", "", "", "狀態", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 1;

                        // CJ/T-188 record: protocol tag 2, data length, type code, 7 ID bytes at 3
                        // to 9, then zeros up to 63.
                        MForm.MeterTemp[0] = 0x02;
                        MForm.MeterTemp[1] = (byte)MForm.ScanCnDataLen;
                        MForm.MeterTemp[2] = (byte)MForm.ScanCnType;

                        for (int j = 0; j < 7; j++)
                        {
                            MForm.MeterTemp[3 + j] = MForm.retCnID[j];
                        }

                        for (int h = 10; h < 64; h++)
                        {
                            MForm.MeterTemp[h] = 0;
                        }
                    }
                    else
                    {
                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "", "", "", "結算日熱量", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;

                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "當前熱量", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "熱功率", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "流量", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "累積流量", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 3;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "3", "BCD碼", "", "", "供水溫度", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 2;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "3", "BCD碼", "", "", "回水溫度", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 2;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "3", "BCD碼", "", "", "累積工作時間", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 2;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "7", "BCD碼", "", "", "實際時間", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 4;
                        MForm.meterDT.Rows.Add("", "", "", "", "", "2", "", "", "", "狀態", MForm.CurrentModAddr.ToString("X4"));
                        MForm.CurrentModAddr += 1;

                        MForm.MeterTemp[0] = 0x02;
                        MForm.MeterTemp[1] = (byte)MForm.ScanCnDataLen;
                        MForm.MeterTemp[2] = (byte)MForm.ScanCnType;

                        for (int j = 0; j < 7; j++)
                        {
                            MForm.MeterTemp[3 + j] = MForm.retCnID[j];
                        }

                        for (int h = 10; h < 64; h++)
                        {
                            MForm.MeterTemp[h] = 0;
                        }
                    }


                    MForm.currentMeterIDs[MForm.MeterQuantity] = SN;
                    MForm.currentMeterProtocols[MForm.MeterQuantity] = 2;  //CJ/T-188
                    MForm.currentMeterMediums[MForm.MeterQuantity] = (byte)MForm.ScanCnType;
                    MForm.MeterQuantity++;
                    MForm.MeterProtocol |= 2;
                    MForm.MeterPollingTime = Convert.ToInt16(Cycletxt.Text);
                }
                // Clears the flag so the next OK takes the manual path unless the main form sets
                // it again.
                MForm.MeterScanned = false;
                this.Close();
                return;
            }



            // Manual EN 13757 entry. It sends a 0x2a frame carrying the chosen address to learn
            // the data length, then a 0x2b frame to read that data. After that it builds the same
            // rows and record as the scanned path.
            if (Procbx.SelectedIndex == 0)
            {
                protocol = "EN 13757";
                adr = Addrcbx.Text;

                cmd_ary[0] = 0x01;
                cmd_ary[1] = 0x2a;
                cmd_ary[2] = 0x00;
                cmd_ary[3] = 0x00;
                cmd_ary[4] = 0x00;
                // int.Parse throws on the "--" entry, before anything is sent or added.
                cmd_ary[5] = (byte)int.Parse(Addrcbx.Text);

                i = 6;

                // GetCRC16 covers the first i bytes, and its two results are appended as crc then
                // sub_crc, giving an 8-byte frame here.
                MForm.setting.GetCRC16(cmd_ary, (byte)i, ref sub_crc, ref crc);
                cmd_ary[i++] = crc;
                cmd_ary[i++] = sub_crc;
                // Clearing the input first keeps leftover bytes from counting toward the expected
                // reply length.
                MForm.Startup_Form.COMPort.DiscardInBuffer();
                MForm.Startup_Form.COMPort.Write(cmd_ary, 0, i);

                do
                {
                    Thread.Sleep(1);
                    readtime = MForm.Startup_Form.COMPort.BytesToRead;

                    // Only a count of exactly 5 ends the wait. If more bytes are waiting when a
                    // poll looks, the count never equals 5 and the wait runs out.
                    if (readtime == 5)
                    {
                        MForm.Startup_Form.COMPort.Read(ret_ary, 0, readtime);
                        break;
                    }
                    to--;
                }
                while (to != 0);

                // A timeout only shows a message. The code goes on with ret_ary still zero, so
                // aryLen stays 0.
                if (to == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // The reply must start with 0x01 0x2a; its third byte is the data length used
                // below.
                if ((ret_ary[0] == 0x01) && (ret_ary[1] == 0x2a))
                {
                    aryLen = ret_ary[2];
                }

                // Even length: the frame carries half the length and the length itself, then waits
                // for the reply of 5 + length bytes. Length 8 sends 4 and 8 and waits for 13.
                if ((aryLen % 2) == 0)
                {
                    cmd_ary[0] = 0x01;
                    cmd_ary[1] = 0x2b;
                    cmd_ary[2] = 0x00;
                    cmd_ary[3] = 0x00;
                    cmd_ary[4] = 0x00;
                    cmd_ary[5] = (byte)(aryLen / 2);
                    cmd_ary[6] = (byte)(aryLen);

                    i = 7;

                    // Here the CRC covers 7 bytes, so the frame is 9 bytes long.
                    MForm.setting.GetCRC16(cmd_ary, (byte)i, ref sub_crc, ref crc);
                    cmd_ary[i++] = crc;
                    cmd_ary[i++] = sub_crc;
                    MForm.Startup_Form.COMPort.DiscardInBuffer();
                    MForm.Startup_Form.COMPort.Write(cmd_ary, 0, i);

                    do
                    {
                        Thread.Sleep(1);
                        readtime = MForm.Startup_Form.COMPort.BytesToRead;
                        if (readtime == (5 + aryLen))
                        {
                            MForm.Startup_Form.COMPort.Read(ret_ary, 0, readtime);
                            // The whole reply must be present in one poll. It is passed with its
                            // byte count to Process_Eu_MeterData, and the rows below are built
                            // from the main form's EU tables right after this call.
                            MForm.Process_Eu_MeterData(ret_ary, readtime);
                            break;
                        }
                        to--;
                    }
                    while (to > 0);

                    if (to <= 0)
                    {
                        MessageBox.Show("Clear Configuration Fail!");
                    }

                }
                else
                {
                    // Odd length is raised by one. Length 7 sends 4 and 8 and waits for 5 + 7 + 1
                    // = 13 bytes.
                    cmd_ary[0] = 0x01;
                    cmd_ary[1] = 0x2b;
                    cmd_ary[2] = 0x00;
                    cmd_ary[3] = 0x00;
                    cmd_ary[4] = 0x00;
                    cmd_ary[5] = (byte)((aryLen + 1) / 2);
                    cmd_ary[6] = (byte)(aryLen + 1);

                    i = 7;
                    MForm.setting.GetCRC16(cmd_ary, (byte)i, ref sub_crc, ref crc);
                    cmd_ary[i++] = crc;
                    cmd_ary[i++] = sub_crc;

                    MForm.Startup_Form.COMPort.DiscardInBuffer();
                    MForm.Startup_Form.COMPort.Write(cmd_ary, 0, i);

                    do
                    {
                        Thread.Sleep(1);
                        readtime = MForm.Startup_Form.COMPort.BytesToRead;
                        if (readtime == (5 + aryLen + 1))
                        {
                            MForm.Startup_Form.COMPort.Read(ret_ary, 0, readtime);
                            MForm.Process_Eu_MeterData(ret_ary, readtime);
                            break;
                        }
                        to--;
                    }
                    while (to > 0);

                    if (to <= 0)
                    {
                        MessageBox.Show("Clear Configuration Fail!");
                    }
                }

                // From here the rows are built as in the scanned EN path, except that the header's
                // step count is written with four hex digits.
                protocol = "EN 13757";
                adr = Addrcbx.Text;
                datalen = Convert.ToString((byte)(MForm.MeterQuantity + 1));

                for (int cnt1 = 0; cnt1 < MForm.currentEuDataNum; cnt1++)
                {
                    if ((MForm.EU_UnitLen[MForm.EuMeterunit[cnt1]] % 2) == 0)
                    {
                        meterdata_Len += MForm.EU_UnitLen[MForm.EuMeterunit[cnt1]] / 2;
                    }
                    else
                    {
                        meterdata_Len += (MForm.EU_UnitLen[MForm.EuMeterunit[cnt1]] + 1) / 2;
                    }
                }
                MForm.meterDT.Rows.Add(datalen, SN, protocol, adr, medium, "", "", cy, coustomlab, "", meterdata_Len.ToString("X4"));

                for (int cnt = 0; cnt < MForm.currentEuDataNum; cnt++)
                {
                    String value;
                    String unit;
                    String description;

                    value = MForm.EU_VariableDataValue[MForm.EuMeterdecrip[cnt]];
                    unit = MForm.EU_Unit[MForm.EuMeterunit[cnt]];
                    description = MForm.EU_Description[MForm.EuMeterdecrip[cnt]];

                    MForm.meterDT.Rows.Add("", "", "", "", "", value, unit, "", coustomlab, description, MForm.CurrentModAddr.ToString("X4"));

                    if ((MForm.EU_UnitLen[MForm.EuMeterunit[cnt]] % 2) == 0)
                    {
                        MForm.CurrentModAddr += MForm.EU_UnitLen[MForm.EuMeterunit[cnt]] / 2;
                    }
                    else
                    {
                        MForm.CurrentModAddr += (MForm.EU_UnitLen[MForm.EuMeterunit[cnt]] + 1) / 2;
                    }
                }

                MForm.MeterTemp[0] = 1;
                MForm.MeterTemp[1] = (byte)meterdata_Len;
                MForm.MeterTemp[2] = (byte)Convert.ToInt32(adr);
                for (int j = 0; j < 4; j++)
                {
                    MForm.MeterTemp[3 + j] = MForm.retEuID[j];
                }
                MForm.MeterTemp[7] = (byte)MForm.ScanEuType;
                // The variable count and the per-variable tables are read at row
                // currentEuMeterNum, which is advanced after this meter.
                MForm.MeterTemp[8] = (byte)MForm.EuMeterTotolVarible[MForm.currentEuMeterNum];
                for (int k = 0; k < MForm.MeterTemp[8]; k++)
                {
                    MForm.MeterTemp[9 + 4 * k] = (byte)MForm.EuMeterDIF[MForm.currentEuMeterNum, k];
                    MForm.MeterTemp[10 + 4 * k] = (byte)MForm.EuMeterVIF[MForm.currentEuMeterNum, k];
                    MForm.MeterTemp[11 + 4 * k] = (byte)MForm.EuMeterStoreLen[MForm.currentEuMeterNum, k];
                    MForm.MeterTemp[12 + 4 * k] = (byte)MForm.EU_UnitLen[MForm.EuMeterunit[k]];
                }
                for (int h = 9 + MForm.MeterTemp[8] * 4; h < 64; h++)
                {
                    MForm.MeterTemp[h] = 0;
                }

                MForm.currentMeterIDs[MForm.MeterQuantity] = SN;
                MForm.currentMeterProtocols[MForm.MeterQuantity] = 1;  //EN 13757
                MForm.currentMeterMediums[MForm.MeterQuantity] = (byte)MForm.ScanEuType;
                MForm.MeterQuantity++;
                MForm.MeterProtocol |= 1;
                MForm.MeterPollingTime = Convert.ToInt16(Cycletxt.Text);

                MForm.currentEuMeterNum += 1;
                // Close and return keep the CJ/T-188 bookkeeping at the end of the method from
                // running for this meter.
                this.Close();
                return;
            }
            else
            {
                // Manual CJ/T-188 entry: no serial exchange is made. The ID comes from the typed
                // serial number, and the row layout from the medium position.
                protocol = "CJ/T-188";
                adr = "-";
                datalen = Convert.ToString((byte)(MForm.MeterQuantity + 1));
                MForm.MeterTemp[0] = 2;
                string cache;
                cache = SN;
                // The serial number is read as 14 hex digits, two per ID byte, in typed order:
                // "12345678901234" gives 0x12, 0x34, 0x56, 0x78, 0x90, 0x12, 0x34. A shorter
                // string makes Substring throw, and non-hex text makes Convert.ToByte throw, both
                // before any row is added.
                for (int j = 0; j < 7; j++)
                {
                    MForm.MeterTemp[3 + j] = Convert.ToByte(cache.Substring(0, 2), 16);
                    cache = cache.Substring(2);
                }
                // Positions 0 to 3, 6 and 7 use the 19-byte layout with 11 steps. Every other
                // position, including -1 when no entry is selected, uses the 43-byte layout with
                // 26 steps.
                if (((Mediumcbx.SelectedIndex >= 0) && (Mediumcbx.SelectedIndex <= 3)) || (Mediumcbx.SelectedIndex == 6) || (Mediumcbx.SelectedIndex == 7))
                {
                    MForm.MeterTemp[1] = 19;
                    datasize = "19" + " (bytes)";
                    // 0x0b.ToString("X") writes "B", the same step count the scanned 19-byte path
                    // shows.
                    MForm.meterDT.Rows.Add(datalen, SN, protocol, adr, medium, datasize, "", cy, coustomlab, "", 0x0b.ToString("X"));
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "當前累積流量", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "結算日累積流量", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "7", "BCD碼", "", "", "實際時間", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x4;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "2", "", "", "", "狀態", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x1;


                    // Type codes: positions 0 to 3 give 0x10 to 0x13, 6 gives 0x30, and the
                    // remaining position 7 gives 0x40.
                    if ((Mediumcbx.SelectedIndex >= 0) && (Mediumcbx.SelectedIndex <= 3))
                    {
                        MForm.MeterTemp[2] = (byte)(Mediumcbx.SelectedIndex + 0x10);
                    }
                    else if (Mediumcbx.SelectedIndex == 6)
                    {
                        MForm.MeterTemp[2] = 0x30;
                    }
                    else
                    {
                        MForm.MeterTemp[2] = 0x40;
                    }
                }
                else
                {
                    MForm.MeterTemp[1] = 43;
                    datasize = "43" + " (bytes)";
                    MForm.meterDT.Rows.Add(datalen, SN, protocol, adr, medium, datasize, "", cy, coustomlab, "", 0x1a.ToString("X"));
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "結算日熱量", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "當前熱量", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "熱功率", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "流量", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "5", "BCD碼", "", "", "累積流量", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x3;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "3", "BCD碼", "", "", "供水溫度", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x2;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "3", "BCD碼", "", "", "回水溫度", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x2;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "3", "BCD碼", "", "", "累積工作時間", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x2;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "7", "BCD碼", "", "", "實際時間", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x4;
                    MForm.meterDT.Rows.Add("", "", "", "", "", "2", "", "", "", "狀態", MForm.CurrentModAddr.ToString("X4"));
                    MForm.CurrentModAddr += 0x1;

                    // Position plus 0x1c: 4 gives 0x20, 5 gives 0x21, 8 gives 0x24, and -1 gives
                    // 0x1b.
                    MForm.MeterTemp[2] = (byte)(Mediumcbx.SelectedIndex + 0x1c);
                }

                // Zeros start at 10, right after the 7 ID bytes at 3 to 9.
                for (int h = 10; h < 64; h++)
                {
                    MForm.MeterTemp[h] = 0;
                }
            }

            // Only the manual CJ/T-188 path reaches this point. The stored medium is the type code
            // just written to MeterTemp[2], and bit 1 of MeterProtocol marks CJ/T-188.
            MForm.currentMeterIDs[MForm.MeterQuantity] = SN;
            MForm.currentMeterProtocols[MForm.MeterQuantity] = 2;  //CJ/T-188
            MForm.currentMeterMediums[MForm.MeterQuantity] = MForm.MeterTemp[2];
            MForm.MeterQuantity++;
            MForm.MeterProtocol |= 2;
            MForm.MeterPollingTime = Convert.ToInt16(Cycletxt.Text);
            this.Close();

        }

        /// <summary>
        /// Cancel: marks the dialog as not accepted and only hides it. Hide does not raise
        /// FormClosing, so MForm.MeterForm is not cleared here, unlike OK, which calls Close.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            MForm.FormMeterSetOK = false;
            this.Hide();
        }

        /// <summary>
        /// Reloads the medium list for the chosen protocol and resets both selections. EN 13757
        /// gets EU_Medium at position 7 with address position 1 (address 0). Any other index, -1
        /// included, gets CN_Medium at position 0 with address "--". Addrcbx must already hold its
        /// entries, or setting SelectedIndex throws.
        /// </summary>
        private void Procbx_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i = 0;
            if (Procbx.SelectedIndex == 0)
            {
                Mediumcbx.Items.Clear();
                for (i = 0; i < EU_Medium.Length; i++)
                {
                    Mediumcbx.Items.Add(EU_Medium[i]);
                }
                Addrcbx.SelectedIndex = 1;
                Mediumcbx.SelectedIndex = 7;
            }
            else
            {
                Mediumcbx.Items.Clear();
                for (i = 0; i < CN_Medium.Length; i++)
                {
                    Mediumcbx.Items.Add(CN_Medium[i]);
                }
                Addrcbx.SelectedIndex = 0;
                Mediumcbx.SelectedIndex = 0;
            }

        }


        /// <summary>
        /// Runs on Close or on the window's close box, so MForm.MeterForm no longer refers to this
        /// closed form.
        /// </summary>
        private void Form_Meter_FormClosing(object sender, FormClosingEventArgs e)
        {
            MForm.MeterForm = null;
        }


    }
}
