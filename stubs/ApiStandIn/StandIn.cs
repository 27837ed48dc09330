// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Builds the app: in-memory stores, sign-in by JWT, CORS for the UI, the subscription gate and the
// endpoints of each area. An area adds its store as a singleton below and its Map call to MapAreas.
using System.Security.Claims;
using ApiStandIn.Endpoints;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Configuration.Memory;

namespace ApiStandIn;

public static class StandIn
{
    /// <summary>
    /// Builds the app with all services and endpoints; <paramref name="configure"/> runs on the
    /// builder just before Build() (tests pass b => b.WebHost.UseTestServer()).
    /// </summary>
    public static WebApplication Build(string[] args, Action<WebApplicationBuilder>? configure = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        AddOwnSettings(builder.Configuration);

        var services = builder.Services;
        services.AddSingleton<Billing>();
        services.AddSingleton<Stores>();
        services.AddSingleton<Sequences>();
        services.AddSingleton<OpeningBalances>();
        services.AddSingleton<Users>();
        services.AddSingleton<Otps>();
        services.AddSingleton<Tokens>();
        services.AddSingleton<PriceList>();
        services.AddSingleton<Purchases>();
        services.AddSingleton<HelpMessages>();
        services.AddSingleton<Products>();
        services.AddSingleton<Categories>();
        services.AddSingleton<Catalog>();
        services.AddSingleton<Parties>();
        services.AddSingleton<Sales>();
        services.AddSingleton<Audit>();
        services.AddSingleton<InvoiceShares>();
        services.AddSingleton<PurchaseBills>();
        services.AddSingleton<Roles>();
        services.AddSingleton<Expenses>();
        services.AddSingleton<Ledger>();

        services.AddCors();
        services.AddOptions<CorsOptions>().Configure<IConfiguration>((options, configuration) =>
            options.AddDefaultPolicy(policy => policy
                .WithOrigins(configuration.GetSection("CorsOrigins").Get<string[]>() ?? [])
                .AllowAnyHeader()
                .AllowAnyMethod()
                .WithExposedHeaders("X-Subscription-Warning", "X-Plan-Changed", "X-Feature-Limit-Reached")));

        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
        services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
            .Configure<Tokens, Users>((options, tokens, users) =>
            {
                options.MapInboundClaims = false;
                options.TokenValidationParameters = tokens.ValidationParameters;
                options.Events = new JwtBearerEvents
                {
                    OnTokenValidated = context =>
                    {
                        if (users.Current(context.Principal ?? new ClaimsPrincipal()) is null)
                            context.Fail("The token's user is not known.");
                        return Task.CompletedTask;
                    },
                };
            });
        // Every endpoint needs a signed-in user unless it says AllowAnonymous.
        services.AddAuthorization(options =>
            options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());

        configure?.Invoke(builder);

        var app = builder.Build();
        Seed(app);

        app.UseCors();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseSubscriptionGate();

        MapAreas(app);

        // Any other route: 403 while unpaid (the gate), else 404.
        app.MapFallback("{**path}", (HttpContext context) =>
            Api.NotFound($"{context.Request.Method} {context.Request.Path} is not served by the stand-in."));

        return app;
    }

    private static void MapAreas(WebApplication app)
    {
        AuthEndpoints.Map(app);
        StoreEndpoints.Map(app);
        SubscriptionEndpoints.Map(app);
        AssistantEndpoints.Map(app);
        HelpEndpoints.Map(app);
        ProductEndpoints.Map(app);
        CategoryEndpoints.Map(app);
        CatalogEndpoints.Map(app);
        PartyEndpoints.Map(app);
        SalesEndpoints.Map(app);
        PurchaseEndpoints.Map(app);
        UserEndpoints.Map(app);
        RoleEndpoints.Map(app);
        ExpenseEndpoints.Map(app);
        AccountingEndpoints.Map(app);
        ReportEndpoints.Map(app);
    }

    /// <summary>The owner from "SeedOwner" and one store of theirs.</summary>
    private static void Seed(WebApplication app)
    {
        var seed = app.Configuration.GetSection("SeedOwner");
        var email = seed["Email"];
        if (string.IsNullOrWhiteSpace(email))
            throw new InvalidOperationException("SeedOwner:Email is not set (stubs/ApiStandIn/appsettings.json).");

        var store = app.Services.GetRequiredService<Stores>()
            .Add(seed["StoreName"] ?? "", seed["Address"] ?? "", seed.GetValue("IndustryType", 0), email);
        app.Services.GetRequiredService<Users>()
            .Add(email, seed["Password"], seed["Name"] ?? email, store.Id, [Permissions.OwnerRole], Permissions.All);
    }

    /// <summary>
    /// The stand-in's appsettings.json is built into its assembly and added first, so it applies
    /// when another process (a test) starts the stand-in from its own folder; the usual files,
    /// environment and arguments still override it.
    /// </summary>
    private static void AddOwnSettings(ConfigurationManager configuration)
    {
        using var stream = typeof(StandIn).Assembly.GetManifestResourceStream("ApiStandIn.appsettings.json");
        if (stream is null) return;
        var own = new ConfigurationBuilder().AddJsonStream(stream).Build();
        configuration.Sources.Insert(0, new MemoryConfigurationSource
        {
            InitialData = own.AsEnumerable().Where(pair => pair.Value is not null),
        });
    }
}
