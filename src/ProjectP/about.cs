using System.Windows.Forms;

namespace ProjectP
{
    public class about : System.Windows.Forms.Form
    {
        public about()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // about
            // 
            this.ClientSize = new System.Drawing.Size(284, 161);
            this.Name = "about";
            this.Text = "About";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
