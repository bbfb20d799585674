/*
 * Code-behind for a loading spinner that thins the ellipse stroke to 1 when the control is under
 * 30 units wide at canvas load; an unset Width is NaN, so the XAML thickness stays.
 */
using System.Windows;
using System.Windows.Controls;

namespace elletor.core.Components
{
    /// <summary>
    /// Interaction logic for loadingspinner.xaml
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        public LoadingSpinner()
        {
            InitializeComponent();
        }

        private void CanvasLoaded(object sender, RoutedEventArgs e)
        {
            if(this.Width < 30)
            {
                ellipse.StrokeThickness = 1;
            }

        }
    }
}
