using System.Windows;

namespace IXSALIA.Journal.SUP3_Bediensoftware
{
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Shows the given firmware version, "-" when none could be read.
        /// </summary>
        public AboutDialog(string firmwareVersion)
        {
            InitializeComponent();
            this.DataContext = firmwareVersion;
        }
    }
}
