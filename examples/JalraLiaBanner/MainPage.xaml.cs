/*
 * Builds the page from its XAML; the constructor does nothing else.
 */
using Microsoft.Phone.Controls;

namespace JalraLiaBanner
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
