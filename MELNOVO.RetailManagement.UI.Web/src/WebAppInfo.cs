using System.Reflection;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Web;

/// <summary>
/// The version of the browser host's own assembly.
/// </summary>
public sealed class WebAppInfo : IAppInfo
{
    public string VersionString { get; } =
        typeof(WebAppInfo).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
}
