using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTec.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinPage : ContentPage
    {
    }
}
