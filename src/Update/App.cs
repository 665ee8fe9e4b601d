/*
 * Sets up the WPF application so any exception left unhandled on the UI dispatcher appears in a
 * message box.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Update
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("出现未知错误" + Environment.NewLine + e.Exception.Message);
            // Marking it handled keeps the program running instead of terminating.
            e.Handled = true;
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }
    }
}
