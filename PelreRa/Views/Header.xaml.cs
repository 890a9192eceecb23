/*
 * Header view whose layout comes from XAML, compiled at build time.
 */
using PelreRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelreRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Header : ContentView
    {
        public Header()
        {
            // Builds the XAML-defined content; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
