/*
 * Shows compiled XAML bound to a SkinViewModel built from the given main page, and keeps both the
 * page and the model in fields.
 */
using PelreRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SkinView : ContentView
    {
        readonly SkinViewModel _viewModel;
        readonly Pages.MainPageApp _mainRef;

        public SkinView(Pages.MainPageApp mainRef)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the elements built from the XAML already exist and
            // take this context.
            BindingContext = _viewModel = new SkinViewModel(mainRef);
            _mainRef = mainRef;
        }
    }
}
