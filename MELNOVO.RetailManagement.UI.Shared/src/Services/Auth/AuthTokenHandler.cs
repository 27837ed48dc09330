/*
 * Runs as a DelegatingHandler in the HTTP pipeline: before each request continues down the chain,
 * it reads the token from IStorageService and, if one exists, sets a Bearer Authorization header.
 */
using System.Net.Http.Headers;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Services.Auth;

/// <summary>
/// Attaches the stored JWT to every outgoing API request.
/// </summary>
public class AuthTokenHandler : DelegatingHandler
{
    private readonly IStorageService _storageService;

    public AuthTokenHandler(IStorageService storageService)
    {
        _storageService = storageService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The token is read again for every request, so a token saved or removed through the
        // storage service applies to the next call. An empty token leaves the request without the
        // header.
        var token = await _storageService.GetTokenAsync();
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
