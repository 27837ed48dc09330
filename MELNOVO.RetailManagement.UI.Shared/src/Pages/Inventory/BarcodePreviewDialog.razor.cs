/*
 * A MudBlazor dialog previews barcode labels for a list of inventory items and prints them. It
 * copies the item list and options in OnInitializedAsync and looks up the store name used for the
 * company placeholder. After the first render, JsBarcode draws a CODE128 SVG into an empty svg
 * element inside each preview card. Printing then goes one of three ways: a Bluetooth thermal
 * printer, the platform's native HTML print service, or a browser print window. The native and
 * browser paths read back the SVGs the preview drew, so the preview must render before Print can
 * include barcode images.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Components.Printing;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Printing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Inventory
{
    /// <summary>
    /// The component builds its markup in code rather than with Razor. Every select and input
    /// writes straight into the shared _options object, and the preview and print paths read that
    /// object again each time they run.
    /// </summary>
    public class BarcodePreviewDialog : BaseComponent
    {
        // True when the dialog runs in a narrow (mobile) browser, where label printing
        // is unreliable and a hint is shown.
        private bool _isMobileWeb;

        /// <summary>
        /// The tokens offered in each text select. The strings must match the ones GetPreviewText
        /// replaces, or a chosen token would appear literally on the label.
        /// </summary>
        private static readonly string[] Placeholders = { "<Company Name>", "<Item Name>", "<Sale Price>" };

        [CascadingParameter] public IMudDialogInstance? MudDialog { get; set; }
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private IReceiptPrinter ReceiptPrinter { get; set; } = default!;
        [Inject] private IPrintService PrintService { get; set; } = default!;
        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Parameter] public List<BarcodeItem> BarcodeItems { get; set; } = new();
        /// <summary>
        /// When this is null, OnInitializedAsync falls back to a fresh options object with one
        /// label per item. Otherwise the caller's instance is edited in place.
        /// </summary>
        [Parameter] public BarcodeOptions? InitialOptions { get; set; }

        /// <summary>
        /// The dialog works on this copy of the BarcodeItems parameter. It is assigned once in
        /// OnInitializedAsync, so later changes to the parameter are not picked up.
        /// </summary>
        private List<BarcodeItem> _barcodeItems = new();
        private BarcodeOptions _options = new();
        /// <summary>
        /// The value substituted for &lt;Company Name&gt;. It keeps "Store" unless
        /// LoadStoreNameAsync finds a non-blank store name.
        /// </summary>
        private string _storeName = "Store";

        // ──────────────────────────────────────────────────────────────
        // Layout
        // ──────────────────────────────────────────────────────────────
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog's title, body and action buttons are passed as RenderFragment attributes,
            // so MudDialog calls back into BuildDialogContent and BuildDialogActions whenever it
            // renders.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "MaxWidth", "MaxWidth.Large");
            builder.AddComponentParameter(2, "FullWidth", "true");
            builder.AddAttribute(3, "TitleContent", (RenderFragment)(title =>
                title.AddMarkupContent(0, "<span class=\"fw-semibold\" style=\"font-size:1rem;\">Barcode Preview &amp; Print</span>")));
            builder.AddAttribute(4, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(5, "DialogActions", (RenderFragment)BuildDialogActions);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the optional mobile hint, then the settings row (three text selects, printer,
        /// size and label count), then one preview card per item. Sequence numbers are literal
        /// constants so the Blazor diff can match elements across renders.
        /// </summary>
        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            // Set in OnAfterRenderAsync after the viewport width is measured, so the hint appears
            // only on the render that follows the first one.
            if (_isMobileWeb)
            {
                builder.AddMarkupContent(0, "<div class=\"alert alert-info py-1 px-2 small mb-2\" role=\"alert\">" +
                    "🖨\uFE0F Label printing isn't reliable in a mobile browser (it may print the whole page). Use the " +
                    "<strong>ValleRia mobile app</strong> (prints to a Bluetooth thermal printer), or the " +
                    "<strong>desktop app</strong> or a <strong>desktop browser</strong>.</div>");
            }

            // Settings
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "border rounded px-2 py-2 mb-3");
            builder.AddMarkupContent(3, "<div class=\"fw-medium small mb-2\">Settings</div>");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row g-2");

            // Each call gets one outer sequence number (6, 7, 8). BuildPlaceholderSelect opens a
            // region, so its inner numbers from 0 to 12 do not clash with those used here.
            BuildPlaceholderSelect(builder, 6, "Header", _options.Header, OnHeaderChanged);
            BuildPlaceholderSelect(builder, 7, "Line 1 (bigger)", _options.Line1, OnLine1Changed);
            BuildPlaceholderSelect(builder, 8, "Line 2", _options.Line2, OnLine2Changed);

            // Printer
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-12 col-sm-6 col-md-4");
            builder.AddMarkupContent(11, "<label class=\"form-label form-label-sm\">Printer</label>");
            builder.OpenElement(12, "select");
            builder.AddAttribute(13, "class", "form-select");
            builder.AddAttribute(14, "value", _options.Printer);
            // A null change value falls back to "RegularPrinter", which keeps _options.Printer at
            // one of the two strings that the print code compares against.
            builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => OnPrinterChanged(e.Value?.ToString() ?? "RegularPrinter")));
            builder.OpenElement(16, "option");
            builder.AddAttribute(17, "value", "RegularPrinter");
            builder.AddContent(18, "Regular Printer");
            builder.CloseElement();
            builder.OpenElement(19, "option");
            builder.AddAttribute(20, "value", "ThermalPrinter");
            // The option value stays "ThermalPrinter" in both cases. Only the label changes to
            // show whether Bluetooth printing is available on this device.
            builder.AddContent(21, ReceiptPrinter.IsSupported ? "Thermal Printer (Bluetooth)" : "Thermal Printer");
            builder.CloseElement();
            builder.CloseElement();
            // The hint appears only when the Bluetooth path in PrintBarcodes will actually run,
            // because the condition is the same one PrintBarcodes uses.
            if (ReceiptPrinter.IsSupported && _options.Printer == "ThermalPrinter")
            {
                builder.AddMarkupContent(22, "<small class=\"text-muted d-block mt-1\">Prints to a paired Bluetooth thermal printer — you'll pick it on Print.</small>");
            }
            builder.CloseElement();

            // Size
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-12 col-sm-6 col-md-4");
            builder.AddMarkupContent(25, "<label class=\"form-label form-label-sm\">Size</label>");
            builder.OpenElement(26, "select");
            builder.AddAttribute(27, "class", "form-select");
            // The option values use "*" while the visible text uses "×". GetLabelDimensions
            // switches on the value strings, so the values here and the switch cases must stay
            // identical.
            builder.AddAttribute(28, "value", _options.Size);
            builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => OnSizeChanged(e.Value?.ToString() ?? "65 Labels (38 * 21mm)")));
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", "65 Labels (38 * 21mm)");
            builder.AddMarkupContent(32, "65 Labels (38 × 21mm)");
            builder.CloseElement();
            builder.OpenElement(33, "option");
            builder.AddAttribute(34, "value", "40 Labels (50 * 30mm)");
            builder.AddMarkupContent(35, "40 Labels (50 × 30mm)");
            builder.CloseElement();
            builder.OpenElement(36, "option");
            builder.AddAttribute(37, "value", "30 Labels (63 * 38mm)");
            builder.AddMarkupContent(38, "30 Labels (63 × 38mm)");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Number of labels
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "col-12 col-sm-6 col-md-4");
            builder.AddMarkupContent(41, "<label class=\"form-label form-label-sm\">No. of Labels</label>");
            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "type", "number");
            builder.AddAttribute(44, "class", "form-control");
            builder.AddAttribute(45, "min", "1");
            builder.AddAttribute(46, "max", "1000");
            // The min and max attributes only guide the browser control. The real clamp to 1..1000
            // happens in OnNumberOfLabelsChanged.
            builder.AddAttribute(47, "value", _options.NumberOfLabels);
            // Text that is not a number, or an emptied field, parses to 1. For example, "abc"
            // becomes 1, while "0" parses and is raised to 1 by the clamp.
            builder.AddAttribute(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => OnNumberOfLabelsChanged(int.TryParse(e.Value?.ToString(), out var count) ? count : 1)));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Preview
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "border rounded px-2 py-2");
            builder.AddMarkupContent(51, "<div class=\"fw-medium small mb-2\">Preview <span class=\"text-muted fw-normal\">(screen preview — print output fits exact label size)</span></div>");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "style", "display: flex; flex-wrap: wrap; gap: 8px; align-items: flex-start;");
            // Items carry no @key, so on a re-render the diff matches preview cards by position in
            // the list.
            foreach (var item in _barcodeItems)
            {
                // Dashes and spaces are stripped so the element id and the encoded value agree
                // with what GenerateBarcodePreviews and PrintBarcodes compute. For example, "AB-12
                // 3" becomes "AB123".
                var cleanBarcode = item.ItemCode.Replace("-", "").Replace(" ", "").Trim();

                builder.OpenElement(54, "div");
                // Preview cards have a fixed width of 200px whatever label size is chosen. Only
                // the printed output uses the real millimetre dimensions.
                builder.AddAttribute(55, "style", GetPreviewLabelStyle());
                if (!string.IsNullOrWhiteSpace(_options.Header))
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "style", "font-size: 11px; font-weight: 600; margin-bottom: 3px; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;");
                    builder.AddContent(58, GetPreviewText(_options.Header, item.ItemName, item.SalePrice));
                    builder.CloseElement();
                }
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "style", "display: flex; justify-content: center; margin: 2px 0;");
                builder.OpenElement(61, "svg");
                // This empty svg is the target JsBarcode fills after render. Its id is rebuilt
                // with the same formula in GenerateBarcodePreviews and PrintBarcodes. Items whose
                // cleaned codes are equal share one id, and getElementById returns only the first
                // of them.
                builder.AddAttribute(62, "id", "barcode-preview-" + cleanBarcode.Replace("-", "_").Replace(" ", "_"));
                builder.CloseElement();
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(_options.Line1))
                {
                    builder.OpenElement(63, "div");
                    builder.AddAttribute(64, "style", "font-size: 13px; font-weight: 700; margin: 2px 0; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;");
                    builder.AddContent(65, GetPreviewText(_options.Line1, item.ItemName, item.SalePrice));
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(_options.Line2))
                {
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "style", "font-size: 10px; color: #555; white-space: nowrap; overflow: hidden; text-overflow: ellipsis;");
                    builder.AddContent(68, GetPreviewText(_options.Line2, item.ItemName, item.SalePrice));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Select offering "-- None --" plus the text placeholders.
        private void BuildPlaceholderSelect(RenderTreeBuilder builder, int sequence, string label, string value, Func<string, Task> onChanged)
        {
            // The region gives the select its own sequence-number space, so the same inner numbers
            // can be reused on every call.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-sm-6 col-md-4");
            builder.AddMarkupContent(2, $"<label class=\"form-label form-label-sm\">{label}</label>");
            builder.OpenElement(3, "select");
            builder.AddAttribute(4, "class", "form-select");
            builder.AddAttribute(5, "value", value);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => onChanged(e.Value?.ToString() ?? string.Empty)));
            builder.OpenElement(7, "option");
            // An attribute with no value renders as an empty value, so choosing "-- None --"
            // reports an empty string and that line is hidden from the preview and print.
            builder.AddAttribute(8, "value");
            builder.AddContent(9, "-- None --");
            builder.CloseElement();
            foreach (var placeholder in Placeholders)
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "value", placeholder);
                builder.AddContent(12, placeholder);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildDialogActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn btn-outline-secondary btn-sm");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(4, "Close");
            builder.CloseElement();

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "btn btn-primary btn-sm d-flex align-items-center gap-1");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintBarcodes));
            // The disabled state and spinner follow IsBusy from the base component. PrintBarcodes
            // itself does not change it.
            builder.AddAttribute(9, "disabled", IsBusy);
            if (IsBusy)
            {
                builder.AddMarkupContent(10, "<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
            }
            else
            {
                builder.AddMarkupContent(11, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;\">print</span>");
            }
            builder.AddMarkupContent(12, "<span>Print</span>");
            builder.CloseElement();
        }

        // ──────────────────────────────────────────────────────────────
        // Lifecycle
        // ──────────────────────────────────────────────────────────────
        protected override async Task OnInitializedAsync()
        {
            // The list reference is shared with the caller, not duplicated.
            _barcodeItems = BarcodeItems;
            // The store name is loaded before the first render finishes initialising, so <Company
            // Name> resolves to the real name as soon as the load succeeds.
            _options = InitialOptions ?? new BarcodeOptions { NumberOfLabels = 1 };
            await LoadStoreNameAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // The viewport check runs only in a browser host and only once. A width of 0 or less
            // is not treated as mobile, so a failed or empty measurement leaves the hint off.
            if (firstRender && OperatingSystem.IsBrowser())
            {
                var width = await InvokeJsSafeAsync<int>("appShell.getViewportWidth");
                // 960 pixels is the mobile cut-off. For example, a width of 412 sets the flag and
                // triggers another render, while 1280 does not.
                if (width > 0 && width < 960)
                {
                    _isMobileWeb = true;
                    StateHasChanged();
                }
            }

            // Barcodes are drawn only after the first render, because the svg targets must exist
            // in the DOM before JsBarcode can find them.
            if (firstRender && _barcodeItems.Any())
                await GenerateBarcodePreviews();
        }

        // ──────────────────────────────────────────────────────────────
        // UI event handlers
        // ──────────────────────────────────────────────────────────────
        private async Task OnHeaderChanged(string value)
        {
            _options.Header = value ?? string.Empty;
            StateHasChanged();
        }

        private async Task OnLine1Changed(string value)
        {
            _options.Line1 = value ?? string.Empty;
            StateHasChanged();
        }

        private async Task OnLine2Changed(string value)
        {
            _options.Line2 = value ?? string.Empty;
            StateHasChanged();
        }

        private async Task OnPrinterChanged(string value)
        {
            _options.Printer = value ?? "RegularPrinter";
            StateHasChanged();
        }

        private async Task OnSizeChanged(string value)
        {
            _options.Size = value ?? "65 Labels (38 * 21mm)";
            StateHasChanged();
        }

        private async Task OnNumberOfLabelsChanged(int value)
        {
            // Clamps to 1..1000. For example, 0 becomes 1, 5000 becomes 1000 and 25 stays 25.
            _options.NumberOfLabels = Math.Max(1, Math.Min(1000, value));
            StateHasChanged();
        }

        // Resolve text with placeholders
        private string GetPreviewText(string text, string itemName, decimal salePrice)
        {
            // Blank text gives an empty string. Otherwise each token is replaced in turn: company
            // name first, then item name, then the formatted sale price. Any other text passes
            // through unchanged.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            return text
                .Replace("<Company Name>", GetCompanyDisplayName())
                .Replace("<Item Name>", itemName)
                .Replace("<Sale Price>", FormatAmount(salePrice));
        }

        // ──────────────────────────────────────────────────────────────
        // Load store name for <Company Name> placeholder
        // ──────────────────────────────────────────────────────────────
        private async Task LoadStoreNameAsync()
        {
            try
            {
                // AuthStateTask comes from the base component. The store id is read from the
                // "StoreId" claim of the signed-in user.
                var user = await AuthStateTask;
                var storeIdClaim = user.User?.FindFirst("StoreId")?.Value;
                // A missing or non-GUID claim returns early and leaves _storeName at its default.
                if (!Guid.TryParse(storeIdClaim, out var storeId)) return;

                // The name is used only when the call reports success and the returned StoreName
                // is not blank. It is trimmed before it is stored.
                var response = await ApiService.GetAsync<ResponseModel<GetStore>>($"api/store/ViewStoreDetail/{storeId}");
                if (response?.IsSuccess == true && !string.IsNullOrWhiteSpace(response.Data?.StoreName))
                    _storeName = response.Data.StoreName.Trim();
            }
            catch { /* fallback below */ }

            // Guards the fallback both after a swallowed exception and after a call that left the
            // field blank.
            if (string.IsNullOrWhiteSpace(_storeName))
                _storeName = "Store";
        }

        /// <summary>
        /// Falls back to "Store" again at read time, so a blank name never reaches a label.
        /// </summary>
        private string GetCompanyDisplayName() => string.IsNullOrWhiteSpace(_storeName) ? "Store" : _storeName;

        // ──────────────────────────────────────────────────────────────
        // Size dimensions (mm)
        // ──────────────────────────────────────────────────────────────
        private (decimal Width, decimal Height) GetLabelDimensions()
        {
            // Any size string that does not match exactly, including the default, maps to 38 × 21
            // mm.
            return _options.Size switch
            {
                "40 Labels (50 * 30mm)" => (50m, 30m),
                "30 Labels (63 * 38mm)" => (63m, 38m),
                _ => (38m, 21m), // 65 Labels (38 * 21mm) default
            };
        }

        // Inline style of a screen-preview label (fixed width, independent of label size)
        private string GetPreviewLabelStyle()
        {
            return "display: inline-flex; flex-direction: column; align-items: center; justify-content: center; " +
                "text-align: center; border: 1px dashed #aaa; border-radius: 3px; background: #fff; " +
                "padding: 6px 8px; width: 200px; box-sizing: border-box; box-shadow: 0 1px 3px rgba(0,0,0,0.08);";
        }

        // ──────────────────────────────────────────────────────────────
        // Generate barcode previews using JsBarcode
        // ──────────────────────────────────────────────────────────────
        private async Task GenerateBarcodePreviews()
        {
            // Each item gets its own JavaScript call inside its own try block, so a failure on one
            // barcode leaves the rest of the previews drawing.
            foreach (var item in _barcodeItems)
            {
                try
                {
                    var cleanBarcode = item.ItemCode.Replace("-", "").Replace(" ", "").Trim();
                    var elementId = $"barcode-preview-{cleanBarcode.Replace("-", "_").Replace(" ", "_")}";
                    // JSON serialisation turns the id and the barcode into quoted JavaScript
                    // string literals, with any embedded quotes escaped, before they are inserted
                    // into the script text.
                    var elementIdJs = JsonSerializer.Serialize(elementId);
                    var barcodeJs = JsonSerializer.Serialize(cleanBarcode);

                    // The script does nothing if JsBarcode is not loaded or the svg is missing. It
                    // clears the svg before drawing so a repeat call does not stack barcodes.
                    await InvokeJsSafeAsync("eval", $@"
                    (function() {{
                        if (typeof JsBarcode !== 'undefined') {{
                            var el = document.getElementById({elementIdJs});
                            if (el) {{
                                el.innerHTML = '';
                                JsBarcode(el, {barcodeJs}, {{
                                    format: 'CODE128',
                                    width: 1.2,
                                    height: 28,
                                    displayValue: true,
                                    fontSize: 10,
                                    margin: 2,
                                    textMargin: 2
                                }});
                            }}
                        }}
                    }})();
                ");
                }
                catch { /* preview generation failure is non-critical */ }
            }
        }

        // ──────────────────────────────────────────────────────────────
        // Print — read the rendered SVGs from the screen preview, then hand the
        // label sheet to the thermal, native or browser print path.
        // ──────────────────────────────────────────────────────────────
        private async Task PrintBarcodes()
        {
            // An empty item list stops here with an error toast before any printer is contacted.
            if (!_barcodeItems.Any())
            {
                ShowError("No barcodes to print", 2500);
                return;
            }

            // ThermalPrinter on a device with Bluetooth printing handles the job here;
            // when it doesn't, regular printing below takes over.
            if (ReceiptPrinter.IsSupported && _options.Printer == "ThermalPrinter")
            {
                // A true result means the Bluetooth attempt either finished the job or was
                // cancelled by the user. A false result lets execution continue to the HTML print
                // paths below.
                if (await TryPrintBarcodesViaBluetooth()) return;
            }

            // Regular print: capture the rendered barcode SVGs from the screen preview.
            var svgMap = new Dictionary<string, string>();
            // Each preview svg is cloned and reshaped for print. A viewBox built from its pixel
            // width and height lets it scale to the label width. Its size and style attributes are
            // removed so the lbl-svg class controls layout. Results are keyed by cleaned code, so
            // duplicate codes keep one entry.
            foreach (var item in _barcodeItems)
            {
                var cleanBarcode = item.ItemCode.Replace("-", "").Replace(" ", "").Trim();
                var elementId = $"barcode-preview-{cleanBarcode.Replace("-", "_").Replace(" ", "_")}";
                try
                {
                    var svg = await JsRuntime.InvokeAsync<string>("eval", $@"(function(){{
                        var el = document.getElementById({JsonSerializer.Serialize(elementId)});
                        if (!el) return '';
                        var clone = el.cloneNode(true);
                        var w = parseFloat(clone.getAttribute('width'));
                        var h = parseFloat(clone.getAttribute('height'));
                        if (w > 0 && h > 0 && !clone.getAttribute('viewBox'))
                            clone.setAttribute('viewBox', '0 0 ' + w + ' ' + h);
                        clone.removeAttribute('id');
                        clone.removeAttribute('width');
                        clone.removeAttribute('height');
                        clone.removeAttribute('style');
                        clone.setAttribute('class', 'lbl-svg');
                        clone.setAttribute('preserveAspectRatio', 'xMidYMid meet');
                        return clone.outerHTML;
                    }})()");
                    // A missing element returns an empty string and is left out of the map.
                    // GeneratePrintHtml then falls back to an empty svg for that item.
                    if (!string.IsNullOrWhiteSpace(svg))
                        svgMap[cleanBarcode] = svg;
                }
                catch { /* SVG capture failure is non-critical for print */ }
            }

            // The same HTML document serves both the native and the browser print paths. Only its
            // delivery differs.
            var printHtml = GeneratePrintHtml(svgMap);
            var (width, height) = GetLabelDimensions();

            // Native print pipeline, where the platform offers one.
            if (PrintService.IsNativePrintSupported)
            {
                // The native service receives a printer-type hint of "thermal-80" or "a4". For the
                // browser path, the label width in millimetres is passed so the print window can
                // be sized to it.
                var printerType = _options.Printer == "ThermalPrinter" ? "thermal-80" : "a4";
                await PrintService.PrintHtmlAsync(printHtml, "Barcode Labels", printerType);
                ShowSuccess("Sent to printer", 1500);
                return;
            }

            // Browser/desktop: print window sized by the label width in mm.
            await InvokeJsSafeAsync("invoicePdfInterop.printBarcodeLabels", printHtml, (double)width);
            ShowSuccess("Print dialog opened", 1500);
        }

        // Thermal barcode-label printing over Bluetooth. Returns true when the job is
        // handled (printed, already started, or the printer prompt was cancelled);
        // false tells the caller to fall through to regular system print.
        private async Task<bool> TryPrintBarcodesViaBluetooth()
        {
            // Any failure while opening the picker dialog is reported and falls back to system
            // print.
            SavedPrinterSelection? selection;
            try
            {
                selection = await ResolvePrinterAsync();
            }
            catch (Exception)
            {
                ShowInfo("Printer unavailable — using system print.", 1500);
                return false;
            }

            // User explicitly cancelled the Bluetooth printer prompt. Do NOT fall through to
            // a system print dialog.
            if (selection is null) return true;

            // Items whose cleaned code is empty are skipped. If none remain, regular printing
            // takes over.
            var labels = BuildBarcodeLabels();
            if (labels.Count == 0) return false;

            try
            {
                // The printer receives each item once, with its copy count carried in Copies. The
                // HTML path, by contrast, repeats the label markup once per copy.
                await ReceiptPrinter.PrintBarcodeLabelsAsync(labels, selection.ToDevice(), selection.Width);
                ShowSuccess("Sent to printer", 1500);
                return true;
            }
            catch (PrintAlreadyStartedException paex)
            {
                // Printing already started; a fallback would duplicate it.
                ShowError(paex.Message, 2500);
                // The job counts as handled so the caller does not start a second print.
                return true;
            }
            catch (Exception)
            {
                // Fall through to system print.
                ShowInfo("Printer unavailable — using system print.", 1500);
                return false;
            }
        }

        private async Task<SavedPrinterSelection?> ResolvePrinterAsync()
        {
            // The picker can be closed with Escape, which MudBlazor reports as a cancelled result.
            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.ExtraSmall,
                FullWidth = true
            };
            var dialog = await DialogService.ShowAsync<PrinterPickerDialog>("Bluetooth Printer", options);
            var result = await dialog.Result;
            // A cancelled result, a null result, or data of any other type all return null.
            // TryPrintBarcodesViaBluetooth treats null as a user cancellation.
            return result?.Canceled == false ? result.Data as SavedPrinterSelection : null;
        }

        private List<BarcodeLabel> BuildBarcodeLabels()
        {
            var labels = new List<BarcodeLabel>();
            foreach (var item in _barcodeItems)
            {
                var barcode = item.ItemCode.Replace("-", "").Replace(" ", "").Trim();
                if (string.IsNullOrEmpty(barcode)) continue;

                // A blank header or line becomes null rather than an empty string, so the printer
                // can tell an unused line from a blank one. Text is not HTML-encoded on this path.
                labels.Add(new BarcodeLabel
                {
                    HeaderText = string.IsNullOrWhiteSpace(_options.Header)
                        ? null
                        : GetPreviewText(_options.Header, item.ItemName, item.SalePrice),
                    BarcodeValue = barcode,
                    Line1Text = string.IsNullOrWhiteSpace(_options.Line1)
                        ? null
                        : GetPreviewText(_options.Line1, item.ItemName, item.SalePrice),
                    Line2Text = string.IsNullOrWhiteSpace(_options.Line2)
                        ? null
                        : GetPreviewText(_options.Line2, item.ItemName, item.SalePrice),
                    Copies = _options.NumberOfLabels
                });
            }
            return labels;
        }

        // Builds the print document: one label (header + SVG + lines) per copy, sized to
        // the chosen label dimensions, on an A4 sheet or a label-width thermal page.
        private string GeneratePrintHtml(Dictionary<string, string> svgMap)
        {
            // Thermal output uses a named page whose width equals the label width and whose height
            // is auto, with no margin. Any other printer choice gives a portrait A4 page with 6 mm
            // margins.
            var (widthMm, heightMm) = GetLabelDimensions();
            var isThermal = _options.Printer == "ThermalPrinter";
            var pageClass = isThermal ? "bclabel" : "a4";
            var pageRule = isThermal
                ? $"@page bclabel {{ size: {widthMm}mm auto; margin: 0; }}"
                : $"@page a4 {{ size: A4 portrait; margin: 6mm; }}";
            // For example, 38 mm gives 38 × 96 / 25.4 ≈ 143.6, rounded to 144 px. 50 mm gives 189
            // px and 63 mm gives 238 px. The value 794 is A4's 210 mm at 96 dpi.
            var bodyPadding = isThermal ? "1mm" : "4mm";
            // CSS-px width of the sheet: the label width at 96dpi for thermal, A4 otherwise.
            var sheetWidthPx = isThermal
                ? (int)Math.Round((double)widthMm * 96.0 / 25.4)
                : 794;

            // Item text is HTML-encoded because it is spliced into markup. The captured SVG is
            // inserted as-is.
            var labelsHtml = new StringBuilder();
            foreach (var item in _barcodeItems)
            {
                var cleanBarcode = item.ItemCode.Replace("-", "").Replace(" ", "").Trim();

                var headerHtml = string.IsNullOrWhiteSpace(_options.Header)
                    ? ""
                    : "<div class='lbl-header'>" + HttpUtility.HtmlEncode(GetPreviewText(_options.Header, item.ItemName, item.SalePrice)) + "</div>";

                var line1Html = string.IsNullOrWhiteSpace(_options.Line1)
                    ? ""
                    : "<div class='lbl-line1'>" + HttpUtility.HtmlEncode(GetPreviewText(_options.Line1, item.ItemName, item.SalePrice)) + "</div>";

                var line2Html = string.IsNullOrWhiteSpace(_options.Line2)
                    ? ""
                    : "<div class='lbl-line2'>" + HttpUtility.HtmlEncode(GetPreviewText(_options.Line2, item.ItemName, item.SalePrice)) + "</div>";

                // Items with no captured SVG still print their text, around an empty svg of the
                // same class.
                svgMap.TryGetValue(cleanBarcode, out var svg);
                var svgHtml = string.IsNullOrWhiteSpace(svg)
                    ? "<svg class='lbl-svg'></svg>"
                    : svg;

                // Each item's label markup is appended NumberOfLabels times. For example, 3 items
                // with 10 copies each produce 30 label divs on the sheet.
                for (int i = 0; i < _options.NumberOfLabels; i++)
                {
                    labelsHtml.Append($@"
<div class='lbl'>
  {headerHtml}
  {svgHtml}
  {line1Html}
  {line2Html}
</div>");
                }
            }

            // The flex-wrap sheet fills rows with fixed-size labels. The break-inside rules keep a
            // label from splitting across two pages, and overflow is hidden so long text cannot
            // grow a label past its size.
            return $@"<!DOCTYPE html>
<html>
<head>
<meta charset='utf-8'/>
<meta name='viewport' content='width={sheetWidthPx}, initial-scale=1'/>
<title>Barcode Labels</title>
<style>
  {pageRule}
  * {{ box-sizing: border-box; }}
  html, body {{ width: {sheetWidthPx}px; margin: 0; padding: 0; background: #fff; -webkit-print-color-adjust: exact; print-color-adjust: exact; }}
  body {{ padding: {bodyPadding}; font-family: Arial, sans-serif; }}
  .sheet {{
    display: flex; flex-wrap: wrap; gap: 0.5mm; align-content: flex-start;
    page: {pageClass};
  }}
  .lbl {{
    width: {widthMm}mm;
    height: {heightMm}mm;
    padding: 0.8mm 1mm;
    border: 0.3mm dashed #ccc;
    text-align: center;
    display: flex; flex-direction: column; align-items: center; justify-content: center;
    page-break-inside: avoid; break-inside: avoid;
    overflow: hidden;
  }}
  .lbl-svg {{ width: 100%; max-width: 100%; height: auto; display: block; overflow: visible; }}
  .lbl-header {{ font-size: 7pt; font-weight: 700; line-height: 1.1; margin-bottom: 0.4mm; max-width: 100%; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }}
  .lbl-line1 {{ font-size: 8.5pt; font-weight: 700; line-height: 1.2; margin-top: 0.4mm; max-width: 100%; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }}
  .lbl-line2 {{ font-size: 6pt; color: #333; line-height: 1.1; margin-top: 0.3mm; max-width: 100%; overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }}
</style>
</head>
<body>
<div class='sheet'>
{labelsHtml}
</div>
</body>
</html>";
        }

        // ──────────────────────────────────────────────────────────────
        // Cancel button
        // ──────────────────────────────────────────────────────────────
        private void Cancel() => MudDialog?.Close();

        // ──────────────────────────────────────────────────────────────
        // Models
        // ──────────────────────────────────────────────────────────────
        public class BarcodeItem
        {
            /// <summary>
            /// ItemCode is cleaned of dashes and spaces before it is used as a barcode value or
            /// element id.
            /// </summary>
            public string ItemName { get; set; } = string.Empty;
            public string ItemCode { get; set; } = string.Empty;
            public decimal SalePrice { get; set; }
        }

        /// <summary>
        /// The defaults match the first option of the printer and size selects, and the three text
        /// lines start empty, so they are hidden.
        /// </summary>
        public class BarcodeOptions
        {
            public string Header { get; set; } = string.Empty;
            public string Line1 { get; set; } = string.Empty;
            public string Line2 { get; set; } = string.Empty;
            /// <summary>
            /// Print code compares this value against the literal "ThermalPrinter". Any other value
            /// takes the regular A4 path.
            /// </summary>
            public string Printer { get; set; } = "RegularPrinter";
            public string Size { get; set; } = "65 Labels (38 * 21mm)";
            /// <summary>
            /// Copies per item. The dialog's inputs keep it between 1 and 1000, but values passed
            /// in through InitialOptions are used as they are given.
            /// </summary>
            public int NumberOfLabels { get; set; } = 1;
        }
    }
}
