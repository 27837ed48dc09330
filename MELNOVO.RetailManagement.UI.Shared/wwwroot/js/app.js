// Global functions that the shared UI calls through JS interop. A plain (non-module) script: the
// host page loads it before Blazor starts, after Chart.js (window.Chart).
(function () {
    'use strict';

    // ── Splash ── Routes.razor.cs calls hideSplash() after the first render.
    window.hideSplash = function () {
        var splash = document.getElementById('app-splash');
        if (splash) {
            splash.remove();
        }
    };

    // ── App shell ── AppShell, DesktopLayout, MobileLayout and the list pages.
    var resizeListener = null;

    function viewportWidth() {
        return Math.round(window.innerWidth || document.documentElement.clientWidth || 0);
    }

    window.appShell = {
        // Width of the viewport in CSS pixels (AppShell: below 960 is the mobile layout).
        getViewportWidth: function () {
            return viewportWidth();
        },

        // Calls dotNetRef.WindowResized(width) on every window resize. One handler at a time.
        registerResizeHandler: function (dotNetRef) {
            window.appShell.unregisterResizeHandler();
            resizeListener = function () {
                dotNetRef.invokeMethodAsync('WindowResized', viewportWidth()).catch(function () {
                    // The shell was disposed while the call was on its way.
                });
            };
            window.addEventListener('resize', resizeListener);
        },

        unregisterResizeHandler: function () {
            if (resizeListener) {
                window.removeEventListener('resize', resizeListener);
                resizeListener = null;
            }
        },

        // True where the list pages hide their side detail pane ("col-md-8 d-none d-md-block",
        // Bootstrap's md breakpoint), so a row opens the full-screen detail overlay instead.
        isNarrowLayout: function () {
            return window.matchMedia('(max-width: 767.98px)').matches;
        },

        // Opens the floating assistant (AssistantLauncher of MELNOVO.AI.Assistant.Blazor): its
        // only opener is the button .qtl-fab, present while the panel is closed. When the panel is
        // already open, the cursor is put in its message box.
        openAssistant: function () {
            var fab = document.querySelector('.qtl-launcher .qtl-fab');
            if (fab) {
                fab.click();
                return;
            }
            var input = document.querySelector('.qtl-launcher .qtl-panel textarea');
            if (input) {
                input.focus();
            }
        }
    };

    // ── Charts ── the Chart.js chart component: render(canvas, config) creates or replaces the
    // chart on that canvas from a Chart.js config {type, data: {labels, datasets}, options};
    // destroy(canvas) removes it.

    // Properties that .NET sent as null mean "not set": Chart.js would take null as a value.
    // Array items stay as they are (a null data point is a gap in the line).
    function withoutNulls(value) {
        if (Array.isArray(value)) {
            return value.map(function (item) {
                return item !== null && typeof item === 'object' ? withoutNulls(item) : item;
            });
        }
        if (value === null || typeof value !== 'object') {
            return value;
        }
        var copy = {};
        Object.keys(value).forEach(function (key) {
            if (value[key] !== null && value[key] !== undefined) {
                copy[key] = withoutNulls(value[key]);
            }
        });
        return copy;
    }

    window.chartInterop = {
        render: function (canvas, config) {
            if (typeof window.Chart === 'undefined') {
                throw new Error('Chart.js is not loaded (lib/chart.js/chart.umd.min.js).');
            }
            var existing = window.Chart.getChart(canvas);
            if (existing) {
                existing.destroy();
            }
            new window.Chart(canvas, withoutNulls(config));
        },

        destroy: function (canvas) {
            if (typeof window.Chart === 'undefined' || !canvas) {
                return;
            }
            var chart = window.Chart.getChart(canvas);
            if (chart) {
                chart.destroy();
            }
        }
    };

    // ── Invoice PDF ── InvoicePublicView and the sale preview: downloadInvoicePdf(selector,
    // printType, fileName) saves the rendered invoice under selector as a PDF (html2pdf.js,
    // lib/html2pdf/html2pdf.bundle.min.js). printType is a4, a4-landscape, thermal-58 or thermal-80.
    var pdfPages = {
        'a4': { format: 'a4', orientation: 'portrait' },
        'a4-landscape': { format: 'a4', orientation: 'landscape' },
        'thermal-58': { format: [58, 297], orientation: 'portrait' },
        'thermal-80': { format: [80, 297], orientation: 'portrait' }
    };

    window.invoicePdfInterop = {
        downloadInvoicePdf: function (selector, printType, fileName) {
            if (typeof window.html2pdf === 'undefined') {
                throw new Error('html2pdf.js is not loaded (lib/html2pdf/html2pdf.bundle.min.js).');
            }
            var element = document.querySelector(selector);
            if (!element) {
                throw new Error('Nothing to print: ' + selector);
            }
            var page = pdfPages[printType] || pdfPages['a4'];
            return window.html2pdf().set({
                margin: 0,
                filename: fileName || 'Invoice.pdf',
                image: { type: 'jpeg', quality: 0.98 },
                html2canvas: { scale: 2, useCORS: true },
                jsPDF: { unit: 'mm', format: page.format, orientation: page.orientation }
            }).from(element).save();
        }
    };

    // ── Printing ── BarcodePreviewDialog: printBarcodeLabels(html, labelWidthMm) prints the label
    // sheet (a whole HTML document whose @page rule sizes the labels) from a hidden frame.
    window.invoicePdfInterop.printBarcodeLabels = function (html, labelWidthMm) {
        var frame = document.createElement('iframe');
        frame.setAttribute('aria-hidden', 'true');
        frame.style.cssText = 'position:fixed;right:0;bottom:0;width:' + (labelWidthMm || 50) + 'mm;height:0;border:0;';
        document.body.appendChild(frame);
        var doc = frame.contentWindow.document;
        doc.open();
        doc.write(html);
        doc.close();
        frame.contentWindow.onafterprint = function () {
            frame.remove();
        };
        setTimeout(function () {
            frame.contentWindow.focus();
            frame.contentWindow.print();
        }, 250);
    };
})();
