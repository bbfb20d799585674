using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace elletor.core
{
    /// <summary>
    /// The plug-in's version, what the last update check found, and links to the documentation
    /// and the forum.
    /// </summary>
    public partial class SupportWindow : Window
    {
        public SupportWindow(string updateMsg)
        {
            InitializeComponent();
            // The version text is set once, when the window is built.
            PluginVersion.Text = "ElleTor versão " + RevitInfo.pluginVersion;
            UpdateMessage.Text = updateMsg;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // On .NET Framework, Process.Start opens the URL with the shell's default browser.
                // Any failure is shown in a message box instead of leaving the handler.
                Process.Start(e.Uri.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Não foi possível acessar o link");
            }
        }
    }
}
