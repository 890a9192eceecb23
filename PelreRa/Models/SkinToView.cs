using System.Windows.Input;
using PelreRa.ViewModels;
using Xamarin.Forms;

namespace PelreRa.Models
{
    /// <summary>
    /// One row of the skin list; ButtonText changes while the row is shown.
    /// </summary>
    public class SkinToView : BaseViewModel
    {
        public string Nome { get; set; }
        public string Codice { get; set; }
        public Color ButtonBackgroundColor { get; set; }
        public ICommand ButtonCommand { get; set; }

        string buttonText;
        public string ButtonText
        {
            get { return buttonText; }
            set { SetProperty(ref buttonText, value); }
        }
    }
}
