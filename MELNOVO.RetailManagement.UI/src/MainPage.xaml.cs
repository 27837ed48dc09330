/*
 * Puts blazorWebView in a Grid as the page's only content and passes reload requests to the
 * Windows helper.
 */
namespace MELNOVO.RetailManagement.UI;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();

        var grid = new Grid();
        grid.Children.Add(blazorWebView);
        Content = grid;
    }

    public void ReloadWebView()
    {
        MainPageWebViewReload.WindowsReload(blazorWebView);
    }
}
