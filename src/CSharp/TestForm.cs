/*
 * Empty form that TClass shows modally; InitializeComponent creates its components container,
 * which is disposed along with the form.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CSharp
{
    public class TestForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        public TestForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "TestForm";
        }
    }
}
