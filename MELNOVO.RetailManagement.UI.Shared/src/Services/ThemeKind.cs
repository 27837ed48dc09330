namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// The three app themes.
/// </summary>
public enum ThemeKind
{
    /// <summary>Neutral light palette.</summary>
    White,

    /// <summary>Red palette.</summary>
    Red,

    /// <summary>Tertiary palette.</summary>
    Tertiary,
}
