// The program's start in a browser: the registrations of the Windows host's MauiProgram, with the
// shared library's web services in place of the MAUI ones.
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
using MELNOVO.RetailManagement.UI.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<Routes>("#app");

builder.Services.AddSingleton<IFormFactor, WebFormFactor>();
builder.Services.AddSingleton<IConnectivityService, WebConnectivityService>();
builder.Services.AddSingleton<IScannerService, UnsupportedScannerService>();
builder.Services.AddScoped<IDashboardCacheService, DashboardCacheService>();
builder.Services.AddScoped<IPrintService, NoPrintService>();
builder.Services.AddScoped<IReceiptPrinter, NoOpReceiptPrinter>();
builder.Services.AddScoped<IShareService, NoShareService>();
builder.Services.AddSingleton<MobileNavService>();

var apiBaseUrl = builder.Configuration["ApiBaseUrl"] ?? builder.HostEnvironment.BaseAddress;

builder.Services.AddLocalization();
builder.Services.AddMudServices();
var mapper = new MapperConfiguration(cfg => RetailMappingProfileRegistry.RegisterAll(cfg)).CreateMapper();
builder.Services.AddSingleton<IMapper>(mapper);
builder.Services.AddScoped<ThemeService>();
builder.Services.AddScoped<ReportFilterService>();
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddScoped<IStorageService, WebStorageService>();
builder.Services.AddScoped<FeatureLimitBannerService>();
builder.Services.AddSingleton<SubscriptionStateService>();
builder.Services.AddScoped<AuthTokenHandler>();
builder.Services.AddHttpClient("API", client =>
    {
        client.BaseAddress = new Uri(apiBaseUrl);
        client.Timeout = TimeSpan.FromMinutes(2);
    })
    .AddHttpMessageHandler<AuthTokenHandler>();
builder.Services
    .AddHttpClient<IAssistantClient, HttpAssistantClient>(client =>
    {
        client.BaseAddress = new Uri(apiBaseUrl);
        client.Timeout = TimeSpan.FromMinutes(2);
    })
    .AddHttpMessageHandler<AuthTokenHandler>();
builder.Services.AddQtlAssistantUiCore();
builder.Services.AddHttpClient("Downloads", client => client.Timeout = TimeSpan.FromMinutes(10));

builder.Services.AddSingleton<IAppUpdateService, NoUpdateService>();
builder.Services.AddSingleton<IAppInfo, WebAppInfo>();
builder.Services.AddScoped<IAPIService, APIService>();
builder.Services.AddScoped<IAppAuthenticationService, AppAuthenticationService>();
builder.Services.AddSingleton(new JsonSerializerOptions
{
    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
});
builder.Services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddAuthorizationCore(options => PolicyRegistry.AddRetailPolicies(options));

await builder.Build().RunAsync();
