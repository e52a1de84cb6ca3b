/*
 * Page whose content comes from its XAML alone, with no added logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace readit
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
