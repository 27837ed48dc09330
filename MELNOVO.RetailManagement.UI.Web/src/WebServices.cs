/*
 * Registers the browser host's services on the DI container in one extension method, which returns
 * the same collection for chaining. Platform services come first, then shared UI services. Two
 * HTTP clients, the named "API" client and the typed assistant client, both use apiBaseUrl and
 * pass through AuthTokenHandler. Authentication state and authorization come last, with policies
 * built by PolicyRegistry.
 */
using System.Text.Json;
using AutoMapper;
using Blazored.LocalStorage;
using MELNOVO.AI.Assistant.Blazor.Client;
using MELNOVO.AI.Assistant.Contracts;
using MELNOVO.RetailManagement.Domain.MappingProfiles;
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Printing;
using MELNOVO.RetailManagement.UI.Shared.Services;
using MELNOVO.RetailManagement.UI.Shared.Services.Auth;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.UI.Web;

/// <summary>
/// What MauiProgram.CreateMauiApp registers, in its order, with the shared library's web services
/// (storage, connectivity, sharing, printing, updates, scanner, receipt printer) in place of the
/// MAUI ones.
/// </summary>
public static class WebServices
{
    public static IServiceCollection AddRetailWeb(this IServiceCollection services, string apiBaseUrl)
    {
        services.AddSingleton<IFormFactor, WebFormFactor>();
        services.AddSingleton<IConnectivityService, WebConnectivityService>();
        services.AddSingleton<IScannerService, UnsupportedScannerService>();
        services.AddScoped<IDashboardCacheService, DashboardCacheService>();
        services.AddScoped<IPrintService, NoPrintService>();
        services.AddScoped<IReceiptPrinter, NoOpReceiptPrinter>();
        services.AddScoped<IShareService, NoShareService>();
        services.AddSingleton<MobileNavService>();

        services.AddLocalization();
        services.AddMudServices();
        // The AutoMapper configuration is built once here from every profile that
        // RetailMappingProfileRegistry registers, and the resulting mapper is shared as a
        // singleton.
        var mapper = new MapperConfiguration(cfg => RetailMappingProfileRegistry.RegisterAll(cfg)).CreateMapper();
        services.AddSingleton<IMapper>(mapper);
        services.AddScoped<ThemeService>();
        services.AddScoped<ReportFilterService>();
        services.AddBlazoredLocalStorage();
        services.AddScoped<IStorageService, WebStorageService>();
        services.AddScoped<FeatureLimitBannerService>();
        services.AddSingleton<SubscriptionStateService>();
        // AddHttpMessageHandler resolves the handler from the container, so it must be registered;
        // the client factory resolves it in the factory's own scope, not the page's.
        services.AddScoped<AuthTokenHandler>();
        services.AddHttpClient("API", client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
                // Two minutes instead of HttpClient's default of 100 seconds.
                client.Timeout = TimeSpan.FromMinutes(2);
            })
            .AddHttpMessageHandler<AuthTokenHandler>();
        // Typed client: IAssistantClient resolves to HttpAssistantClient, and its HttpClient gets
        // the same base address, timeout and token handler as "API".
        services
            .AddHttpClient<IAssistantClient, HttpAssistantClient>(client =>
            {
                client.BaseAddress = new Uri(apiBaseUrl);
                client.Timeout = TimeSpan.FromMinutes(2);
            })
            .AddHttpMessageHandler<AuthTokenHandler>();
        services.AddQtlAssistantUiCore();
        // No base address, so callers must pass absolute URLs; the timeout is ten minutes.
        services.AddHttpClient("Downloads", client => client.Timeout = TimeSpan.FromMinutes(10));

        services.AddSingleton<IAppUpdateService, NoUpdateService>();
        services.AddSingleton<IAppInfo, WebAppInfo>();
        services.AddScoped<IAPIService, APIService>();
        services.AddScoped<IAppAuthenticationService, AppAuthenticationService>();
        // One shared options instance: camelCase property names, and enums written as their names
        // rather than numbers.
        services.AddSingleton(new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
        });
        // Replaces the default provider; the cascading state lets AuthorizeView and [Authorize]
        // read the result.
        services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
        services.AddCascadingAuthenticationState();
        // The WebAssembly form of authorization, without server middleware; each feature
        // permission becomes a named policy here.
        services.AddAuthorizationCore(options => PolicyRegistry.AddRetailPolicies(options));
        return services;
    }
}
