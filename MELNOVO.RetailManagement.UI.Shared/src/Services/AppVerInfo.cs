/*
 * Reports the version of the assembly containing this class, or an empty string when it has none.
 */
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using System.Reflection;

namespace MELNOVO.RetailManagement.UI.Shared.Services;

public class AppVerInfo : IAppInfo
{
    public string VersionString => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "";
}
