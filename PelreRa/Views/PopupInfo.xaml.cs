/*
 * Shows a popup page whose web view loads the given address, and sends a "closed" message through
 * MessagingCenter when the background outside it is tapped.
 */
using PelreRa.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupInfo : PopupPage
    {
        public PopupInfo(string url)
        {
            InitializeComponent();
            // InitializeComponent must run first so webInfo exists; the string converts implicitly
            // to a URL web source.
            webInfo.Source = url;
        }

        protected override bool OnBackgroundClicked()
        {
            // Subscribers receive this page as sender before the base class handles the background
            // tap.
            MessagingCenter.Send(this, "closed");
            return base.OnBackgroundClicked();
        }
    }
}
