/*
 * Builds a printer-selection dialog whose state is filled by OnInitializedAsync from the saved
 * selection and the paired Bluetooth list. The user then either picks a paired printer or types or
 * scans a network address. EffectiveDevice decides which one counts, and both TestPrint and
 * Confirm act on its answer. Confirm saves the choice and closes the dialog with it, but stays
 * open if saving throws.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Printing;

namespace MELNOVO.RetailManagement.UI.Shared.Components.Printing;

/// <summary>
/// Reusable "Select printer" dialog: paired Bluetooth ESC/POS printers and Wi-Fi / LAN network
/// printers, with a layout-only receipt preview and Test Print / Print / Cancel buttons. The
/// confirmed choice is persisted via <see cref="IReceiptPrinter.SaveSelectionAsync"/>.
/// </summary>
public partial class PrinterPickerDialog : BaseComponent
{
    [CascadingParameter] public IMudDialogInstance MudDialog { get; set; } = null!;
    [Parameter] public PaperWidth? PreferredWidth { get; set; }
    [Parameter] public ReceiptDocument? PreviewDocument { get; set; }
    [Inject] private IReceiptPrinter ReceiptPrinter { get; set; } = null!;

    private List<PrinterDevice> _printers = [];
    private bool _isLoading = true;
    private string? _selectedAddress;
    private PaperWidth _width;
    private bool _busy;

    private string _networkIp = string.Empty;
    private int _networkPort = 9100;
    private List<PrinterDevice> _networkFound = [];
    private bool _scanning;
    private readonly string _uid = Guid.NewGuid().ToString("N")[..8]; // unique radio-group/id prefix

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var saved = await ReceiptPrinter.GetSavedSelectionAsync();
            // Width precedence is the parameter, then the saved width, then 58 mm; with no
            // parameter and a saved 80 mm selection, 80 mm is used.
            _width = PreferredWidth ?? saved?.Width ?? PaperWidth.Mm58;

            var paired = await ReceiptPrinter.GetPairedPrintersAsync();
            _printers = paired?.ToList() ?? [];
            // The saved address is kept only if it is in the paired list. Otherwise the first
            // paired printer is chosen, or null when none are paired.
            _selectedAddress = _printers.Any(p => p.Address == saved?.Address)
                ? saved!.Address
                : _printers.FirstOrDefault()?.Address;

            // Pre-fill the Wi-Fi tab from a saved network printer so revisiting keeps its IP.
            if (saved is not null && saved.ToDevice().IsNetwork)
            {
                var (ip, port) = saved.ToDevice().ParseNetwork();
                _networkIp = ip;
                _networkPort = port;
            }
        }
        catch (Exception ex) { ShowError(ex.Message, 2500); }
        finally { _isLoading = false; }
    }

    /// <summary>The entered Wi-Fi printer if an IP is typed (takes precedence), else the picked Bluetooth one.</summary>
    private PrinterDevice? EffectiveDevice()
    {
        if (!string.IsNullOrWhiteSpace(_networkIp))
        {
            // Ports outside 1 to 65535 fall back to 9100, so an entry of 0 or 70000 becomes 9100.
            var port = _networkPort is > 0 and <= 65535 ? _networkPort : 9100;
            return PrinterDevice.Network(_networkIp.Trim(), port);
        }
        return _printers.FirstOrDefault(p => p.Address == _selectedAddress);
    }

    private async Task ScanNetwork()
    {
        _scanning = true;
        // Cleared before the await so earlier results disappear while a new scan runs.
        _networkFound = [];
        try
        {
            _networkFound = (await ReceiptPrinter.ScanNetworkPrintersAsync())?.ToList() ?? [];
            // A single result is applied at once. With several results, the user applies one
            // through UseFound.
            if (_networkFound.Count == 0) ShowInfo("No network printers found on this Wi-Fi.", 1500);
            else if (_networkFound.Count == 1) UseFound(_networkFound[0]);
        }
        catch (Exception ex) { ShowError(ex.Message, 2500); }
        finally { _scanning = false; }
    }

    private void UseFound(PrinterDevice device)
    {
        var (ip, port) = device.ParseNetwork();
        _networkIp = ip;
        _networkPort = port;
    }

    private async Task TestPrint()
    {
        var device = EffectiveDevice();
        // With no typed IP and no matching paired printer, nothing is printed and no message is
        // shown.
        if (device is null) return;
        _busy = true;
        try { await ReceiptPrinter.PrintTestPageAsync(device, _width); ShowSuccess("Test page sent to printer.", 1500); }
        catch (Exception ex) { ShowError(ex.Message, 2500); }
        finally { _busy = false; }
    }

    private async Task Confirm()
    {
        var device = EffectiveDevice();
        if (device is null) return;
        try { await ReceiptPrinter.SaveSelectionAsync(device, _width); }
        catch (Exception ex) { ShowError(ex.Message, 2500); return; }
        // The dialog result carries the same device and width that were just saved.
        MudDialog.Close(DialogResult.Ok(new SavedPrinterSelection(device.Name, device.Address, _width)));
    }

    private void Cancel() => MudDialog.Cancel();
}
