/*
 * A Windows form, opened by the /test launch path, that runs one full sync in-process.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrisaVel
{
    public class TestForm : Form
    {
        private const string ApiKey = "";

        private IContainer components;

        public TestForm()
        {
            this.InitializeComponent();

            var service = new HolidaySyncService();
            // Runs synchronously inside the constructor, so the form appears only after the sync
            // finishes; no timer is involved.
            service.ProcessData(ApiKey);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "TestForm";
        }
    }
}
