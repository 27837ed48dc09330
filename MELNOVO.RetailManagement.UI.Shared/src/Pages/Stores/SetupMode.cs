namespace MELNOVO.RetailManagement.UI.Shared.Pages.Stores;

/// <summary>
/// Controls whether StorePage behaves as the onboarding wizard (first-time setup)
/// or as a plain profile editor (post-setup editing).
/// </summary>
public enum SetupMode
{
    /// <summary>Default. First-time setup wizard.</summary>
    Onboarding,

    /// <summary>Pure edit mode.</summary>
    Edit,
}
