/*
 * Lets the user enter a new phone number in a draggable dialog and checks that it is at least 8
 * characters long. It reformats the number, sends it through Authentication, and on success
 * switches to the second tab and updates the cached user's phone; otherwise it shows a warning.
 */
using System;
using System.Windows;
using System.Windows.Input;
using elletor.core.Utils;

namespace elletor.core.Components
{
    public partial class ChangePhoneNumber : Window
    {
        public ChangePhoneNumber()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pressing the left button on the window body drags the whole window.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
        
        
        private void ButtonExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void ChangePhone(object sender, RoutedEventArgs e)
        {
            string phone = InputUserPhone.Text;
            // The length check runs on the raw text, before reformatting, so symbols and spaces
            // count toward the 8 characters.
            if (String.IsNullOrEmpty(phone) || phone.Length < 8)
            {
                warning.Visibility = Visibility.Visible;
                return;
            }

            phone = phone.GetNumbersFromString();
            phone = "+" + phone;
            bool wasChanged = await Authentication.ChangePhoneNumber(phone);
            if (wasChanged)
            {
                ChangePhoneTabControl.SelectedIndex = 1;
                // The cached user is updated only after the server reports success.
                LoginResponse.User.Phone = phone;
                return;
            }
            warning.Visibility = Visibility.Visible;
        }

        private void InputUserPhone_OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (InputUserPhone.Text.Length == 0)
            {
                // Fills an empty box with a leading plus when it gains focus.
                InputUserPhone.Text = "+";
            }
            
        }
    }
}
