using System;
using System.Windows.Forms;

namespace WMESet
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void buttonDisable_Click(object sender, EventArgs e)
        {
            Program.SetIntelSmartSoundOED(false);
            ShowResult("disabled");
        }

        private void buttonEnable_Click(object sender, EventArgs e)
        {
            Program.SetIntelSmartSoundOED(true);
            ShowResult("enabled");
        }

        private void ShowResult(string action)
        {
            labelResult.Text = Program.isstExist
                ? "Intel Smart Sound Technology OED " + action + "."
                : "No Intel Smart Sound Technology OED device was found.";
        }
    }
}
