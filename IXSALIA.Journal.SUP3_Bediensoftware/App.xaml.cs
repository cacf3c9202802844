/*
 * Starts the WPF application by hand: Main creates the App, sets MainWindow.xaml as the startup
 * window and then runs the message loop.
 */
using System;
using System.Windows.Threading;

namespace IXSALIA.Journal.SUP3_Bediensoftware
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : System.Windows.Application
    {
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.STAThreadAttribute()]
        public static void Main() {
            App app = new App();
            // This must run before Run so that the startup window is known when the loop begins.
            app.InitializeComponent();
            app.Run();
        }
    }
}
