using System.Windows;
using System.Windows.Controls;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for Logo.xaml
    /// </summary>
    public partial class Logo : UserControl
    {
        /// <summary>
        /// Holds no logic; everything it shows is declared in XAML.
        /// </summary>
        public Logo()
        {
            InitializeComponent();
        }
    }
}
