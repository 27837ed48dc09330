/*
 * Immutable record describing an app update; Version and DownloadUrl start empty, while
 * ReleaseNotes and LocalFilePath start null.
 */
namespace MELNOVO.RetailManagement.UI.Shared.Services;

public sealed record AppUpdateInfo
{
    public string Version { get; init; } = string.Empty;
    public UpdateType Type { get; init; }
    public string ReleaseNotes { get; init; }
    public string DownloadUrl { get; init; } = string.Empty;

    public string LocalFilePath { get; init; }

    public bool IsDownloaded { get; init; }
}
