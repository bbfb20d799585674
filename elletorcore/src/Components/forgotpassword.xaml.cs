/*
 * Drives a three-step password reset dialog through the tab control's SelectedIndex. At index 0
 * the user enters an email; index 1 is shown while Authentication.RequestChangePassword runs; at
 * index 2 the user enters the received code and a new password, typed twice, for
 * Authentication.ChangePassword. The password change handlers keep the PasswordWarning and
 * PasswordWarningC texts current, and RedefinePassword uses those texts as its validation state.
 * Blank-field and retry warnings are hidden by a shared DispatcherTimer that counts ticks in
 * counter.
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
    /// Interaction logic for ForgotPassword.xaml
    /// </summary>
    public partial class ForgotPassword : Window
    {
        /// <summary>
        /// One timer serves both SendCodeWarning and ChangePassWarning, and its tick hides both,
        /// whichever was shown.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        int counter;
        /// <summary>
        /// Show-as-text flags for the new password field and the confirmation field, each toggled
        /// on its own.
        /// </summary>
        bool PassShowReg;
        bool PassShowRegC;

        public ForgotPassword()
        {
            InitializeComponent();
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

        /// <summary>
        /// The PasswordBox value is copied into the text box only when showing. Hiding restores the
        /// PasswordBox, which stays the field that validation and RedefinePassword read.
        /// </summary>
        private void ShowHidePasswordReg(object sender, MouseButtonEventArgs e)
        {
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

        /// <summary>
        /// The same toggle for the confirmation field, tracked by PassShowRegC.
        /// </summary>
        private void ShowHidePasswordRegC(object sender, MouseButtonEventArgs e)
        {
            if (!PassShowRegC)
            {
                RegC_InputSenha.Visibility = Visibility.Hidden;
                RegC_InputSenhaText.Text = RegC_InputSenha.Password;
                RegC_InputSenhaText.Visibility = Visibility.Visible;
                RegC_viewPassIcon.Visibility = Visibility.Hidden;
                RegC_viewPassIconHide.Visibility = Visibility.Visible;
                PassShowRegC = true;
            }
            else
            {
                RegC_InputSenha.Visibility = Visibility.Visible;
                RegC_InputSenhaText.Visibility = Visibility.Hidden;
                RegC_viewPassIcon.Visibility = Visibility.Visible;
                RegC_viewPassIconHide.Visibility = Visibility.Hidden;
                PassShowRegC = false;
            }
        }

        private void Pwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The length rule applies to whichever PasswordBox raised the event, read through
            // sender.
            var senha = sender as PasswordBox;

            // Fewer than 6 characters leaves PasswordWarning non-empty, which blocks
            // RedefinePassword. For example, a 5-character password keeps the warning until a
            // sixth character is typed, and then the text is cleared.
            if (senha.SecurePassword.Length < 6)
            {
                PasswordWarning.Text = "A senha deve ter pelo menos 6 caracteres.";
                Reg_InputSenhaWarning.Visibility = Visibility.Visible;
            }
            else
            {
                PasswordWarning.Text = "";
                Reg_InputSenhaWarning.Visibility = Visibility.Hidden;
            }

            // The match is rechecked here because editing the new password after the confirmation
            // can make the two differ or agree. An empty confirmation is not flagged, so the
            // mismatch warning does not show before the user has started typing it.
            if (String.CompareOrdinal(RegC_InputSenha.Password, Reg_InputSenha.Password) != 0 && RegC_InputSenha.Password.Length > 0)
            {
                PasswordWarningC.Text = "As senhas fornecidas não correspondem.";
                RegC_InputSenhaWarning.Visibility = Visibility.Visible;
            }
            else
            {
                PasswordWarningC.Text = "";
                RegC_InputSenhaWarning.Visibility = Visibility.Hidden;
            }
        }

        private void Pwd_ConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Unlike the check in Pwd_PasswordChanged, this flags any mismatch, including a
            // confirmation cleared back to empty while a new password exists.
            if (String.CompareOrdinal(RegC_InputSenha.Password, Reg_InputSenha.Password) != 0)
            {
                PasswordWarningC.Text = "As senhas fornecidas não correspondem.";
                RegC_InputSenhaWarning.Visibility = Visibility.Visible;
            }
            else
            {
                PasswordWarningC.Text = "";
                RegC_InputSenhaWarning.Visibility = Visibility.Hidden;
            }
        }

        private async void RequestCodeButton(object sender, RoutedEventArgs e)
        {
            var email = InputEmail;


            // Only an empty or whitespace email is rejected here; no format check is made.
            if (String.IsNullOrWhiteSpace(email.Text))
            {
                SendCodeWarning.Visibility = System.Windows.Visibility.Visible;
                SendCodeWarning.Text = "Preencha o email.";
                counter = 0;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
                return;
            }

            // Switches to tab 1 before awaiting, so that tab is shown while the request is in
            // flight.
            ForgotPasswordTabControl.SelectedIndex = 1;

            var response = await Authentication.RequestChangePassword(email.Text);


            if (response)
            {
                ForgotPasswordTabControl.SelectedIndex = 2;
                // The email is not carried to the next step; ChangePassword is sent only the code
                // and the new password.
                InputEmail.Text = "";
            }
            else
            {
                // On failure the flow returns to the email tab and shows a retry warning on the
                // same timer.
                ForgotPasswordTabControl.SelectedIndex = 0;
                SendCodeWarning.Text = "Tente outra vez.";
                SendCodeWarning.Visibility = System.Windows.Visibility.Visible;
                counter = 0;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
            }
        }

        private async void RedefinePassword(object sender, RoutedEventArgs e)
        {
            var senha = Reg_InputSenha;
            var code = InputCode;


            // Checked explicitly because PasswordWarning is set only once PasswordChanged fires,
            // so a field never typed in would not have produced a length warning.
            if (String.IsNullOrWhiteSpace(senha.Password))
            {
                ChangePassWarning.Visibility = System.Windows.Visibility.Visible;
                ChangePassWarning.Text = "Preencha a senha.";
                counter = 0;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
                return;
            }

            // Both texts are empty only when the last change events found a password of 6 or more
            // characters and a matching confirmation. For example, "abcdef" with the confirmation
            // "abcdeg" leaves PasswordWarningC set and takes the else branch.
            if (PasswordWarningC.Text == "" && PasswordWarning.Text == "")
            {
                var response = await Authentication.ChangePassword(code.Text, senha.Password);

                if (response)
                {
                    MessageBox.Show("Senha alterada com sucesso, faça login novamente.");
                    Close();
                }
                else
                {
                    // Stays on tab 2 so the code and password can be corrected and sent again.
                    ForgotPasswordTabControl.SelectedIndex = 2;
                    ChangePassWarning.Text = "Tente outra vez.";
                    ChangePassWarning.Visibility = System.Windows.Visibility.Visible;
                    counter = 0;
                    _dispatcherTimer.Start();
                    _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                    _dispatcherTimer.Tick += dispatcherTimer_Tick;
                }
            }
            else
            {
                ChangePassWarning.Visibility = System.Windows.Visibility.Visible;
                ChangePassWarning.Text = "Preencha corretamente todos os campos.";
                counter = 0;
                _dispatcherTimer.Start();
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                _dispatcherTimer.Tick += dispatcherTimer_Tick;
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Hides both step warnings on the call after counter reaches 5. PasswordWarning and
            // PasswordWarningC are left alone because they follow the input as it changes.
            if (counter == 5)
            {
                counter = 0;
                SendCodeWarning.Visibility = System.Windows.Visibility.Hidden;
                ChangePassWarning.Visibility = System.Windows.Visibility.Hidden;
                _dispatcherTimer.Stop();
                return;
            }
            counter = counter + 1;
        }
    }
}
