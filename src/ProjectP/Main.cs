/*
 * Runs the MDI main window of a .lvl patch editor. It opens patch files, given on the command line
 * or picked in an Open dialog, as child patch windows; forwards Save and Save As to the active
 * child; and tiles, minimizes, restores or closes the children. The counter patchesopened goes up
 * in OpenPatch and down in patch_FormClosed, and after start-up those two methods alone switch the
 * Save, Save As and Window menus on or off from it. The Tools menu rewrites CRC-32 checksums
 * inside a chosen .lvl file in place, and registers the program as the Windows handler for .lvl
 * files, which the constructor checks for at start-up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TD.SandBar;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;

namespace ProjectP
{
    /// <summary>
    /// Summary description for main.
    /// </summary>
    public class main : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created on the first New click and then kept, so later clicks show the same
        /// versionchoice instance again.
        /// </summary>
        private versionchoice np;
        /// <summary>
        /// Required designer variable.
        /// </summary>

        private TD.SandBar.MenuBar menuBar1;
        private TD.SandBar.MenuBarItem menuBarItem1;
        private TD.SandBar.MenuButtonItem menuButtonItem1;
        private TD.SandBar.MenuButtonItem menuButtonItem2;
        private TD.SandBar.MenuButtonItem menuButtonItem5;
        private TD.SandBar.MenuBarItem menuBarItem2;
        private TD.SandBar.MenuButtonItem menuButtonItem7;
        private TD.SandBar.MenuButtonItem menuButtonItem8;
        private TD.SandBar.MenuButtonItem menuButtonItem9;
        private TD.SandBar.MenuBarItem menuBarItem5;
        private TD.SandBar.MenuButtonItem menuButtonItem6;
        private TD.SandBar.MenuButtonItem menuButtonItem10;
        private TD.SandBar.MenuButtonItem menuButtonItem11;
        private TD.SandBar.MenuButtonItem menuButtonItem12;
        private TD.SandBar.MenuButtonItem menuButtonItem13;
        private TD.SandBar.MenuButtonItem menuButtonItem14;
        /// <summary>
        /// These start disabled in the designer code and are switched afterwards only by OpenPatch
        /// and patch_FormClosed.
        /// </summary>
        public TD.SandBar.MenuButtonItem menuButtonItem3;
        public TD.SandBar.MenuButtonItem menuButtonItem4;
        public TD.SandBar.MenuBarItem menuBarItem4;
        private about ab = new about();
        /// <summary>
        /// Counts patch windows opened by OpenPatch and not yet closed; it goes up only after the
        /// patch constructor returns without throwing.
        /// </summary>
        public int patchesopened = 0;

        private System.ComponentModel.IContainer components = null;

        public main()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Element 0 is the executable path, so a single file argument, such as the path
            // Windows puts in place of %1 under the association that menuButtonItem14_Activate
            // writes, is at index 1; further arguments are ignored.
            string[] args = Environment.GetCommandLineArgs();
            // Returning here also skips the registry check below, which leaves the Set as Default
            // item enabled.
            if (args == null)
                return;
            if (args.Length > 1)
            {
                // This must come after InitializeComponent because OpenPatch enables menu items
                // that have to exist already.
                OpenPatch(args[1]);
            }

            // A missing key gives null and a missing value gives the empty default, and neither
            // can equal newVal.
            string regKeyValue = (string)Registry.GetValue(@"HKEY_CLASSES_ROOT\" + Application.ProductName + @"\shell\Open\Command", "", "");
            // Built exactly like the command that menuButtonItem14_Activate writes, so a match
            // means the association is already set and the item is disabled.
            string newVal = @"""" + Application.ExecutablePath + @""" ""%1""";
            if (regKeyValue == newVal)
            {
                this.menuButtonItem14.Enabled = false;
            }
        }

        private void menuButtonItem1_Activate(object sender, System.EventArgs e)
        {
            if (np == null)
            {
                np = new versionchoice(this);
            }
            np.Show();
        }

        public void patch_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Example: with two windows open, closing one leaves the count at 1 and the menus stay
            // enabled; closing the other drops it to 0 and disables them.
            patchesopened--;
            if (patchesopened < 1)
            {
                menuBarItem4.Enabled = false;
                menuButtonItem3.Enabled = false;
                menuButtonItem4.Enabled = false;
            }
            else
            {
                menuBarItem4.Enabled = true;
                menuButtonItem3.Enabled = true;
                menuButtonItem4.Enabled = true;
            }
        }

        private void menuButtonItem2_Activate(object sender, System.EventArgs e)
        {
            // Open
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Patch File|*.lvl";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                OpenPatch(ofd.FileName);
            }
        }

        /// <summary>
        /// Opens a patch file in its own window, or says that it could not be loaded.
        /// </summary>
        private void OpenPatch(string fileName)
        {
            // If the patch constructor throws, only the message is shown; the counter, the
            // FormClosed hook and the menus stay as they were.
            try
            {
                patch ndi = new patch(fileName);
                ndi.MdiParent = this;
                ndi.FormClosed += new FormClosedEventHandler(patch_FormClosed);
                // The increment is paired with the FormClosed hook above, so each decrement in
                // patch_FormClosed matches one increment here.
                patchesopened++;
                menuBarItem4.Enabled = true;
                menuButtonItem3.Enabled = true;
                menuButtonItem4.Enabled = true;
                ndi.Show();
            }
            catch
            {
                MessageBox.Show("Error loading patch");
            }
        }

        private void menuButtonItem3_Activate(object sender, System.EventArgs e)
        {
            // Save passes false to the active child's Save and Save As below passes true; both
            // items are enabled only while patchesopened is at least one.
            patch mat = (patch)ActiveMdiChild;
            mat.Save(false);
        }

        private void menuButtonItem4_Activate(object sender, System.EventArgs e)
        {
            patch mat = (patch)ActiveMdiChild;
            mat.Save(true);
        }

        private void menuButtonItem5_Activate(object sender, System.EventArgs e)
        {
            Application.Exit();
        }

        private void menuButtonItem7_Activate(object sender, System.EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Patch_v3.lvl|*.lvl";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Open the stream and read it back.
                FileStream fs1 = new FileStream(ofd.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                // Both wrap the same FileStream, so setting either BaseStream.Position moves the
                // other as well, and read-write access lets checksums be overwritten in place.
                BinaryReader br = new BinaryReader(fs1);
                BinaryWriter bw = new BinaryWriter(fs1);
                try
                {
                    // The first four bytes, read as a little-endian Int32, choose the layout: 2
                    // means one checksum over a fixed span, 3 means one checksum per block.
                    Int32 version = br.ReadInt32();
                    if (version == 2)
                    {
                        br.BaseStream.Position = 4;
                        // This hashes file offsets 4 to 185343 with copy bytes 0 to 3 (file offsets 4
                        // to 7, the checksum field) zeroed, then writes the result at file offset 4.
                        byte[] b1 = br.ReadBytes(185340);
                        b1[0] = 0x00;
                        b1[1] = 0x00;
                        b1[2] = 0x00;
                        b1[3] = 0x00;
                        CRC32 crc32 = new CRC32();
                        uint crc = crc32.Compute(b1);
                        bw.BaseStream.Position = 4;
                        bw.Write(crc);
                    }
                    else if (version == 3)
                    {
                        // Version 3 keeps the block count at offset 4 and the blocks back to back
                        // from offset 8, each patch.BlockSize bytes long.
                        br.BaseStream.Position = 4;
                        Int32 mapCount = br.ReadInt32();
                        // A count of zero or less skips the loop and leaves the file unchanged.
                        for (int i = 0; i < mapCount; i++)
                        {
                            br.BaseStream.Position = 8 + i * patch.BlockSize;
                            byte[] b1 = br.ReadBytes(patch.BlockSize);
                            // Bytes 4 to 7 of a block are its own checksum field, so they are
                            // zeroed in the copy before hashing. Example: for i = 1 the block
                            // starts at 8 + BlockSize and the CRC is written to 12 + BlockSize.
                            b1[4] = 0x00;
                            b1[5] = 0x00;
                            b1[6] = 0x00;
                            b1[7] = 0x00;
                            CRC32 crc32 = new CRC32();
                            uint crc = crc32.Compute(b1);
                            bw.BaseStream.Position = 12 + i * patch.BlockSize;
                            bw.Write(crc);
                        }
                    }
                    else
                    {
                        // This return still runs the finally block, so the reader and writer are
                        // closed and no Done message appears.
                        MessageBox.Show("This patch type is not supported.");
                        return;
                    }
                }
                catch
                {
                    // Any exception in the try ends here, including an index error when ReadBytes
                    // returns fewer than eight bytes near the end of the file.
                    MessageBox.Show("Error resigning patch");
                    return;
                }
                finally
                {
                    br.Close();
                    bw.Close();
                }
                // Reached only when the try block finished without returning.
                MessageBox.Show("Done!");
            }
        }

        private void menuButtonItem8_Activate(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.TileHorizontal);
        }

        private void menuButtonItem9_Activate(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.TileVertical);
        }

        private void menuButtonItem10_Activate(object sender, System.EventArgs e)
        {
            LayoutMdi(MdiLayout.Cascade);
        }

        private void menuButtonItem6_Activate(object sender, System.EventArgs e)
        {
            MessageBox.Show("Created by Obvevia");
        }

        private void menuButtonItem11_Activate(object sender, System.EventArgs e)
        {
            foreach (Form frm in this.MdiChildren)
            {
                frm.WindowState = FormWindowState.Minimized;
            }
        }

        private void menuButtonItem12_Activate(object sender, System.EventArgs e)
        {
            foreach (Form frm in this.MdiChildren)
            {
                frm.WindowState = FormWindowState.Normal;
            }
        }

        private void menuButtonItem13_Activate(object sender, System.EventArgs e)
        {
            // MdiChildren returns an array, so closing windows during the loop does not change
            // what is iterated; each closing patch window runs patch_FormClosed, and the last one
            // disables the menus.
            foreach (Form frm in this.MdiChildren)
            {
                frm.Close();
            }
        }

        private void menuButtonItem14_Activate(object sender, System.EventArgs e)
        {
            // Button2, No, is the default, so pressing Enter declines.
            if (MessageBox.Show("Continue to set " + Application.ProductName + " as your default .lvl editor?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                RegistryKey OurKey;
                try
                {
                    //associate the extension with our ProgID
                    OurKey = Registry.ClassesRoot;
                    // The ProgID is Application.ProductName, the same key under which the
                    // constructor looks for the open command.
                    OurKey.CreateSubKey(".lvl").SetValue("", Application.ProductName);
                    //Create our ProgID
                    OurKey = Registry.ClassesRoot.CreateSubKey(Application.ProductName);
                    OurKey.SetValue("", "Halo Level Patch File");
                    //assign an icon
                    OurKey.CreateSubKey("DefaultIcon").SetValue("", Application.StartupPath + @"\Settings\Ico\MapIco.ico,0");
                    OurKey = OurKey.CreateSubKey("shell");
                    //Assign the open action
                    RegistryKey OurKey2 = OurKey.CreateSubKey("Open");
                    OurKey2.SetValue("", "Open");
                    //this bit tells Windows what to do when the open action is activated
                    OurKey2.CreateSubKey("Command").SetValue("", @"""" + Application.ExecutablePath + @""" ""%1""");
                }
                catch
                {
                    // Writing the classes root needs administrator rights.
                    MessageBox.Show(Application.ProductName + " could not be set as your default .lvl editor.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Returning here leaves the menu item enabled so the user can try again.
                    return;
                }

                MessageBox.Show(Application.ProductName + " is now your default .lvl editor.",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
                // This matches the constructor, which disables the item on later starts when it
                // finds the same command.
                this.menuButtonItem14.Enabled = false;
            }

        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on an explicit Dispose, not when called
            // with disposing false.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(main));
            this.menuBar1 = new TD.SandBar.MenuBar();
            this.menuBarItem1 = new TD.SandBar.MenuBarItem();
            this.menuButtonItem1 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem2 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem3 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem4 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem5 = new TD.SandBar.MenuButtonItem();
            this.menuBarItem2 = new TD.SandBar.MenuBarItem();
            this.menuButtonItem14 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem7 = new TD.SandBar.MenuButtonItem();
            this.menuBarItem4 = new TD.SandBar.MenuBarItem();
            this.menuButtonItem8 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem9 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem10 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem11 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem12 = new TD.SandBar.MenuButtonItem();
            this.menuButtonItem13 = new TD.SandBar.MenuButtonItem();
            this.menuBarItem5 = new TD.SandBar.MenuBarItem();
            this.menuButtonItem6 = new TD.SandBar.MenuButtonItem();
            ((System.ComponentModel.ISupportInitialize)(this.menuBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // menuBar1
            // 
            this.menuBar1.Guid = new System.Guid("871dac71-d81d-4cdd-9960-bb1922329128");
            this.menuBar1.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.menuBarItem1,
            this.menuBarItem2,
            this.menuBarItem4,
            this.menuBarItem5});
            this.menuBar1.Location = new System.Drawing.Point(0, 0);
            this.menuBar1.Name = "menuBar1";
            this.menuBar1.OwnerForm = this;
            this.menuBar1.Size = new System.Drawing.Size(717, 22);
            this.menuBar1.TabIndex = 3;
            this.menuBar1.Text = "menuBar1";
            // 
            // menuBarItem1
            // 
            this.menuBarItem1.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.menuButtonItem1,
            this.menuButtonItem2,
            this.menuButtonItem3,
            this.menuButtonItem4,
            this.menuButtonItem5});
            this.menuBarItem1.Text = "&File";
            // 
            // menuButtonItem1
            // 
            this.menuButtonItem1.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem1.Icon")));
            this.menuButtonItem1.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.menuButtonItem1.Text = "New";
            this.menuButtonItem1.Activate += new System.EventHandler(this.menuButtonItem1_Activate);
            // 
            // menuButtonItem2
            // 
            this.menuButtonItem2.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem2.Icon")));
            this.menuButtonItem2.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuButtonItem2.Text = "Open";
            this.menuButtonItem2.Activate += new System.EventHandler(this.menuButtonItem2_Activate);
            // 
            // menuButtonItem3
            // 
            this.menuButtonItem3.BeginGroup = true;
            this.menuButtonItem3.Enabled = false;
            this.menuButtonItem3.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem3.Icon")));
            this.menuButtonItem3.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuButtonItem3.Text = "Save";
            this.menuButtonItem3.Activate += new System.EventHandler(this.menuButtonItem3_Activate);
            // 
            // menuButtonItem4
            // 
            this.menuButtonItem4.Enabled = false;
            this.menuButtonItem4.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem4.Icon")));
            this.menuButtonItem4.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftS;
            this.menuButtonItem4.Text = "Save As";
            this.menuButtonItem4.Activate += new System.EventHandler(this.menuButtonItem4_Activate);
            // 
            // menuButtonItem5
            // 
            this.menuButtonItem5.BeginGroup = true;
            this.menuButtonItem5.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem5.Icon")));
            this.menuButtonItem5.Shortcut = System.Windows.Forms.Shortcut.CtrlQ;
            this.menuButtonItem5.Text = "Exit";
            this.menuButtonItem5.Activate += new System.EventHandler(this.menuButtonItem5_Activate);
            // 
            // menuBarItem2
            // 
            this.menuBarItem2.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.menuButtonItem14,
            this.menuButtonItem7});
            this.menuBarItem2.Text = "&Tools";
            // 
            // menuButtonItem14
            // 
            this.menuButtonItem14.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem14.Icon")));
            this.menuButtonItem14.Text = "Set as Default .lvl Editor";
            this.menuButtonItem14.Activate += new System.EventHandler(this.menuButtonItem14_Activate);
            // 
            // menuButtonItem7
            // 
            this.menuButtonItem7.BeginGroup = true;
            this.menuButtonItem7.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem7.Icon")));
            this.menuButtonItem7.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
            this.menuButtonItem7.Text = "Patch Resigner";
            this.menuButtonItem7.Activate += new System.EventHandler(this.menuButtonItem7_Activate);
            // 
            // menuBarItem4
            // 
            this.menuBarItem4.Enabled = false;
            this.menuBarItem4.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.menuButtonItem8,
            this.menuButtonItem9,
            this.menuButtonItem10,
            this.menuButtonItem11,
            this.menuButtonItem12,
            this.menuButtonItem13});
            this.menuBarItem4.MdiWindowList = true;
            this.menuBarItem4.Text = "&Window";
            // 
            // menuButtonItem8
            // 
            this.menuButtonItem8.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem8.Icon")));
            this.menuButtonItem8.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftH;
            this.menuButtonItem8.Text = "Tile Horizontal";
            this.menuButtonItem8.Activate += new System.EventHandler(this.menuButtonItem8_Activate);
            // 
            // menuButtonItem9
            // 
            this.menuButtonItem9.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem9.Icon")));
            this.menuButtonItem9.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftV;
            this.menuButtonItem9.Text = "Tyle Vertical";
            this.menuButtonItem9.Activate += new System.EventHandler(this.menuButtonItem9_Activate);
            // 
            // menuButtonItem10
            // 
            this.menuButtonItem10.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem10.Icon")));
            this.menuButtonItem10.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftC;
            this.menuButtonItem10.Text = "Cascade";
            this.menuButtonItem10.Activate += new System.EventHandler(this.menuButtonItem10_Activate);
            // 
            // menuButtonItem11
            // 
            this.menuButtonItem11.BeginGroup = true;
            this.menuButtonItem11.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem11.Icon")));
            this.menuButtonItem11.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftM;
            this.menuButtonItem11.Text = "Mi&nimize All";
            this.menuButtonItem11.Activate += new System.EventHandler(this.menuButtonItem11_Activate);
            // 
            // menuButtonItem12
            // 
            this.menuButtonItem12.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem12.Icon")));
            this.menuButtonItem12.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftR;
            this.menuButtonItem12.Text = "&Restore All";
            this.menuButtonItem12.Activate += new System.EventHandler(this.menuButtonItem12_Activate);
            // 
            // menuButtonItem13
            // 
            this.menuButtonItem13.BeginGroup = true;
            this.menuButtonItem13.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem13.Icon")));
            this.menuButtonItem13.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftE;
            this.menuButtonItem13.Text = "Close &All";
            this.menuButtonItem13.Activate += new System.EventHandler(this.menuButtonItem13_Activate);
            // 
            // menuBarItem5
            // 
            this.menuBarItem5.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this.menuButtonItem6});
            this.menuBarItem5.Text = "&Help";
            // 
            // menuButtonItem6
            // 
            this.menuButtonItem6.Icon = ((System.Drawing.Icon)(resources.GetObject("menuButtonItem6.Icon")));
            this.menuButtonItem6.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.menuButtonItem6.Text = "About";
            this.menuButtonItem6.Activate += new System.EventHandler(this.menuButtonItem6_Activate);
            // 
            // main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 531);
            this.Controls.Add(this.menuBar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Name = "main";
            this.Text = "Patch Tools";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this.menuBar1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
