using System;
using System.Windows.Forms;

namespace ProjectP
{
    /// <summary>
    /// The File > New window: main keeps one and shows it again for every New, so it hides instead
    /// of closing.
    /// </summary>
    public class versionchoice : System.Windows.Forms.Form
    {
        private main mainform;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.Button button1;

        public versionchoice(main mainform)
        {
            InitializeComponent();
            this.mainform = mainform;
            this.Owner = mainform;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            patch ndi = new patch(radioButton1.Checked ? 2 : 3);
            ndi.MdiParent = mainform;
            ndi.FormClosed += new FormClosedEventHandler(mainform.patch_FormClosed);
            mainform.patchesopened++;
            mainform.menuBarItem4.Enabled = true;
            mainform.menuButtonItem3.Enabled = true;
            mainform.menuButtonItem4.Enabled = true;
            ndi.Show();
            Hide();
        }

        private void versionchoice_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // radioButton1
            // 
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(12, 12);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(120, 20);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Version 2";
            // 
            // radioButton2
            // 
            this.radioButton2.Location = new System.Drawing.Point(12, 38);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(120, 20);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.Text = "Version 3";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 68);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(120, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Create";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // versionchoice
            // 
            this.AcceptButton = this.button1;
            this.ClientSize = new System.Drawing.Size(144, 103);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "versionchoice";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "New Patch";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.versionchoice_FormClosing);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
