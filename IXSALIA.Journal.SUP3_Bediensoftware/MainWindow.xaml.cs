/*
 * Sets up the main window with a new MainViewModel as its data context, and lets the view model
 * handle the window's Closing event.
 */
using System.Windows;
using System.Windows.Input;
using IXSALIA.Journal.SUP3_Bediensoftware.Viewmodel;
using System.Windows.Controls;

namespace IXSALIA.Journal.SUP3_Bediensoftware
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            this.InitializeComponent();
            var vm = new MainViewModel();
            this.DataContext = vm;
            this.Closing += vm.OnWindowClosing;
        }
        /// <summary>
        /// Pressing Return in a bound text box pushes its text to the view model at once, instead
        /// of waiting for the binding's usual update trigger.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is System.Windows.Controls.TextBox)
                {
                    var sendingBox = sender as System.Windows.Controls.TextBox;
                    var bindingExpression = sendingBox.GetBindingExpression(TextBox.TextProperty);
                    bindingExpression.UpdateSource();
                }
            }
        }
    }
}
