namespace MBus_Utility
{
    partial class Main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.Devicetab = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // Devicetab
            // 
            this.Devicetab.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.Devicetab.Location = new System.Drawing.Point(12, 34);
            this.Devicetab.Name = "Devicetab";
            this.Devicetab.SelectedIndex = 0;
            this.Devicetab.Size = new System.Drawing.Size(646, 459);
            this.Devicetab.TabIndex = 0;
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(670, 495);
            this.Controls.Add(this.Devicetab);
            this.Name = "Main";
            this.Text = "M-Bus Utility v1.0";
            this.Load += new System.EventHandler(this.Main_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Main_FormClosed);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl Devicetab;
    }
}
