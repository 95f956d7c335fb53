/*
 * Reads a device's baud-rate table over the serial port held by the Startup form, shows it as one
 * tab, and lets the user set or clear six entries in each of two columns. Main_Load sends read
 * requests through Startup_Form.COMPort and polls until a reply of an exact byte count arrives. It
 * fills the tab title, the firmware box and rows 10 to 15 of both columns, then leaves header
 * bytes in tmpByteAry that every button handler reuses. Each of the twelve click handlers toggles
 * one editable row: it writes four 0xFF bytes to clear the row, or parses the row text with
 * Setting.GetParaMeter and writes the four resulting bytes, then updates the text, the button
 * caption and the matching ModifyFlag entry. All traffic runs synchronously on the UI thread, and
 * tmpByteAry, CRCHi, CRCLo and FDR, DLM, DLL, LCR are scratch state that every exchange
 * overwrites.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;


namespace MBus_Utility
{
    public partial class Main : Form
    {
        /// <summary>
        /// Helper used for three jobs: computing the CRC of a frame, turning row text into four
        /// parameter bytes, and turning four such bytes back into display strings.
        /// </summary>
        public Setting setting;
        /// <summary>
        /// Supplies COMPort, the serial port that carries every request and reply on this form. It
        /// has to be open before Main_Load runs, because Load writes to it at once and
        /// SerialPort.Write throws on a closed port.
        /// </summary>
        public Startup Startup_Form;
        /// <summary>
        /// Row-number labels for the M-Bus column. Main_Load creates all sixteen and captions each
        /// with its row index in hex.
        /// </summary>
        Label[] MNumLabel;
        /// <summary>
        /// Baud text boxes for the M-Bus column. Entries 0 to 9 hold fixed text and are disabled.
        /// Entries 10 to 15 hold either a decoded device value or "User Defined", and these are the
        /// ones the handlers read.
        /// </summary>
        TextBox[] MBaudText;
        /// <summary>
        /// Six Set/Clr buttons per column. MSetButton[n] and SSetButton[n] act on row 10+n of their
        /// own column, so index 0 drives row 10 and index 5 drives row 15.
        /// </summary>
        Button[] MSetButton, SSetButton;
        /// <summary>
        /// Row-number labels for the serial column, laid out like MNumLabel but 315 pixels further
        /// right.
        /// </summary>
        Label[] SNumLabel;
        /// <summary>
        /// Serial-column counterpart of MBaudText with the same indexing: fixed rows 0 to 9 and
        /// editable rows 10 to 15.
        /// </summary>
        TextBox[] SBaudText;
        /// <summary>
        /// Static captions created in Main_Load. They hold no state.
        /// </summary>
        Label DataLabel;
        Label MBusLabel;
        Label SerialLabel;
        Label FwVerLabel;
        /// <summary>
        /// Shows the firmware version taken from the identification reply, as major, a dot, then
        /// minor.
        /// </summary>
        TextBox FwVerTxb;
        /// <summary>
        /// Twelve flags, one per editable row. Entries 0 to 5 stand for M-Bus rows 10 to 15 and
        /// entries 6 to 11 for serial rows 10 to 15. True means the device holds a programmed
        /// value, so the button reads "Clr" and a click clears the row. False means "User Defined",
        /// so the button reads "Set" and a click writes the row text.
        /// </summary>
        bool[] ModifyFlag;
        /// <summary>
        /// One-row reference table that lists the accepted data, parity and stop bit values. It is
        /// for display only.
        /// </summary>
        DataGridView formatDataGridView;

        /// <summary>
        /// Keeps the Startup form so later code can reach its serial port, and creates the Setting
        /// helper. No device traffic happens before the Load event.
        /// </summary>
        public Main(Startup s_form)
        {
            // Creates Devicetab and hooks up Main_Load and Main_FormClosed, which is why those
            // handlers only ever run after this call.
            InitializeComponent();
            this.Startup_Form = s_form;
            setting = new Setting();
        }

        // temp byte array for writing
        byte[] tmpByteAry = new byte[13];
        /// <summary>
        /// CRC result bytes that setting.GetCRC16 writes through ref parameters. Each caller copies
        /// them into the frame straight after the call, low byte first, so their values only matter
        /// between those two steps.
        /// </summary>
        public byte CRCHi = 0;
        public byte CRCLo = 0;
        /// <summary>
        /// Parameter bytes that GetParaMeter derives from a row's text and that go out as data
        /// bytes 7 to 10. They are fields, so each handler overwrites whatever the previous one
        /// left.
        /// </summary>
        public byte FDR = 0, DLM = 0, DLL = 0, LCR = 0;

        /// <summary>
        /// Builds the whole tab page in code and runs every initial device read in order: one
        /// identification read, then six M-Bus row reads, then six serial row reads. Each read
        /// blocks the UI thread for up to 3000 one-millisecond sleeps, and Sleep(1) often lasts
        /// longer than a millisecond, so the worst case is several seconds per request. If the
        /// first read fails the application exits. A failed row read only shows a message, leaving
        /// that row's text empty and its flag false.
        /// </summary>
        private void Main_Load(object sender, EventArgs e)
        {
            // j holds BytesToRead and then the count actually read, i is the loop index, and k
            // tracks the frame length while the CRC bytes are appended.
            int j = 0, i = 0;
            int k = 0;
            // Poll countdown. Each pass sleeps 1 ms, so 3000 passes is the time budget, and
            // reaching 0 means no reply of the expected size arrived.
            int l = 3000;
            // Twenty bytes covers the largest reply read here, which is eleven bytes.
            byte[] Rev_Buff = new byte[20];
            // Four display strings that GetDisplayValue fills and that are joined with commas,
            // matching the "baud,data,parity,stop" layout of the fixed rows.
            string[] Para = new string[4];
            // One font shared by all row labels, text boxes and buttons.
            Font Gp_Font = new Font("新細明體", 9, FontStyle.Bold);

            // init array
            MNumLabel = new Label[16];
            // Sixteen rows per column: ten fixed rows and six editable ones.
            MBaudText = new TextBox[16];
            // Only rows 10 to 15 get a button, hence six.
            MSetButton = new Button[6];
            SNumLabel = new Label[16];
            SBaudText = new TextBox[16];
            SSetButton = new Button[6];
            ModifyFlag = new bool[12];

            // label of data format table
            TabPage tabPage1 = new TabPage();

            // The caption and the reference table sit at y 2 and y 26, above the group box at y
            // 74, so they stay clear of the mapping rows that start at y 120.
            DataLabel = new Label();
            DataLabel.Text = "Support Data Format";
            DataLabel.Size = new System.Drawing.Size(200, 24);
            DataLabel.Location = new System.Drawing.Point(240, 2);
            tabPage1.Controls.Add(DataLabel);

            formatDataGridView = new DataGridView();
            // Three columns filled by one row of text. The column names become the header
            // captions.
            formatDataGridView.ColumnCount = 3;
            formatDataGridView.Name = "formatDataGridView";
            formatDataGridView.Location = new System.Drawing.Point(180, 26);
            formatDataGridView.Size = new System.Drawing.Size(300, 42);
            formatDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            formatDataGridView.Columns[0].Name = "Data bit";
            formatDataGridView.Columns[1].Name = "Parity bit";
            formatDataGridView.Columns[2].Name = "Stop bit";
            // Text shown to the user as the accepted format. This form does not check typed row
            // text against it.
            formatDataGridView.Rows.Add("5,6,7,8", "n,e,o,1,0", "1 or 2");
            formatDataGridView.ClearSelection();
            formatDataGridView.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
            // Rows size themselves to their content and scroll bars are off, so the fixed 42-pixel
            // height has to fit the header plus this one row.
            formatDataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            formatDataGridView.ScrollBars = ScrollBars.None;
            formatDataGridView.BorderStyle = BorderStyle.None;
            // Hides the empty new-row line, which would not fit inside the 42-pixel height.
            formatDataGridView.AllowUserToAddRows = false;
            formatDataGridView.RowHeadersVisible = false;
            tabPage1.Controls.Add(formatDataGridView);

            MBusLabel = new Label();
            SerialLabel = new Label();
            FwVerLabel = new Label();
            FwVerTxb = new TextBox();

            // read module name and firmware version
            tmpByteAry[0] = 1;
            // Identification request in Modbus RTU layout: slave address 1 in byte 0, function
            // 0x04 in byte 1, a two-byte start address in bytes 2-3 and a two-byte count in bytes
            // 4-5. Here the address is 0 and the count is 3. Later reads change only byte 3 (which
            // row) and byte 5 (how many registers).
            tmpByteAry[1] = 0x04;
            tmpByteAry[2] = 0x00;
            tmpByteAry[3] = 0x00;
            tmpByteAry[4] = 0x00;
            tmpByteAry[5] = 0x03;

            // k = 6 is the number of bytes ahead of the CRC. GetCRC16 receives it as the length,
            // and the two k++ writes place CRCLo at byte 6 and CRCHi at byte 7, giving an 8-byte
            // request.
            k = 6;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            // Drops stale input so that BytesToRead counts only the reply to this request.
            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            // Polls every millisecond and reads only when exactly 11 bytes are waiting: address,
            // function, byte count, six data bytes for three registers, and two CRC bytes. Any
            // other count, including more than 11, keeps the loop waiting until l reaches 0.
            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 11)
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, 11);
                    break;
                }
                l--;
            } while (l != 0);

            // l can only be 0 here if the loop ran out. A successful break leaves l at 1 or more,
            // because l is decremented only after the size check fails.
            if (l == 0)
            {
                // Application.Exit closes the forms but does not stop this method, so the return
                // below is what skips the rest of the setup.
                MessageBox.Show("Read Module Name Fail!");
                Application.Exit();
                return;
            }

            // Changes the count from 3 to 2 for every later read, so each row reply is 9 bytes: 3
            // header bytes, 4 data bytes and 2 CRC bytes.
            tmpByteAry[5] = 0x02;
            // Tab title: byte 6 as a character, a hyphen, then bytes 3 and 4 in hex without
            // padding. For example, bytes 0x12 and 0x05 give "12" and "5", which join as "125".
            tabPage1.Text = Convert.ToChar(Rev_Buff[6]) + "-" + Rev_Buff[3].ToString("X") + Rev_Buff[4].ToString("X");
            // Firmware text: byte 7 in hex, a dot, then byte 8 as two hex digits, so bytes 1 and 5
            // show as "1.05".
            FwVerTxb.Text = Rev_Buff[7].ToString("X") + "." + Rev_Buff[8].ToString("X2");

            MBusLabel.Text = "M-Bus Baud Rate";
            SerialLabel.Text = "RS232/422/485 Baud Rate";
            FwVerLabel.Text = "Firmware Version";

            MBusLabel.Size = new System.Drawing.Size(200, 16);
            SerialLabel.Size = new System.Drawing.Size(200, 16);
            FwVerLabel.Size = new System.Drawing.Size(140, 16);
            FwVerTxb.Size = new System.Drawing.Size(140, 16);

            MBusLabel.Location = new System.Drawing.Point(90, 94);
            SerialLabel.Location = new System.Drawing.Point(360, 94);
            // The firmware caption and box sit in the top-left corner, left of the reference table
            // at x 180.
            FwVerLabel.Location = new System.Drawing.Point(10, 6);
            FwVerTxb.Location = new System.Drawing.Point(10, 25);

            tabPage1.Controls.Add(MBusLabel);
            tabPage1.Controls.Add(SerialLabel);
            tabPage1.Controls.Add(FwVerLabel);
            tabPage1.Controls.Add(FwVerTxb);

            #region // ON Startup initial Rotary switch mapping
            // Creates all sixteen label and text-box pairs in each column. Captions are the row
            // index in hex followed by " : ", so row 10 shows "A : " and row 15 shows "F : ".
            for (i = 0; i < 16; i++)
            {
                MNumLabel[i] = new Label();
                SNumLabel[i] = new Label();
                MBaudText[i] = new TextBox();
                SBaudText[i] = new TextBox();

                MNumLabel[i].Font = Gp_Font;
                MBaudText[i].Font = Gp_Font;
                SNumLabel[i].Font = Gp_Font;
                SBaudText[i].Font = Gp_Font;

                MNumLabel[i].Size = new System.Drawing.Size(30, 16);
                MBaudText[i].Size = new System.Drawing.Size(85, 16);
                SNumLabel[i].Size = new System.Drawing.Size(30, 16);
                SBaudText[i].Size = new System.Drawing.Size(85, 16);

                MNumLabel[i].Text = i.ToString("X") + " : ";
                SNumLabel[i].Text = i.ToString("X") + " : ";
            }
            // Fixed M-Bus rows 0 to 9 are constant text with even parity. They are never read from
            // the device and are disabled further down.
            MBaudText[0].Text = "300,8,e,1";
            MBaudText[1].Text = "600,8,e,1";
            MBaudText[2].Text = "1200,8,e,1";
            MBaudText[3].Text = "2400,8,e,1";
            MBaudText[4].Text = "4800,8,e,1";
            MBaudText[5].Text = "9600,8,e,1";
            MBaudText[6].Text = "19200,8,e,1";
            MBaudText[7].Text = "38400,8,e,1";
            MBaudText[8].Text = "57600,8,e,1";
            MBaudText[9].Text = "115200,8,e,1";

            // Fixed serial rows use the same ten baud rates as the M-Bus column, but with no
            // parity.
            SBaudText[0].Text = "300,8,n,1";
            SBaudText[1].Text = "600,8,n,1";
            SBaudText[2].Text = "1200,8,n,1";
            SBaudText[3].Text = "2400,8,n,1";
            SBaudText[4].Text = "4800,8,n,1";
            SBaudText[5].Text = "9600,8,n,1";
            SBaudText[6].Text = "19200,8,n,1";
            SBaudText[7].Text = "38400,8,n,1";
            SBaudText[8].Text = "57600,8,n,1";
            SBaudText[9].Text = "115200,8,n,1";

            //// initial button
            l = 3000;
            // Creates the buttons. Their positions and handlers are set in the next loop.
            for (i = 0; i < 6; i++)
            {
                MSetButton[i] = new Button();
                SSetButton[i] = new Button();
                MSetButton[i].Font = Gp_Font;
                SSetButton[i].Font = Gp_Font;
                MSetButton[i].Size = new System.Drawing.Size(40, 24);
                SSetButton[i].Size = new System.Drawing.Size(40, 24);
            }

            for (i = 0; i < 6; i++)
            {
                // Button n goes at y 200 + 40n, which is the y of row 10+n. That row sits in the
                // right half of its column at 120 + 40·(n+2) = 200 + 40n.
                MSetButton[i].Location = new System.Drawing.Point(275, 200 + 40 * i);
                SSetButton[i].Location = new System.Drawing.Point(590, 200 + 40 * i);

                // Each index gets its own handler: MSetButton[n] calls Button_Click(n+1) and
                // SSetButton[n] calls Button_Click(n+7). So MSetButton[0] calls Button_Click1 and
                // SSetButton[5] calls Button_Click12.
                switch (i)
                {
                    case 0:
                        MSetButton[i].Click += new System.EventHandler(this.Button_Click1);
                        SSetButton[i].Click += new System.EventHandler(this.Button_Click7);
                        break;

                    case 1:
                        MSetButton[i].Click += new System.EventHandler(this.Button_Click2);
                        SSetButton[i].Click += new System.EventHandler(this.Button_Click8);
                        break;

                    case 2:
                        MSetButton[i].Click += new System.EventHandler(this.Button_Click3);
                        SSetButton[i].Click += new System.EventHandler(this.Button_Click9);
                        break;

                    case 3:
                        MSetButton[i].Click += new System.EventHandler(this.Button_Click4);
                        SSetButton[i].Click += new System.EventHandler(this.Button_Click10);
                        break;

                    case 4:
                        MSetButton[i].Click += new System.EventHandler(this.Button_Click5);
                        SSetButton[i].Click += new System.EventHandler(this.Button_Click11);
                        break;

                    case 5:
                        MSetButton[i].Click += new System.EventHandler(this.Button_Click6);
                        SSetButton[i].Click += new System.EventHandler(this.Button_Click12);
                        break;
                }
                tabPage1.Controls.Add(MSetButton[i]);
                tabPage1.Controls.Add(SSetButton[i]);
            }

            // Reads M-Bus rows 10 to 15 one request at a time. Each reply sets the row text and
            // ModifyFlag[i-10], which later decides the button caption.
            for (i = 10; i < 16; i++)
            {
                l = 3000;
                // Address byte i*2-4 gives 0x10 for row 10 through 0x1A for row 15, stepping by
                // two. These are the same values that Button_Click1 to Button_Click6 write to.
                tmpByteAry[3] = (byte)(i * 2 - 4);

                k = 6;
                // The CRC has to be recomputed on every pass because byte 3 has changed.
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Same polling as the identification read, but it waits for exactly 9 bytes.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 9)
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, 9);
                        break;
                    }
                    l--;
                } while (l != 0);

                // On a timeout the loop shows a message and moves on. The row keeps empty text and
                // ModifyFlag stays false, so its button will read "Set".
                if (l == 0)
                {
                    MessageBox.Show("Read Module Name Fail!");
                    continue;
                }

                // && binds tighter than ||, so this is true when data bytes 3 to 6 are all 0xFF,
                // or when bytes 4 and 5 are both 0. Either case shows "User Defined" with a "Set"
                // button. The all-0xFF pattern is exactly what the handlers' clear branch writes.
                if (Rev_Buff[3] == 0xFF && Rev_Buff[4] == 0xFF && Rev_Buff[5] == 0xFF && Rev_Buff[6] == 0xFF || Rev_Buff[4] == 0 && Rev_Buff[5] == 0)
                {   // User defined
                    MBaudText[i].Text = "User Defined";
                    ModifyFlag[i - 10] = false; // Controller default value
                }
                else
                {
                    // Otherwise the four data bytes become the four display strings, passed in the
                    // same order in which the handlers send FDR, DLM, DLL and LCR.
                    setting.GetDisplayValue(ref Para, Rev_Buff[3], Rev_Buff[4], Rev_Buff[5], Rev_Buff[6]);
                    MBaudText[i].Text = Para[0] + "," + Para[1] + "," + Para[2] + "," + Para[3];
                    ModifyFlag[i - 10] = true;
                }
            }

            l = 3000;
            // Same sequence for serial rows 10 to 15. Only the address formula and the target
            // arrays differ.
            for (i = 10; i < 16; i++)
            {
                l = 3000;
                // i*2+12 gives 0x20 for row 10 through 0x2A for row 15, matching the addresses
                // used by Button_Click7 to Button_Click12.
                tmpByteAry[3] = (byte)(i * 2 + 12);

                k = 6;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 9)
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, 9);
                        break;
                    }
                    l--;
                } while (l != 0);

                if (l == 0)
                {
                    MessageBox.Show("Read Module Name Fail!");
                    continue;
                }

                if (Rev_Buff[3] == 0xFF && Rev_Buff[4] == 0xFF && Rev_Buff[5] == 0xFF && Rev_Buff[6] == 0xFF || Rev_Buff[4] == 0 && Rev_Buff[5] == 0)
                {   // User defined
                    SBaudText[i].Text = "User Defined";
                    // i-4 maps serial rows 10 to 15 onto ModifyFlag entries 6 to 11, which follow
                    // the six M-Bus entries.
                    ModifyFlag[i - 4] = false;  // Controler default value
                }
                else
                {
                    setting.GetDisplayValue(ref Para, Rev_Buff[3], Rev_Buff[4], Rev_Buff[5], Rev_Buff[6]);
                    SBaudText[i].Text = Para[0] + "," + Para[1] + "," + Para[2] + "," + Para[3];
                    ModifyFlag[i - 4] = true;
                }
            }

            // Button captions follow the flags: ModifyFlag[n] drives MSetButton[n] and
            // ModifyFlag[n+6] drives SSetButton[n].
            for (i = 0; i < 6; i++)
            {
                if (ModifyFlag[i])
                    MSetButton[i].Text = "Clr";
                else
                    MSetButton[i].Text = "Set";

                if (ModifyFlag[i + 6])
                    SSetButton[i].Text = "Clr";
                else
                    SSetButton[i].Text = "Set";
            }

            // Rows 0 to 7 go in the left sub-column and rows 8 to 15 in the right one, 40 pixels
            // apart starting at y 120. Labels sit 2 pixels lower than their boxes, and the serial
            // column is offset 315 pixels to the right.
            for (i = 0; i < 16; i++)
            {
                if (i < 8)
                {
                    MNumLabel[i].Location = new System.Drawing.Point(15, 122 + 40 * i);
                    MBaudText[i].Location = new System.Drawing.Point(50, 120 + 40 * i);
                    SNumLabel[i].Location = new System.Drawing.Point(330, 122 + 40 * i);
                    SBaudText[i].Location = new System.Drawing.Point(365, 120 + 40 * i);
                }
                else
                {
                    MNumLabel[i].Location = new System.Drawing.Point(150, 122 + 40 * (i - 8));
                    MBaudText[i].Location = new System.Drawing.Point(185, 120 + 40 * (i - 8));
                    SNumLabel[i].Location = new System.Drawing.Point(465, 122 + 40 * (i - 8));
                    SBaudText[i].Location = new System.Drawing.Point(500, 120 + 40 * (i - 8));
                }

                // Only rows 10 to 15 stay editable, matching the six rows that have buttons.
                if (i < 10)
                {
                    MBaudText[i].Enabled = false;
                    SBaudText[i].Enabled = false;
                }

                tabPage1.Controls.Add(MNumLabel[i]);
                tabPage1.Controls.Add(SNumLabel[i]);
                tabPage1.Controls.Add(MBaudText[i]);
                tabPage1.Controls.Add(SBaudText[i]);
            }
            #endregion

            // Added after the rows, so it sits behind them in z-order, because a later
            // Controls.Add places a control further back. The rows stay children of the tab page,
            // not of the group box.
            GroupBox groupBox1 = new GroupBox();
            groupBox1.Text = "Rotary switch mapping table";
            groupBox1.Size = new System.Drawing.Size(627, 353);
            groupBox1.Location = new System.Drawing.Point(8, 74);
            tabPage1.Controls.Add(groupBox1);

            // initial command
            tmpByteAry[0] = 1;
            // Prepares the write frame that all handlers share: address 1, function 0x10, address
            // high byte 0, count 2 in bytes 4-5, and byte count 4 in byte 6. Handlers fill only
            // byte 3, data bytes 7 to 10 and the CRC in bytes 11-12, which together fill all 13
            // bytes of tmpByteAry. The handlers therefore depend on this block having run first.
            tmpByteAry[1] = 0x10;
            tmpByteAry[2] = 0x00;
            tmpByteAry[4] = 0x00;
            tmpByteAry[5] = 0x02;
            tmpByteAry[6] = 0x04;

            // The tab page is added only after every row has been filled in.
            Devicetab.TabPages.Add(tabPage1);
            this.Controls.Add(Devicetab);
            formatDataGridView.ClearSelection();
        }

        /// <summary>
        /// Set/Clr handler for M-Bus row 10 at address 0x10, tied to ModifyFlag[0]. If the row is
        /// flagged as programmed, it writes four 0xFF bytes to clear it. Otherwise it writes the
        /// four bytes parsed from MBaudText[10]. Both branches accept only an 8-byte reply and
        /// judge success from bytes 0, 1 and 5. On success the handler flips the flag, the caption
        /// and the row text.
        /// </summary>
        private void Button_Click1(System.Object sender, System.EventArgs e)
        {
            bool err_flag = true;
            int k, j;
            int l = 3000;
            // The text is read before any traffic. The clear branch does not use it.
            string Setbaud = MBaudText[10].Text;
            string[] para = new string[4];
            // A fresh zeroed buffer on every click, so a reply left over from an earlier click
            // cannot pass the success test.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            // Disabled for the whole exchange and re-enabled on every exit path below, including
            // the parse-failure return.
            MSetButton[0].Enabled = false;

            // Clear branch, taken when the device already holds a value for this row.
            if (ModifyFlag[0])
            {   // 清除使用者自定義
                // The all-0xFF data pattern, which Main_Load reads back as "User Defined".
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x10 is row 10's address, the same value Main_Load used when it read this row
                // (10*2-4).
                tmpByteAry[3] = 0x10;
                // CRC over the 11 bytes ahead of it: 7 header bytes and 4 data bytes. With the two
                // CRC bytes the frame is 13 bytes long.
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Waits for exactly 8 bytes: address, function, two-byte address, two-byte count
                // and two CRC bytes.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout only shows a message. Execution still reaches the success test, which
                // then fails on the zeroed buffer and shows a second message.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Success means byte 0 is address 1, byte 1 is function 0x10 and byte 5 echoes
                    // count 2. Only those three bytes are compared.
                    MessageBox.Show("Clear confiuration success!");
                    // After a clear, the row text goes back to "User Defined" and the next click
                    // takes the set branch.
                    MBaudText[10].Text = "User Defined";
                    MSetButton[0].Text = "Set";
                    ModifyFlag[0] = false;
                }
                else
                {
                    MessageBox.Show("Set confiuration fail!");
                }

                MSetButton[0].Enabled = true;
                return;
            }

            // Row text such as "19200,8,e,1" splits into four parts. GetParaMeter receives every
            // part, however many there are.
            string[] split = Setbaud.Split(new Char[] { ',' });
            // Fills FDR, DLM, DLL and LCR through ref parameters and returns false when the text
            // cannot be used.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            // On false nothing is sent and the row keeps its state.
            if (err_flag == false)
            {
                MSetButton[0].Enabled = true;
                return;
            }

            // The four parameter bytes become data bytes 7 to 10, in the same order in which
            // Main_Load passes read bytes 3 to 6 to GetDisplayValue.
            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // The address is set again here because the set branch skips the clear branch's
            // assignment.
            tmpByteAry[3] = 0x10;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            // As in the clear branch, a timeout is followed by the failure message from the test
            // below.
            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Rebuilds the text from the bytes just sent rather than from what was typed, so
                // the row shows the same form Main_Load would show after rereading it.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                MBaudText[10].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                MSetButton[0].Text = "Clr";
                // The flag is now true, so the next click clears the row.
                ModifyFlag[0] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            MSetButton[0].Enabled = true;
        }

        /// <summary>
        /// Same set/clear exchange as Button_Click1, but for M-Bus row 11 at address 0x12, using
        /// ModifyFlag[1], MSetButton[1] and MBaudText[11].
        /// </summary>
        private void Button_Click2(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = MBaudText[11].Text;
            string[] para = new string[4];
            // Zeroed on every call, so only a reply to this click can pass the success test.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            MSetButton[1].Enabled = false;
            // Clear branch: the device holds a value for row 11.
            if (ModifyFlag[1])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x12 equals 11*2-4, the address Main_Load read row 11 from.
                tmpByteAry[3] = 0x12;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);
                // Accepts only an 8-byte reply and otherwise counts l down from 3000.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout falls through to the test below, which fails on the zeroed buffer.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Reached only when bytes 0, 1 and 5 of the reply are 1, 0x10 and 2.
                    MessageBox.Show("Clear confiuration success!");
                    MBaudText[11].Text = "User Defined";
                    MSetButton[1].Text = "Set";
                    ModifyFlag[1] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }
                MSetButton[1].Enabled = true;
                return;
            }

            // The text is split on commas and handed whole to GetParaMeter.
            string[] split = Setbaud.Split(new Char[] { ',' });
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            // Unusable text re-enables the button and sends nothing.
            if (err_flag == false)
            {
                MSetButton[1].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Same address as the clear branch, set again because this path skipped it.
            tmpByteAry[3] = 0x12;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);
            // Same 8-byte wait as the clear branch.
            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);
            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // The display is rebuilt from FDR, DLM, DLL and LCR, and the flag flips to true so
                // the next click clears.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                MBaudText[11].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                MSetButton[1].Text = "Clr";
                ModifyFlag[1] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            // Re-enabled on the normal path. The earlier returns re-enable the button themselves.
            MSetButton[1].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for M-Bus row 12 at address 0x14, driven by ModifyFlag[2] and
        /// MSetButton[2], following the same two-branch flow as Button_Click1.
        /// </summary>
        private void Button_Click3(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = MBaudText[12].Text;
            string[] para = new string[4];
            // Zeroed per call so that stale bytes cannot look like a success reply.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            MSetButton[2].Enabled = false;

            // Clear branch: writes the all-0xFF pattern to row 12.
            if (ModifyFlag[2])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x14 is 12*2-4, matching Main_Load's read of row 12.
                tmpByteAry[3] = 0x14;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Waits for exactly 8 reply bytes, for up to 3000 polls.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout shows a message and still runs the success test, which fails on the
                // zeroed buffer.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear succeeded, so the row goes back to "User Defined" and the flag to
                    // false.
                    MessageBox.Show("Clear confiuration success!");
                    MBaudText[12].Text = "User Defined";
                    MSetButton[2].Text = "Set";
                    ModifyFlag[2] = false;
                }
                else
                {
                    MessageBox.Show("Set confiuration fail!");
                }

                MSetButton[2].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // GetParaMeter overwrites the shared FDR, DLM, DLL and LCR fields from the row text.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                MSetButton[2].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x14 again, because the set path did not pass through the clear branch.
            tmpByteAry[3] = 0x14;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Row text rebuilt from the sent bytes, with the caption "Clr" and the flag true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                MBaudText[12].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                MSetButton[2].Text = "Clr";
                ModifyFlag[2] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            MSetButton[2].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for M-Bus row 13 at address 0x16, tied to ModifyFlag[3] and
        /// MSetButton[3].
        /// </summary>
        private void Button_Click4(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = MBaudText[13].Text;
            string[] para = new string[4];
            // Zeroed per call, so a timeout can never be read as success.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            MSetButton[3].Enabled = false;

            // Clear branch for row 13.
            if (ModifyFlag[3])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x16 is 13*2-4, the address read for row 13 during load.
                tmpByteAry[3] = 0x16;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Accepts only exactly 8 waiting bytes.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout falls through to the success test, which then fails.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Success: row 13 becomes "User Defined" and its button returns to "Set".
                    MessageBox.Show("Clear confiuration success!");
                    MBaudText[13].Text = "User Defined";
                    MSetButton[3].Text = "Set";
                    ModifyFlag[3] = false;
                }
                else
                {
                    MessageBox.Show("Set confiuration fail!");
                }

                MSetButton[3].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses MBaudText[13] into the four shared parameter fields.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                MSetButton[3].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x16 is written again for the set path.
            tmpByteAry[3] = 0x16;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Display rebuilt from the bytes sent, and the flag set to true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                MBaudText[13].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                MSetButton[3].Text = "Clr";
                ModifyFlag[3] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            MSetButton[3].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for M-Bus row 14 at address 0x18, tied to ModifyFlag[4] and
        /// MSetButton[4].
        /// </summary>
        private void Button_Click5(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = MBaudText[14].Text;
            string[] para = new string[4];
            // Fresh zeroed buffer for each click.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            MSetButton[4].Enabled = false;
            // Clear branch for row 14.
            if (ModifyFlag[4])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x18 is 14*2-4, matching Main_Load's read of this row.
                tmpByteAry[3] = 0x18;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Polls for an 8-byte reply, with a budget of 3000 one-millisecond sleeps.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout still leads into the success test, which fails on zeros.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed: the flag goes to false, so the next click sets the row.
                    MessageBox.Show("Clear confiuration success!");
                    MBaudText[14].Text = "User Defined";
                    MSetButton[4].Text = "Set";
                    ModifyFlag[4] = false;
                }
                else
                {
                    MessageBox.Show("Set confiuration fail!");
                }

                MSetButton[4].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Fills FDR, DLM, DLL and LCR from MBaudText[14], or returns false.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                MSetButton[4].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x18 again for the set path.
            tmpByteAry[3] = 0x18;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Text rebuilt from the sent bytes, and the button switches to "Clr".
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                MBaudText[14].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                MSetButton[4].Text = "Clr";
                ModifyFlag[4] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            MSetButton[4].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for M-Bus row 15, the last editable M-Bus row, at address 0x1A, tied
        /// to ModifyFlag[5] and MSetButton[5].
        /// </summary>
        private void Button_Click6(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = MBaudText[15].Text;
            string[] para = new string[4];
            // Zeroed per call so that only this click's reply counts.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            MSetButton[5].Enabled = false;

            // Clear branch for row 15.
            if (ModifyFlag[5])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x1A is 15*2-4, the highest address Main_Load reads in the M-Bus loop.
                tmpByteAry[3] = 0x1A;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Waits for exactly 8 reply bytes.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout is followed by the failure message from the test below.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed for row 15.
                    MessageBox.Show("Clear confiuration success!");
                    MBaudText[15].Text = "User Defined";
                    MSetButton[5].Text = "Set";
                    ModifyFlag[5] = false;
                }
                else
                {
                    MessageBox.Show("Set confiuration fail!");
                }

                MSetButton[5].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses MBaudText[15] into the shared parameter fields.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                MSetButton[5].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x1A again for the set path.
            tmpByteAry[3] = 0x1A;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Display rebuilt from the sent bytes, and the flag set to true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                MBaudText[15].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                MSetButton[5].Text = "Clr";
                ModifyFlag[5] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            MSetButton[5].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for serial row 10 at address 0x20, using ModifyFlag[6], SSetButton[0]
        /// and SBaudText[10]. The flow is the same as Button_Click1; only the column and the
        /// address differ.
        /// </summary>
        private void Button_Click7(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = SBaudText[10].Text;
            string[] para = new string[4];
            // Zeroed per call, so a leftover reply cannot pass.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            SSetButton[0].Enabled = false;

            // ModifyFlag[6] is the first serial entry, after the six M-Bus flags.
            if (ModifyFlag[6])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x20 is 10*2+12, the address Main_Load's serial loop reads row 10 from.
                tmpByteAry[3] = 0x20;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Accepts only an 8-byte reply.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout falls through to the success test, which fails on zeros.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed: the serial row goes back to "User Defined".
                    MessageBox.Show("Clear confiuration success!");
                    SBaudText[10].Text = "User Defined";
                    SSetButton[0].Text = "Set";
                    ModifyFlag[6] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }

                SSetButton[0].Enabled = true;
                return;
            }
            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses SBaudText[10] into the shared FDR, DLM, DLL and LCR fields.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                SSetButton[0].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x20 again for the set path.
            tmpByteAry[3] = 0x20;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Text rebuilt from the sent bytes, the caption set to "Clr" and ModifyFlag[6] set
                // to true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                SBaudText[10].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                SSetButton[0].Text = "Clr";
                ModifyFlag[6] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            SSetButton[0].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for serial row 11 at address 0x22, tied to ModifyFlag[7] and
        /// SSetButton[1].
        /// </summary>
        private void Button_Click8(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = SBaudText[11].Text;
            string[] para = new string[4];
            // Fresh zeroed receive buffer for this click.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            SSetButton[1].Enabled = false;

            // Clear branch for serial row 11.
            if (ModifyFlag[7])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x22 is 11*2+12, matching the load-time read.
                tmpByteAry[3] = 0x22;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Waits for exactly 8 bytes, for up to 3000 polls.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout still reaches the success test, which then fails.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed: the flag goes to false and the caption to "Set".
                    MessageBox.Show("Clear confiuration success!");
                    SBaudText[11].Text = "User Defined";
                    SSetButton[1].Text = "Set";
                    ModifyFlag[7] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }

                SSetButton[1].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses SBaudText[11] into the shared parameter fields.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                SSetButton[1].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x22 again for the set path.
            tmpByteAry[3] = 0x22;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Display rebuilt from the sent bytes, with the flag true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                SBaudText[11].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                SSetButton[1].Text = "Clr";
                ModifyFlag[7] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            SSetButton[1].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for serial row 12 at address 0x24, tied to ModifyFlag[8] and
        /// SSetButton[2].
        /// </summary>
        private void Button_Click9(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = SBaudText[12].Text;
            string[] para = new string[4];
            // Zeroed per call.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            SSetButton[2].Enabled = false;

            // Clear branch for serial row 12.
            if (ModifyFlag[8])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x24 is 12*2+12, the address read during load.
                tmpByteAry[3] = 0x24;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Accepts only exactly 8 waiting bytes.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout leads into a failing success test.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed for serial row 12.
                    MessageBox.Show("Clear confiuration success!");
                    SBaudText[12].Text = "User Defined";
                    SSetButton[2].Text = "Set";
                    ModifyFlag[8] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }

                SSetButton[2].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses SBaudText[12] into FDR, DLM, DLL and LCR.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                SSetButton[2].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x24 again for the set path.
            tmpByteAry[3] = 0x24;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Text rebuilt from the sent bytes, with the caption "Clr".
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                SBaudText[12].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                SSetButton[2].Text = "Clr";
                ModifyFlag[8] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            SSetButton[2].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for serial row 13 at address 0x26, tied to ModifyFlag[9] and
        /// SSetButton[3].
        /// </summary>
        private void Button_Click10(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = SBaudText[13].Text;
            string[] para = new string[4];
            // Fresh zeroed buffer for each click.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            SSetButton[3].Enabled = false;
            // Clear branch for serial row 13.
            if (ModifyFlag[9])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x26 is 13*2+12, matching Main_Load's read.
                tmpByteAry[3] = 0x26;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Polls for an 8-byte reply.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout falls through to the success test, which fails.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed: the row goes back to "User Defined".
                    MessageBox.Show("Clear confiuration success!");
                    SBaudText[13].Text = "User Defined";
                    SSetButton[3].Text = "Set";
                    ModifyFlag[9] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }

                SSetButton[3].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses SBaudText[13] into the shared parameter fields.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                SSetButton[3].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x26 again for the set path.
            tmpByteAry[3] = 0x26;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Display rebuilt from the sent bytes, and ModifyFlag[9] set to true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                SBaudText[13].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                SSetButton[3].Text = "Clr";
                ModifyFlag[9] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            SSetButton[3].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for serial row 14 at address 0x28, tied to ModifyFlag[10] and
        /// SSetButton[4].
        /// </summary>
        private void Button_Click11(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = SBaudText[14].Text;
            string[] para = new string[4];
            // Zeroed per call so stale data cannot pass.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            SSetButton[4].Enabled = false;

            // Clear branch for serial row 14.
            if (ModifyFlag[10])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x28 is 14*2+12, the address read for this row at load.
                tmpByteAry[3] = 0x28;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Waits for exactly 8 reply bytes.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout still runs the success test, which fails on zeros.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed: the flag goes to false and the caption to "Set".
                    MessageBox.Show("Clear confiuration success!");
                    SBaudText[14].Text = "User Defined";
                    SSetButton[4].Text = "Set";
                    ModifyFlag[10] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }

                SSetButton[4].Enabled = true;
                return;
            }

            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses SBaudText[14] into the shared parameter fields.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                SSetButton[4].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x28 again for the set path.
            tmpByteAry[3] = 0x28;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Text rebuilt from the sent bytes, and the flag set to true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                SBaudText[14].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                SSetButton[4].Text = "Clr";
                ModifyFlag[10] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            SSetButton[4].Enabled = true;
        }

        /// <summary>
        /// Set/clear exchange for serial row 15, the last editable row, at address 0x2A, tied to
        /// ModifyFlag[11] and SSetButton[5].
        /// </summary>
        private void Button_Click12(System.Object sender, System.EventArgs e)
        {
            bool err_flag;
            int k, j;
            int l = 3000;
            string Setbaud = SBaudText[15].Text;
            string[] para = new string[4];
            // Fresh zeroed buffer for each call.
            byte[] Rev_Buff = new byte[50]; // for receive buff

            SSetButton[5].Enabled = false;

            // ModifyFlag[11] is the last flag, for serial row 15.
            if (ModifyFlag[11])
            {   // 清除使用者自定義
                tmpByteAry[7] = 0xFF;
                tmpByteAry[8] = 0xFF;
                tmpByteAry[9] = 0xFF;
                tmpByteAry[10] = 0xFF;
                k = 11;
                // 0x2A is 15*2+12, the highest address read in the serial loop.
                tmpByteAry[3] = 0x2A;
                setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
                tmpByteAry[k++] = CRCLo;
                tmpByteAry[k++] = CRCHi;

                Startup_Form.COMPort.DiscardInBuffer();
                Startup_Form.COMPort.Write(tmpByteAry, 0, k);

                // Accepts only an 8-byte reply.
                do
                {
                    Thread.Sleep(1);
                    j = Startup_Form.COMPort.BytesToRead;
                    if (j == 8) // Receive byte count: 8 bytes
                    {
                        j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                        break;
                    }
                    l--;
                } while (l != 0);

                // A timeout is followed by the failure message from the test below.
                if (l == 0)
                {
                    MessageBox.Show("Clear Configuration Fail!");
                }

                // 設定成功
                if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
                {
                    // Clear confirmed for serial row 15.
                    MessageBox.Show("Clear confiuration success!");
                    SBaudText[15].Text = "User Defined";
                    SSetButton[5].Text = "Set";
                    ModifyFlag[11] = false;
                }
                else
                {
                    MessageBox.Show("Clear confiuration fail!");
                }

                SSetButton[5].Enabled = true;
                return;
            }
            string[] split = Setbaud.Split(new Char[] { ',' });
            // Parses SBaudText[15] into FDR, DLM, DLL and LCR.
            err_flag = setting.GetParaMeter(split, ref FDR, ref DLM, ref DLL, ref LCR);

            if (err_flag == false)
            {
                SSetButton[5].Enabled = true;
                return;
            }

            tmpByteAry[7] = FDR;
            tmpByteAry[8] = DLM;
            tmpByteAry[9] = DLL;
            tmpByteAry[10] = LCR;
            k = 11;
            // Address 0x2A again for the set path.
            tmpByteAry[3] = 0x2A;
            setting.GetCRC16(tmpByteAry, (byte)k, ref CRCHi, ref CRCLo);
            tmpByteAry[k++] = CRCLo;
            tmpByteAry[k++] = CRCHi;

            Startup_Form.COMPort.DiscardInBuffer();
            Startup_Form.COMPort.Write(tmpByteAry, 0, k);

            do
            {
                Thread.Sleep(1);
                j = Startup_Form.COMPort.BytesToRead;
                if (j == 8) // Receive byte count: 8 bytes
                {
                    j = Startup_Form.COMPort.Read(Rev_Buff, 0, j);
                    break;
                }
                l--;
            } while (l != 0);

            if (l == 0)
            {
                MessageBox.Show("Configuration timeout!");
            }

            // 設定成功
            if (Rev_Buff[0] == 0x01 && Rev_Buff[1] == 0x10 && Rev_Buff[5] == 0x02)
            {
                MessageBox.Show("Set confiuration success!");

                // Display rebuilt from the sent bytes, with the caption "Clr" and the flag true.
                setting.GetDisplayValue(ref para, FDR, DLM, DLL, LCR);
                SBaudText[15].Text = para[0] + "," + para[1] + "," + para[2] + "," + para[3];
                SSetButton[5].Text = "Clr";
                ModifyFlag[11] = true;
            }
            else
            {
                MessageBox.Show("Set confiuration fail!");
            }

            SSetButton[5].Enabled = true;
        }

        /// <summary>
        /// Closing this window ends the whole program.
        /// </summary>
        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Application.Exit closes every open form, including the Startup form that holds
            // COMPort, and ends the message loop.
            Application.Exit();
        }
    }
}
