using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace MBus_Utility
{
    /// <summary>
    /// First window: opens the serial port to the gateway and hands it to Main, which uses it for
    /// every exchange.
    /// </summary>
    public partial class Startup : Form
    {
        public SerialPort COMPort;

        public Startup()
        {
            InitializeComponent();
        }

        private void Startup_Load(object sender, EventArgs e)
        {
            Portcbx.Items.AddRange(SerialPort.GetPortNames());
            if (Portcbx.Items.Count > 0)
                Portcbx.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens the typed or chosen port with SerialPort's default line settings and shows Main.
        /// A port that cannot be opened shows its error and this window stays.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            COMPort = new SerialPort(Portcbx.Text.Trim());
            try
            {
                COMPort.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            Main main_Form = new Main(this);
            this.Hide();
            main_Form.Show();
        }
    }
}
