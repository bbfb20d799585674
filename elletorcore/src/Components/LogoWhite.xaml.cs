using System.Windows;
using System.Windows.Controls;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for LogoWhite.xaml
    /// </summary>
    public partial class LogoWhite : UserControl
    {
        /// <summary>
        /// Holds no logic; everything it shows is declared in XAML.
        /// </summary>
        public LogoWhite()
        {
            InitializeComponent();
        }
    }
}
