/*
 * A dialog window that shares the main view model as its data context and refuses to close until
 * IsClosingPossible is set.
 */
using System.Windows;
using System.Windows.Controls;
using IXSALIA.Journal.SUP3_Bediensoftware.Viewmodel;

namespace IXSALIA.Journal.SUP3_Bediensoftware
{
    public partial class ProgressBar : Window
    {
        /// <summary>
        /// This starts false, so every close attempt is cancelled until a caller sets it to true.
        /// </summary>
        public bool IsClosingPossible { get; set; }

        public ProgressBar(MainViewModel mainViewModel)
        {
            this.DataContext = mainViewModel;
            InitializeComponent();
            this.Closing += this.ProgressBarDialog_Closing;
        }

        private void ProgressBarDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsClosingPossible)
            {
                e.Cancel = true;
            }
        }
    }
}
