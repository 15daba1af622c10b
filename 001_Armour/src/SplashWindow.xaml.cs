using System.Windows;
using System.Windows.Controls;

namespace Armour
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        // ****************** EMPTY CONSTRUCTOR ******************
        public SplashWindow()
        {
            // Loads the markup in SplashWindow.xaml; without it the window shows no content or
            // properties.
            InitializeComponent();
        }
    }
}
