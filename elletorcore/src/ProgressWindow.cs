using System;

namespace elletor.core
{
    /// <summary>
    /// Shows the progress of a long calculation in a small window, opened at once; the final
    /// message stays until the user closes it, Dispose closes it earlier. It holds no WPF type
    /// itself, so the logic that takes it also runs where WPF is missing (given null).
    /// </summary>
    public class ProgressWindow : IDisposable
    {
        private readonly Action<string, int> setText;
        private readonly Action<string> showFinalMessage;
        private readonly Action close;

        public ProgressWindow(string title)
        {
            ProgressWindowView view = new ProgressWindowView(title);
            setText = view.SetText;
            showFinalMessage = view.ShowFinalMessage;
            close = view.CloseWindow;
            view.Show();
        }

        public void SetText(string text, int progress)
        {
            setText(text, progress);
        }

        public void ShowFinalMessage(string text)
        {
            showFinalMessage(text);
        }

        public void Dispose()
        {
            close();
        }
    }
}
