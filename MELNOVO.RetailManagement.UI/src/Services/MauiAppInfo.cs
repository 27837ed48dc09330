using Microsoft.Maui.ApplicationModel;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Services
{
    /// <summary>
    /// MAUI-backed implementation of <see cref="IAppInfo"/>, so Shared services
    /// can read the installed version without referencing the MAUI SDK directly.
    /// </summary>
    internal sealed class MauiAppInfo : Shared.Interfaces.IAppInfo
    {
        public string VersionString => AppInfo.Current.VersionString;
    }
}
