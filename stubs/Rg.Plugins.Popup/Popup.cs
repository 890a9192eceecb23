// Stand-in for the Rg.Plugins.Popup package, which NuGet does not serve here. Popup pages are kept
// on one stack that the phone (stubs/Host) shows above the main page; a tap on the background
// asks the top page through OnBackgroundClicked and removes it when the page agrees.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// How a popup scales in and out; the phone stand-in shows popups without animating them.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }

        /// <summary>
        /// True closes the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }

        /// <summary>
        /// Called by the phone when the user taps outside the popup's content.
        /// </summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        public Task PushAsync(PopupPage page)
        {
            _stack.Add(page);
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page)
        {
            _stack.Remove(page);
            return Task.CompletedTask;
        }
    }
}
