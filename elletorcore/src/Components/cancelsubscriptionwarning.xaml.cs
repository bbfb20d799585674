/*
 * Backs a draggable dialog that lets the logged-in user cancel a premium subscription, binding to
 * LoginResponse.User and showing its premium end date. A button moves the tab control to the step
 * where an email and password are entered. Those fields are checked for blanks before
 * Authentication.CancelSubscription is awaited; success closes the dialog and failure leaves it
 * open. A blank field shows an inline warning, and a DispatcherTimer hides it after counting ticks
 * in counter.
 */
using Autodesk.Revit.DB.Plumbing;
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for CancelSubscriptionWarning.xaml
    /// </summary>
    public partial class CancelSubscriptionWarning : Window
    {
        /// <summary>
        /// Both blank-field branches of CancelMySubscription start this timer, and
        /// dispatcherTimer_Tick stops it once the warning is hidden.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        int counter;
        /// <summary>
        /// True while the password is shown as plain text in Reg_InputSenhaText instead of in the
        /// PasswordBox.
        /// </summary>
        bool PassShowReg;

        public CancelSubscriptionWarning()
        {
            // XAML bindings in this window resolve against the logged-in user object.
            DataContext = LoginResponse.User;
            InitializeComponent();
            this.PremiumEndDateRun.Text = LoginResponse.User.PremiumEndDateS;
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

        private void ContinueWithCancellation(object sender, RoutedEventArgs e)
        {
            // Selects the tab at index 2, the step reached when the user chooses to go on with
            // cancelling.
            this.CancelSubscriptionTabControl.SelectedIndex = 2;
        }

        private void ShowHidePasswordReg(object sender, MouseButtonEventArgs e)
        {
            // On show, the current password is copied into the text box and the eye icons swap. On
            // hide, only visibility is restored, so Reg_InputSenha stays the field that
            // CancelMySubscription reads.
            if (!PassShowReg)
            {
                Reg_InputSenha.Visibility = Visibility.Hidden;
                Reg_InputSenhaText.Text = Reg_InputSenha.Password;
                Reg_InputSenhaText.Visibility = Visibility.Visible;
                Reg_viewPassIcon.Visibility = Visibility.Hidden;
                Reg_viewPassIconHide.Visibility = Visibility.Visible;
                PassShowReg = true;
            }
            else
            {
                Reg_InputSenha.Visibility = Visibility.Visible;
                Reg_InputSenhaText.Visibility = Visibility.Hidden;
                Reg_viewPassIcon.Visibility = Visibility.Visible;
                Reg_viewPassIconHide.Visibility = Visibility.Hidden;
                PassShowReg = false;
            }
        }

        private async void CancelMySubscription(object sender, RoutedEventArgs e)
        {
            var email = InputEmail;
            var senha = Reg_InputSenha;


            // Email is checked before password, so with both blank only the email warning appears.
            // Either blank case returns without calling the server.
            if (String.IsNullOrWhiteSpace(email.Text))
            {
                PasswordWarning.Visibility = System.Windows.Visibility.Visible;
                PasswordWarning.Text = "Preencha o email.";
                // Resetting counter restarts the hide countdown, so a repeated click keeps the
                // warning up for a full count again.
                counter = 0;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
                return;
            } else if (String.IsNullOrWhiteSpace(senha.Password))
            {
                PasswordWarning.Visibility = System.Windows.Visibility.Visible;
                PasswordWarning.Text = "Preencha a senha.";
                counter = 0;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
                return;
            } else
            {
                // The await resumes on the dialog's UI context, so the message boxes and Close
                // below run on the window's thread.
                var validation = await Authentication.CancelSubscription(email.Text, senha.Password);

                if (validation)
                {
                    MessageBox.Show("Assinatura premium cancelada com sucesso.");
                    Close();
                }
                else
                {
                    // On failure the dialog stays open so the user can retry with other
                    // credentials.
                    MessageBox.Show("Não foi possível cancelar a assinatura. Entre em contato com a equipe ElleTor.");
                }
            }
        }

        private void ForgotPassword(object sender, MouseButtonEventArgs e)
        {
            new ForgotPassword().ShowDialog();
        }
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Each call adds one until counter is 5, and the next call hides the warning, resets
            // counter and stops the timer. Starting from 0, that is the sixth call after the
            // warning appeared.
            if (counter == 5)
            {
                counter = 0;
                PasswordWarning.Visibility = System.Windows.Visibility.Hidden;
                _dispatcherTimer.Stop();
                return;
            }
            counter = counter + 1;
        }
    }
}
