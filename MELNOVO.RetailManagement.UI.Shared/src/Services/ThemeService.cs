using Blazored.LocalStorage;
using MudBlazor;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// Holds the current MudBlazor theme and, when storage is given, remembers the chosen kind under
/// "ui.theme". It starts on the white theme.
/// </summary>
public class ThemeService
{
    private MudTheme _currentTheme;
    /// <summary>
    /// Optional, so the service works without storage; then nothing is saved or loaded.
    /// </summary>
    private readonly ILocalStorageService? _localStorage;
    private const string ThemeStorageKey = "ui.theme";

    public event Action? OnThemeChanged;

    public ThemeService(ILocalStorageService? localStorage = null)
    {
        _localStorage = localStorage;
        _currentTheme = BuildWhiteTheme();
    }

    public MudTheme CurrentTheme => _currentTheme;

    public void SetTheme(ThemeKind theme)
    {
        // Each call builds a fresh MudTheme, and unknown kinds fall back to white.
        _currentTheme = theme switch
        {
            ThemeKind.White => BuildWhiteTheme(),
            ThemeKind.Red => BuildRedTheme(),
            ThemeKind.Tertiary => BuildTertiaryTheme(),
            _ => BuildWhiteTheme()
        };
        // Listeners hear of the change first. The save task is not awaited, so SetTheme stays
        // synchronous.
        OnThemeChanged?.Invoke();
        SaveThemeAsync(theme);
    }

    public async Task LoadSavedThemeAsync()
    {
        if (_localStorage is null) return;
        var savedTheme = await _localStorage.GetItemAsStringAsync(ThemeStorageKey);
        // A missing or unrecognised value leaves the current theme. A numeric string that names no
        // ThemeKind still parses and falls to white in SetTheme.
        if (Enum.TryParse<ThemeKind>(savedTheme, out var theme))
        {
            // Going through SetTheme means loading also raises OnThemeChanged and writes the same
            // value back.
            SetTheme(theme);
        }
    }

    private async Task SaveThemeAsync(ThemeKind theme)
    {
        if (_localStorage is null) return;
        await _localStorage.SetItemAsStringAsync(ThemeStorageKey, theme.ToString());
    }

    /// <summary>
    /// Only the light palette is set, and all three builders use the same 6px radius.
    /// </summary>
    private static MudTheme BuildWhiteTheme()
    {
        return new MudTheme()
        {
            PaletteLight = new PaletteLight()
            {
                // Buttons (filled primary) — readable white text.
                PrimaryContrastText = Colors.Shades.White,
                // App bar / top bar — white bg with dark-gray text.
                AppbarBackground = "#ffffff",
                AppbarText = Colors.Gray.Darken3,
                // Navigation drawer — white bg, readable text/icons (not green).
                DrawerBackground = "#ffffff",
                DrawerText = Colors.Gray.Darken3,
                DrawerIcon = Colors.Gray.Darken2,
                // Page / surface colors.
                Background = "#F6F8F8",
                Surface = Colors.Shades.White,
                // Header Active Customers / Verified Accounts use Success — make it the green.
                Success = "#00B894",
                SuccessLighten = "#C8F5E8",
                SuccessContrastText = Colors.Shades.White,
                // Keep secondary green so any remaining Secondary usage stays green.
                Secondary = "#00B894",
            },
            LayoutProperties = new LayoutProperties()
            {
                DefaultBorderRadius = "6px"
            }
        };
    }
    /// <summary>
    /// Success is not set here, so it keeps MudBlazor's default.
    /// </summary>
    private static MudTheme BuildRedTheme()
    {
        return new MudTheme()
        {
            PaletteLight = new PaletteLight()
            {
                // Keep buttons readable: $secondary stays red for the icon-button hover background.
                // Use Tertiary (teal) as the filled-button color.
                PrimaryContrastText = Colors.Shades.White,               // white text on buttons

                Secondary = "#EA2831",                                    // icon-button hover background (red)
                Tertiary = Colors.Teal.Lighten2,                         // filled buttons (teal)

                AppbarBackground = "#ffffff",                             // white app bar
                AppbarText = Colors.Gray.Darken3,
                DrawerBackground = Colors.Shades.White,                    // white drawer
                DrawerText = Colors.Gray.Darken3,                         // keep drawer text readable
                DrawerIcon = Colors.Gray.Darken2,

                Background = "#F8F6F6",
                Surface = Colors.Shades.White
            },
            LayoutProperties = new LayoutProperties()
            {
                DefaultBorderRadius = "6px"
            }
        };
    }
    private static MudTheme BuildTertiaryTheme()
    {
        return new MudTheme()
        {
            PaletteLight = new PaletteLight()
            {
                PrimaryContrastText = Colors.Shades.White,                  // white text on buttons
                AppbarBackground = Colors.Teal.Darken1,                    // teal app bar, white text
                AppbarText = Colors.Shades.White,
                Secondary = Colors.Teal.Darken1,                       // icon-button hover background (teal)
                DrawerBackground = "#ffffff",                                 // white drawer
                DrawerText = Colors.Gray.Darken3,
                DrawerIcon = Colors.Gray.Darken2,
                Background = "#e8eff9",

                // Header "Active Customers" / "Verified Accounts" use Success — make it the green.
                Success = "#00B894",
                SuccessLighten = "#C8F5E8",
                SuccessContrastText = Colors.Shades.White,

                Surface = Colors.Shades.White,      // chips/dropdowns/cards
            },
            LayoutProperties = new LayoutProperties()
            {
                DefaultBorderRadius = "6px"
            }
        };
    }
}
