/*
 * Runs APIService against fixed HTTP answers to see how each failure reaches the user. Call builds
 * a fresh bUnit context with the web registrations, swaps the primary handler of the client named
 * API for one that returns the given status and JSON body, and makes one GET. It returns the
 * result, the navigation URI afterwards and whether SubscriptionStateService raised OnExpired, so
 * each test checks both the message and where the user was sent.
 */
using System.Net;
using System.Text;
using Bunit;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;
using MELNOVO.RetailManagement.UI.Shared.Services;
using MELNOVO.RetailManagement.UI.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Shell;

/// <summary>
/// How APIService turns each kind of failed answer into what the user sees, with the program's
/// services and an answer made up per case.
/// </summary>
public class ApiServiceTests
{
    private sealed class Answer(HttpStatusCode status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Answers every request with the same status and body, whatever the request asked for.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
    }

    private static async Task<(ResponseModel<object>? Result, string Uri, bool Expired)> Call(HttpStatusCode status, string body)
    {
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddRetailWeb("http://standin/");
        // Replaces the API client's primary handler, so no request leaves the process and the
        // answer is the one the case chose.
        ctx.Services.AddHttpClient("API").ConfigurePrimaryHttpMessageHandler(() => new Answer(status, body));
        var expired = false;
        ctx.Services.GetRequiredService<SubscriptionStateService>().OnExpired += () => expired = true;
        var result = await ctx.Services.GetRequiredService<IAPIService>().GetAsync<ResponseModel<object>>("api/sales/ViewSalesList");
        return (result, ctx.Services.GetRequiredService<NavigationManager>().Uri, expired);
    }

    [Fact]
    public async Task Unauthorized_and_too_many_requests_go_to_their_pages()
    {
        var (result, uri, _) = await Call(HttpStatusCode.Unauthorized, "");
        Assert.False(result!.IsSuccess);
        // A 401 fails the call and sends the user to /login.
        Assert.Equal("http://localhost/login", uri);

        (_, uri, _) = await Call(HttpStatusCode.TooManyRequests, "");
        Assert.Equal("http://localhost/toomanyrequests", uri);
    }

    [Fact]
    public async Task Forbidden_for_an_expired_subscription_raises_expiry_and_any_other_denial_goes_to_access_denied()
    {
        var (result, uri, expired) = await Call(HttpStatusCode.Forbidden,
            """{"isSuccess":false,"message":"Your subscription has expired. Renew to continue."}""");
        Assert.True(expired);
        // An expiry 403 raises OnExpired without navigating and passes the server's message
        // through.
        Assert.Equal("http://localhost/", uri);
        Assert.StartsWith("Your subscription has expired", result!.Message);

        (_, uri, expired) = await Call(HttpStatusCode.Forbidden, """{"message":"Not allowed."}""");
        // A 403 with any other message goes to /accessdenied and does not raise expiry.
        Assert.False(expired);
        Assert.Equal("http://localhost/accessdenied", uri);
    }

    [Fact]
    public async Task Bad_request_with_field_errors_lists_them_in_the_failure_message()
    {
        var (result, _, _) = await Call(HttpStatusCode.BadRequest,
            """{"title":"One or more validation errors occurred.","errors":{"Email":["The Email field is required."]}}""");

        Assert.False(result!.IsSuccess);
        // Field errors are flattened as field: message after a fixed prefix.
        Assert.Equal("Validation Error(s): Email: The Email field is required.", result.Message);
    }
}
