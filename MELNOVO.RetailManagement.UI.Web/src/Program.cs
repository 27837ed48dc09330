// The program's start in a browser: the registrations of the Windows host's MauiProgram, with the
// shared library's web services in place of the MAUI ones (WebServices.AddRetailWeb).
using MELNOVO.RetailManagement.UI.Shared;
using MELNOVO.RetailManagement.UI.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<Routes>("#app");
builder.Services.AddRetailWeb(builder.Configuration["ApiBaseUrl"] ?? builder.HostEnvironment.BaseAddress);
await builder.Build().RunAsync();
