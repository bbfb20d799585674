/*
 * The window builds its view from the static LoginResponse.User: ShowAccount picks tab 0 for the
 * login form or tab 1 for the account, then fills the account texts. ShowAccount runs on opening,
 * after a login or logout, and after the phone-number dialog closes, so the view follows what
 * Authentication left in LoginResponse. The other account dialogs open modally and leave the view
 * as it was.
 */
using elletor.core.Components;
using System.Windows;
using System.Windows.Input;

namespace elletor.core
{
    /// <summary>
    /// The user area: the login form while nobody is logged in, else the account of
    /// LoginResponse.User with its account windows and log out.
    /// </summary>
    public partial class LoginPage : Window
    {
        public LoginPage()
        {
            InitializeComponent();
            ShowAccount();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Authentication.Login keeps the refresh token and announces the new user.
        /// </summary>
        private async void Login(object sender, RoutedEventArgs e)
        {
            warning.Visibility = Visibility.Collapsed;
            // The button is disabled during the await so a second click cannot start a second
            // login; it is enabled again on success and failure alike.
            btnLogin.IsEnabled = false;
            bool loggedIn = await Authentication.Login(InputEmail.Text, InputSenha.Password);
            btnLogin.IsEnabled = true;
            if (!loggedIn)
            {
                warning.Visibility = Visibility.Visible;
                return;
            }
            // The password is cleared only on success; after a failure it stays for a retry.
            InputSenha.Clear();
            ShowAccount();
        }

        private async void Logout(object sender, RoutedEventArgs e)
        {
            await Authentication.Logout();
            ShowAccount();
        }

        private void ShowAccount()
        {
            var user = LoginResponse.User;
            LoginTabControl.SelectedIndex = user == null ? 0 : 1;
            if (user == null)
                return;
            UserName.Text = user.Username;
            UserPhone.Text = "Telefone: " + user.Phone;
            // Premium outranks the trial; e.g. not premium, on trial and not active gives "Plano:
            // Teste grátis (conta não ativada)".
            UserPlan.Text = "Plano: " + (user.IsPremium ? "Premium" : user.FreeTrial ? "Teste grátis" : "Gratuito") + (user.IsActive ? "" : " (conta não ativada)");
            // The premium date is used as a ready string, the trial date is formatted dd/MM/yyyy,
            // and the free plan shows nothing.
            UserEndDate.Text = user.IsPremium ? "Premium até " + user.PremiumEndDateS
                : user.FreeTrial ? "Teste grátis até " + user.FreeTrialEndDateBR.ToString("dd/MM/yyyy") : "";
        }

        private void OpenBecomePremium(object sender, RoutedEventArgs e)
        {
            new BecomePremiumWindow().ShowDialog();
        }

        private void OpenChangePhoneNumber(object sender, RoutedEventArgs e)
        {
            new ChangePhoneNumber().ShowDialog();
            ShowAccount();
        }

        private void OpenForgotPassword(object sender, RoutedEventArgs e)
        {
            new ForgotPassword().ShowDialog();
        }

        private void OpenCancelSubscription(object sender, RoutedEventArgs e)
        {
            new CancelSubscriptionWarning().ShowDialog();
        }
    }
}
