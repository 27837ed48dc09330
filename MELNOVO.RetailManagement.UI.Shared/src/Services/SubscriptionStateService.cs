namespace MELNOVO.RetailManagement.UI.Shared.Services;

/// <summary>
/// App-wide subscription signals: warnings, trial expiry, plan changes and the
/// owner's enabled modules.
/// </summary>
public class SubscriptionStateService
{
    /// <summary>Raised with a human message when the state changes for the worse.</summary>
    public event Action<string>? OnWarning;   // trial about to expire / blocked
    public event Action? OnExpired;  // trial over / hard wall
    public event Action? OnPlanChanged;   // subscription/modules changed in-process (activated/upgraded)

    /// <summary>The owner's current module codes; null until they are loaded.</summary>
    private HashSet<string>? _modules;
    /// <summary>
    /// Latches RaiseExpired so OnExpired fires once until ResetExpired clears it.
    /// </summary>
    private bool _expiredRaised;

    public void RaiseWarning(string message) => OnWarning?.Invoke(message);

    public void RaiseExpired()
    {
        if (_expiredRaised)
        {
            return;                 // raised once until reset
        }
        _expiredRaised = true;
        OnExpired?.Invoke();
    }

    /// <summary>Clear the expired state after the owner upgrades, so it can be raised again if it lapses.</summary>
    public void ResetExpired()
    {
        _expiredRaised = false;
        OnExpiredCleared?.Invoke();
    }

    public event Action? OnExpiredCleared;

    /// <summary>Fired after the owner activates/upgrades.</summary>
    public void RaisePlanChanged() => OnPlanChanged?.Invoke();

    public bool HasLoadedModules => _modules != null;

    /// <summary>Load the owner's enabled module codes.</summary>
    public void SetModules(IEnumerable<string>? modules)
    {
        // The ordinal comparer makes module codes case-sensitive. A null list loads as empty,
        // which then denies every named module.
        _modules = new HashSet<string>(modules ?? Enumerable.Empty<string>(), StringComparer.Ordinal);
        OnModulesChanged?.Invoke();
    }

    /// <summary>Whether feature/module `module` is available to the owner.</summary>
    public bool HasModule(string? module)
    {
        // Before SetModules runs, every module counts as available, so gating starts only once a
        // list is loaded.
        if (_modules == null || string.IsNullOrWhiteSpace(module))   // nothing loaded or no module asked for
        {
            return true;
        }
        return _modules.Contains(module);
    }

    /// <summary>Raised when the owner's module list is loaded or changes.</summary>
    public event Action? OnModulesChanged;
}
