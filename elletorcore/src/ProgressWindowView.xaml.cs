using System;
using System.Windows;
using System.Windows.Threading;

namespace elletor.core
{
    /// <summary>
    /// The window ProgressWindow shows: a message, a bar and, at the end, an OK button.
    /// </summary>
    public partial class ProgressWindowView : Window
    {
        private bool closed;

        public ProgressWindowView(string title)
        {
            InitializeComponent();
            Title = title;
            Closed += (sender, e) => closed = true;
        }

        /// <summary>
        /// Shows the text and moves the bar on by progress (out of 100), then lets the window
        /// repaint while the calculation holds the thread.
        /// </summary>
        public void SetText(string text, int progress)
        {
            message.Text = text;
            this.progress.Value = Math.Min(100, this.progress.Value + progress);
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        public void ShowFinalMessage(string text)
        {
            if (closed)
                return;
            message.Text = text;
            progress.Value = 100;
            okButton.Visibility = Visibility.Visible;
        }

        public void CloseWindow()
        {
            if (!closed)
                Close();
        }

        private void ButtonOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
