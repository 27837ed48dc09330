/*
 * WinUI application entry that loads its XAML resources and hands MAUI startup to MauiProgram.
 */
using Microsoft.UI.Dispatching;
using Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

namespace MELNOVO.RetailManagement.UI.WinUI;

public partial class App : MauiWinUIApplication
{
    public App()
    {
        this.InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
