/*
 * Returns device details from MAUI DeviceInfo as strings: the idiom name, and the platform name
 * joined to the OS version with ' - '.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using MELNOVO.RetailManagement.UI.Shared.Services;

namespace MELNOVO.RetailManagement.UI.Services
{
    public class FormFactor : IFormFactor
    {
        public string GetFormFactor()
        {
            return DeviceInfo.Idiom.ToString();
        }

        public string GetPlatform()
        {
            return DeviceInfo.Platform.ToString() + " - " + DeviceInfo.VersionString;
        }
    }
}
