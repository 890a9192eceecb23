/*
 * Exposes one background image for a popup, taken once at construction from the top-menu theme
 * configuration's static info background.
 */
using PelreRa.Classes.Themes;

namespace PelreRa.ViewModels
{
    public class PopupViewModel:BaseViewModel
    {
        private Xamarin.Forms.ImageSource background;
        public Xamarin.Forms.ImageSource Background
        {
            get { return background; }
            set { SetProperty(ref background, value); }
        }
        public PopupViewModel()
        {
            Background = TopMenuThemeConf.SfondoInfo;
        }
    }
}
