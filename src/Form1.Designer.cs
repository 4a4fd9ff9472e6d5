using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;

namespace WindowsApplication1
{
    public partial class Form1
    {
        private System.ComponentModel.IContainer components;

        public Form1()
        {
            this.InitializeComponent();
            this.conectstr = ConfigurationManager.ConnectionStrings["conectstr"].ConnectionString;
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && this.components != null)
                    this.components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.chkenteriddet = new CheckBox();
            this.SuspendLayout();
            this.chkenteriddet.AutoSize = true;
            this.chkenteriddet.Location = new System.Drawing.Point(12, 12);
            this.chkenteriddet.Name = "chkenteriddet";
            this.chkenteriddet.Text = "Enter iddet";
            this.ClientSize = new System.Drawing.Size(284, 61);
            this.Controls.Add(this.chkenteriddet);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
