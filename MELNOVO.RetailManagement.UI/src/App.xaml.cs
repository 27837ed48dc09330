/*
 * Builds the app's one window: MainPage inside a NavigationPage with its bar hidden, under a
 * custom title bar whose reload button asks the page to reload its web view.
 */
namespace MELNOVO.RetailManagement.UI;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var mainPage = new MainPage();
        // Hides the navigation bar so only the custom TitleBar shows above the page.
        NavigationPage.SetHasNavigationBar(mainPage, false);

        var window = new Window(new NavigationPage(mainPage))
        {
            Title = "ShopBook by Example Software"
        };

        var reloadButton = new Button
        {
            Text = "⟳",
            FontSize = 20,
            BackgroundColor = Colors.Transparent,
            TextColor = Color.FromArgb("#444444"),
            Padding = new Thickness(10, 4),
            BorderWidth = 0,
            WidthRequest = 56,
            HeightRequest = 40
        };
        // Runs the reload on the UI thread; it does nothing while the platform web view is not
        // ready.
        reloadButton.Clicked += (_, _) => MainThread.BeginInvokeOnMainThread(mainPage.ReloadWebView);

        window.TitleBar = new TitleBar
        {
            Title = "ShopBook by Example Software",
            BackgroundColor = Colors.White,
            ForegroundColor = Color.FromArgb("#1a1a1a"),
            TrailingContent = reloadButton
        };

        return window;
    }
}
