// Stand-in for TD.SandBar, the third-party menu library that no package registry serves. It holds only
// what ProjectP uses and hands the work to Windows Forms' MenuStrip and ToolStripMenuItem.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
    public class ToolbarItemBase : ToolStripMenuItem
    {
        /// <summary>
        /// A separator line is put before the item when its menu bar ends its initialization.
        /// </summary>
        public bool BeginGroup { get; set; }
    }

    public class MenuBarItem : ToolbarItemBase
    {
        public ToolStripItemCollection Items
        {
            get { return DropDownItems; }
        }

        public bool MdiWindowList { get; set; }
    }

    public class MenuButtonItem : ToolbarItemBase
    {
        public event EventHandler Activate;

        public Icon Icon
        {
            set { Image = value.ToBitmap(); }
        }

        public Shortcut Shortcut
        {
            set { ShortcutKeys = (Keys)value; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Activate != null)
                Activate(this, e);
        }
    }

    public class MenuBar : MenuStrip, ISupportInitialize
    {
        public Guid Guid { get; set; }

        public Form OwnerForm
        {
            set { value.MainMenuStrip = this; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            foreach (ToolStripItem item in Items)
            {
                MenuBarItem menu = item as MenuBarItem;
                if (menu == null)
                    continue;
                if (menu.MdiWindowList)
                    MdiWindowListItem = menu;
                for (int i = menu.Items.Count - 1; i > 0; i--)
                {
                    ToolbarItemBase button = menu.Items[i] as ToolbarItemBase;
                    if (button != null && button.BeginGroup)
                        menu.Items.Insert(i, new ToolStripSeparator());
                }
            }
        }
    }
}
