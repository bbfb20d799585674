/*
 * Shows a draggable notification window whose main text, secondary text and button label come from
 * a GenericMessageData. Its action button runs that data's ButtonClick callback and then closes
 * the window. A second option asks a yes/no question; a yes sets the stopNotification user setting
 * and saves it, so the choice lasts beyond this window.
 */
using elletor.core.Components;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;

namespace elletor.core.Components
{
    public partial class GenericMessage : Window
    {
        private readonly GenericMessageData data;

        public GenericMessage(GenericMessageData data)
        {
            this.data = data;

            InitializeComponent();

            this.MainText.Text = data.MainText;
            this.SecondaryText.Text = data.SecondaryText;
            this.ButtonName.Text = data.ButtonName;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Action(object sender, RoutedEventArgs e)
        {
            // The callback runs before Close, so it executes while the window is still open.
            data.ButtonClick();
            Close();
        }

        private void DontShowAgain(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Tem certeza que deseja parar de receber notificações?", "Gerenciar notificações", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // Save writes the user settings to storage, so the flag survives restarts instead
                // of lasting only for this session.
                elletor.core.Properties.Settings.Default.stopNotification = true;
                elletor.core.Properties.Settings.Default.Save();
                Close();
            } else if (result == MessageBoxResult.No)
            {
                // Answering No also closes the window but leaves the setting unchanged.
                Close();
            }
        }
    }
}
