/*
 * Both buttons go through SetDevice, which asks Program.SetIntelSmartSoundOED to enable or disable
 * the device and shows the outcome in labelResult.
 */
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
            SetDevice(false, "disabled");
        }

        private void buttonEnable_Click(object sender, EventArgs e)
        {
            SetDevice(true, "enabled");
        }

        private void SetDevice(Boolean bIsEnable, string action)
        {
            try
            {
                Program.SetIntelSmartSoundOED(bIsEnable);
                // The not-found text is chosen from Program.isstExist as it stands after the call.
                labelResult.Text = Program.isstExist
                    ? "Intel Smart Sound Technology OED " + action + "."
                    : "No Intel Smart Sound Technology OED device was found.";
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is caught, and its message replaces the label, so such
                // a failure shows in the window.
                labelResult.Text = ex.Message;
            }
        }
    }
}
