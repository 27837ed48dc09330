using AutoMapper;
using MELNOVO.RetailManagement.Domain.MappingProfiles;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor.Services;
using MELNOVO.AI.Assistant.Blazor.Client;
using MELNOVO.AI.Assistant.Contracts;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Services;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Printing;
using MELNOVO.RetailManagement.UI.Shared.Services;
using MELNOVO.RetailManagement.UI.Shared.Services.Auth;
using System.Text.Json;
using ZXing.Net.Maui.Controls;

namespace MELNOVO.RetailManagement.UI
{
    public static class MauiProgram
    {
        /// <summary>
        /// The three crash handlers are attached before the builder exists, so failures while
        /// loading settings, registering services or building are still written to the log.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            // ── Last-resort crash handlers — runs BEFORE builder, before first screen ──
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                // ExceptionObject is typed as object and may not be an Exception, so ToString is
                // the only common way to render it.
                var ex = args.ExceptionObject?.ToString() ?? "Unknown error";
                WriteAppLog("FATAL", ex);
            };
            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                WriteAppLog("WARN", args.Exception?.ToString() ?? "Unknown error");
                // SetObserved marks the fault as handled, so it is logged once as WARN and is not
                // escalated as unobserved.
                args.SetObserved();
            };
            // WinUI dispatcher — fires for UI-thread exceptions that never reach
            // the AppDomain handler.
            Microsoft.UI.Xaml.Application.Current.UnhandledException += (_, args) =>
            {
                // If Exception is null, the WinUI message is logged instead, and a fixed text if
                // both are missing.
                var ex = args.Exception?.ToString() ?? args.Message ?? "Unknown error";
                // Logging comes before the WebView2 filter, so even a swallowed exception leaves
                // an ERROR entry.
                WriteAppLog("ERROR", ex);
                // WebView2 NRE "WebView2 was not initialized".
                // MAUI's BlazorWebView.Windows.cs:171 does an unguarded CompositionController cast at
                // DispatcherQueue.ApartmentType == STA when WebView2 init hasn't completed; the cast
                // returns null and Invoke throws NRE that escapes through WinUI's ReentrancyGuard
                // (separate from .NET's UnhandledException chain — null/AppDomain handlers miss it).
                // Swallow so the user keeps interacting with already-rendered content. Don't swallow
                // other exceptions — they're real bugs and need to surface.
                if (args.Exception?.StackTrace?.Contains("WebView2WebViewManager") != true) return;
                // Only exceptions whose stack trace mentions WebView2WebViewManager are marked
                // handled; all others were already logged above and still reach WinUI's default
                // handling.
                args.Handled = true;
            };
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                .UseBarcodeReader()
                .ConfigureFonts(fonts => fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"))
                .ConfigureMauiHandlers(_ =>
                {
                });
            // Task.Run runs the async open on the thread pool, so blocking here cannot wait on a
            // continuation that needs this thread.
            var settingsStream = Task.Run(() => FileSystem.OpenAppPackageFileAsync("appsettings.json")).GetAwaiter().GetResult();
            // The finally disposes the settings stream once Build returns, and also when any
            // registration or the build throws.
            try
            {
                builder.Configuration.AddJsonStream(settingsStream!);
                builder.Services.AddSingleton<IFormFactor, FormFactor>();
                builder.Services.AddSingleton<IConnectivityService, ConnectivityService>();
                builder.Services.AddSingleton<IScannerService, ScannerService>();
                // Dashboard cache.
                builder.Services.AddScoped<IDashboardCacheService, DashboardCacheService>();
                // Print stack:
                //
                //   Preview-first flow:
                //
                //   IPrintService  ──►  WindowsMauiPrintService (MAUI side impl)
                //                       PreviewPage (new modal) → Print() → mauiPrinter
                //
                //   IReceiptPrinter  ──►  NoOpReceiptPrinter (UI registers, returns Failed)
                //                         hosts that want silent ESC/POS printing
                //                         (e.g. a kiosk Blazor app) can swap this
                //                         registration for their own implementation —
                //                         the existing PrinterProfile / ReceiptTemplateService
                //                         plumbing stays untouched.
                //
                // The preview modal is companion to the native print dialog, not a
                // replacement: users get to verify content + choose a printer in
                // our own UI before the spooler hand-off.
                builder.Services.AddScoped<IPrintService, WindowsMauiPrintService>();
                builder.Services.AddScoped<IReceiptPrinter, NoOpReceiptPrinter>();
                // Share service — SMS/unified-share companion to printing.
                //
                //   IShareService  ──►  NativeShareService (Share.RequestAsync)
                //
                // Reason it lives in MAUI rather than Blazor: Blazor Hybrid's
                // WebView doesn't intercept sms:/mailto: URIs, so the keypad's
                // "Send Receipt" path used to silently fail. Routing through
                // the native share stack opens whichever app handles the scheme
                // (Google Messages, Gmail, …) and passes the text body cleanly.
                builder.Services.AddScoped<IShareService, NativeShareService>();
                // MobileNavService is also registered by MauiWebStartup on MAUI
                // (idempotent — TryAdd is a no-op second time). Kept here so the
                // singleton is available to MAUI-specific code paths that resolve
                // services from the MAUI service collection directly.
                builder.Services.AddSingleton<MobileNavService>();
                builder.Services.AddMauiBlazorWebView();
                // Only Warning and above reach the file logger.
                builder.Logging.AddProvider(new FileLoggerProvider(minLevel: LogLevel.Warning));
                // Load environment API base URL from configuration (supports env-specific config)
                var apiBaseUrl = builder.Configuration["ApiBaseUrl"]
                                   ?? "https://api.shopledger.example/";

                builder.Services.AddLocalization();
                builder.Services.AddMudServices();
                // Configure AutoMapper with the Retail profile registry — the single
                // source of truth for every relational (Entity ↔ DTO) mapping in the
                // app. To add a new mapping, edit RetailMappingProfileRegistry in the
                // Domain project; do not create a profile here.
                var mapperConfig = new AutoMapper.MapperConfiguration(
                    cfg => RetailMappingProfileRegistry.RegisterAll(cfg));
                var mapper = mapperConfig.CreateMapper();
                // One mapper instance is built from the registry and shared by the whole app.
                builder.Services.AddSingleton<IMapper>(mapper);
                builder.Services.AddScoped<ThemeService>();
                builder.Services.AddScoped<ReportFilterService>();
                builder.Services.AddBlazoredLocalStorage();
                builder.Services.AddScoped<IStorageService, NativeStorageService>();
                builder.Services.AddScoped<FeatureLimitBannerService>();
                builder.Services.AddSingleton<SubscriptionStateService>();
                // ── AI Client Service ──────────────────────────────────────────────
                builder.Services.AddScoped<AuthTokenHandler>();
                builder.Services.AddHttpClient("API", client =>
{
    // BaseAddress must end in a slash for relative paths to append. With a base ending in /v1, a
    // relative "orders" resolves to /orders; with /v1/ it resolves to /v1/orders.
    client.BaseAddress = new Uri(apiBaseUrl);
    client.Timeout     = TimeSpan.FromMinutes(2);
})
.AddHttpMessageHandler<AuthTokenHandler>();
                // This typed client uses the same base address, timeout and token handler as the
                // named "API" client, so both reach the same origin with the same credentials.
                builder.Services
    .AddHttpClient<IAssistantClient, HttpAssistantClient>(client =>
    {
        client.BaseAddress = new Uri(apiBaseUrl); // MUST match API origin
        client.Timeout = TimeSpan.FromMinutes(2);
    })
    .AddHttpMessageHandler<AuthTokenHandler>();
                // Shared assistant UI state (EyeButton, ChatPanel). Hosts with MudBlazor
                // should prefer MudBlazorAssistantUiActivityUnlocker so panels lock with MudPopover.
                builder.Services.AddQtlAssistantUiCore();

                // ── Weekly-receipt download client (vendor portal) ────────────────────────────
                // Dedicated HttpClient with a longer timeout: /api/me/vendor/weekly-receipt-
                // summary can return ~90 days × 8 weeks × locations × items before we crop to
                // 4 sections. The standard "API" client otherwise times out at 100 s.
                builder.Services.AddHttpClient("Downloads", client =>
                {
                    // This client sets no BaseAddress and no AuthTokenHandler, so callers must
                    // pass absolute URIs and supply any credentials themselves.
                    client.Timeout = TimeSpan.FromMinutes(10);
                });

                // ── In-app auto-update (see Services/AppUpdateService.cs) ────
                //  • Singleton: the service holds download state and the "once per install"
                //    notification-permission flag, both of which need to persist across views.
                //  • MauiAppInfo wraps Microsoft.Maui.ApplicationModel.AppInfo behind a testable
                //    abstraction. Consumed by AppUpdateService to build the X-App-Flavor header
                //    on every update-check request.
                builder.Services.AddSingleton<IAppUpdateService, AppUpdateService>();
                // The interface is qualified because MAUI also defines an IAppInfo.
                builder.Services.AddSingleton<Shared.Interfaces.IAppInfo, MauiAppInfo>();
                builder.Services.AddScoped<IAPIService, APIService>();
                builder.Services.AddScoped<IAppAuthenticationService, AppAuthenticationService>();
                //used for serialize and deserialize the c# object come from blazor page and API response, enums as strings
                builder.Services.AddSingleton(new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
                });
                builder.Services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
                builder.Services.AddCascadingAuthenticationState();
                // Authorization policies come only from PolicyRegistry.AddRetailPolicies; a policy
                // name missing there cannot be used by the UI.
                builder.Services.AddAuthorizationCore(options => PolicyRegistry.AddRetailPolicies(options));
                return builder.Build();
            }
            finally
            {
                settingsStream?.Dispose();
            }
        }

        /// <summary>
        /// Writes a crash entry to %LOCALAPPDATA%\ValleRia\logs\valleria-{date}.log.
        /// Never throws — if the write itself fails we're already too broken to recover.
        /// </summary>
        private static void WriteAppLog(string level, string message)
        {
            // The catch-all keeps this method from throwing inside a crash handler, where a second
            // exception would replace the one being logged.
            try
            {
                var dir  = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValleRia", "logs");
                // CreateDirectory does nothing when the folder already exists, so it is safe on
                // every call.
                Directory.CreateDirectory(dir);
                // The file name uses the local date, so entries go to one file per day and a new
                // file starts after midnight.
                var file = Path.Combine(dir, $"valleria-{DateTime.Now:yyyy-MM-dd}.log");
                // Messages are capped at 8000 characters plus a marker, so the tail of a long
                // exception text is dropped.
                if (message.Length > 8000) message = message.Substring(0, 8000) + "\n[truncated]";
                var entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{level}] {message}{Environment.NewLine}";
                File.AppendAllText(file, entry);
            }
            catch { }
        }
    }
}
