/*
 * Next or Enter closes with OK; Cancel or Escape closes with Cancel.
 */
using System.Windows.Forms;

namespace SynoFen
{
    public partial class Form_Welcome : Form
    {
        public Form_Welcome()
        {
            InitializeComponent();
        }
    }
}
