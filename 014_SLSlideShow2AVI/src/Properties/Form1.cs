/*
 * Form1 shows one read-only, multiline text box filling its window.
 */
using System.Windows.Forms;

namespace SLSlideShow2AVI.Properties
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
