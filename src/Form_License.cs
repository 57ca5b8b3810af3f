/*
 * Shows the given text read-only. Agree closes with OK, and Disagree or Escape closes with Cancel.
 */
using System.Windows.Forms;

namespace SynoFen
{
    public partial class Form_License : Form
    {
        public Form_License(string licenseText)
        {
            InitializeComponent();
            textBoxLicense.Text = licenseText;
        }

        public int GetLicenseTextLength()
        {
            return textBoxLicense.TextLength;
        }
    }
}
