using Xamarin.Forms;

namespace PelreRa.Classes.CustomControls
{
    /// <summary>
    /// The slider of SliderView; the phone draws it with the theme's thumb image.
    /// </summary>
    public class CustomSlider : Slider
    {
    }
}
