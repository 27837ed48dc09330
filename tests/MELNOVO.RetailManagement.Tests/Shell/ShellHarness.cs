using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using ApiStandIn;
using Bunit;
using MELNOVO.AI.Assistant.Contracts;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;
using MELNOVO.RetailManagement.UI.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace MELNOVO.RetailManagement.Tests.Shell;

/// <summary>
/// The program's services as the web host joins them, with the API stand-in started in this process. The
/// test process is no browser: local storage is kept in memory, and the authentication state is
/// read from the stored token, as CustomAuthenticationStateProvider does in a browser.
/// </summary>
public sealed class ShellHarness : IAsyncDisposable
{
    public WebApplication Api { get; }
    public BunitContext Ctx { get; } = new();
    public MemoryStorage Storage { get; } = new();

    private ShellHarness(WebApplication api, int viewportWidth)
    {
        Api = api;
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Ctx.JSInterop.Setup<int>("appShell.getViewportWidth").SetResult(viewportWidth);
        var server = api.GetTestServer();
        // bUnit stands placeholders in for authorization; the program's own take their place.
        Ctx.Services.RemoveAll<IAuthorizationService>();
        Ctx.Services.RemoveAll<IAuthorizationPolicyProvider>();
        Ctx.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        Ctx.Services.AddRetailWeb("http://standin/");
        Ctx.Services.AddHttpClient("API").ConfigurePrimaryHttpMessageHandler(() => server.CreateHandler());
        Ctx.Services.AddHttpClient(nameof(IAssistantClient)).ConfigurePrimaryHttpMessageHandler(() => server.CreateHandler());
        Ctx.Services.AddSingleton<IStorageService>(Storage);
        Ctx.Services.AddScoped<AuthenticationStateProvider, StoredTokenAuthenticationStateProvider>();
    }

    /// <summary><paramref name="routes"/> adds a test's own routes to the stand-in before it starts.</summary>
    public static async Task<ShellHarness> StartAsync(int viewportWidth = 1280, Action<WebApplication>? routes = null)
    {
        var api = StandIn.Build([], b => b.WebHost.UseTestServer());
        routes?.Invoke(api);
        await api.StartAsync();
        return new ShellHarness(api, viewportWidth);
    }

    public T Service<T>() where T : notnull => Api.Services.GetRequiredService<T>();

    public NavigationManager Navigation => Ctx.Services.GetRequiredService<NavigationManager>();

    /// <summary>Signs in through the program's own authentication service and keeps the token.</summary>
    public async Task SignInAsync(string email = "owner@shop.test", string password = "Owner@123")
    {
        var auth = Ctx.Services.GetRequiredService<IAppAuthenticationService>();
        var (ok, message) = await auth.LoginAsync(new() { Email = email, Password = password });
        Assert.True(ok, message);
    }

    public async ValueTask DisposeAsync()
    {
        await Ctx.DisposeAsync();
        await Api.DisposeAsync();
    }

    public sealed class MemoryStorage : IStorageService
    {
        public string Token { get; private set; } = string.Empty;
        public Task SaveTokenAsync(string token) { Token = token; return Task.CompletedTask; }
        public Task<string> GetTokenAsync() => Task.FromResult(Token);
        public Task RemoveTokenAsync() { Token = string.Empty; return Task.CompletedTask; }
    }

    private sealed class StoredTokenAuthenticationStateProvider(IStorageService storage)
        : CustomAuthenticationStateProvider(storage)
    {
        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await storage.GetTokenAsync();
            var jwt = string.IsNullOrEmpty(token) ? null : new JwtSecurityTokenHandler().ReadJwtToken(token);
            var identity = jwt is not null && jwt.ValidTo > DateTime.UtcNow
                ? new ClaimsIdentity(jwt.Claims, "jwt")
                : new ClaimsIdentity();
            return new AuthenticationState(new ClaimsPrincipal(identity));
        }
    }
}
