using Microsoft.Extensions.DependencyInjection;
using MELNOVO.AI.Assistant.Contracts;

namespace MELNOVO.AI.Assistant.Blazor.Client;

/// <summary>DI wiring for the assistant UI client.</summary>
public static class AssistantUiServiceCollectionExtensions
{
    /// <summary>Registers the HTTP assistant client (typed, configurable base address) and the voice JS bridge.</summary>
    public static IServiceCollection AddQtlAssistantUi(
        this IServiceCollection services,
        Action<HttpClient>? configureClient = null)
    {
        // With no configureClient, the typed client gets a default HttpClient with no base
        // address.
        services.AddHttpClient<IAssistantClient, HttpAssistantClient>(client => configureClient?.Invoke(client));
        // Scoped: one instance per circuit on the server, one per app in WebAssembly.
        services.AddScoped<VoiceInterop>();
        return services;
    }

    /// <summary>Voice bridge only, for when a custom client/transport is already registered.</summary>
    public static IServiceCollection AddQtlAssistantUiCore(this IServiceCollection services)
    {
        // Registers no IAssistantClient, so the caller must register one.
        services.AddScoped<VoiceInterop>();
        return services;
    }
}
