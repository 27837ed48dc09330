// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Sign-in: password, emailed code (written to the console here), who am I, fresh token, set password.

namespace ApiStandIn.Endpoints;

public sealed record LoginRequest(string? Email, string? Password, bool RememberMe = false);
public sealed record OtpLoginRequest(string? Email, string? Otp, bool RememberMe = false);
public sealed record SetPasswordRequest(string? NewPassword, string? ConfirmPassword);

public static class AuthEndpoints
{
    private const int MinPasswordLength = 8;

    public static void Map(IEndpointRouteBuilder app)
    {
        var auth = app.MapGroup("api/auth").Ungated();

        auth.MapPost("Login", (LoginRequest? body, Users users, Tokens tokens) =>
        {
            var user = users.FindByEmail(body?.Email);
            if (user is not null && !user.HasPassword)
                return Api.Fail("This account has no password yet. Sign in with a code sent to your email, then set a password.");
            if (user is null || !users.CheckPassword(user, body?.Password))
                return Api.Fail("Invalid email or password.");
            return Api.Ok(tokens.Issue(user), "Signed in.");
        }).AllowAnonymous();

        auth.MapPost("SendOtp", (string? email, Users users, Otps otps) =>
        {
            var user = users.FindByEmail(email);
            if (user is null)
                return Api.Fail("No account is registered with this email.");
            otps.Issue(user.Email);
            return Api.Ok(null, $"A sign-in code was sent to {user.Email}.");
        }).AllowAnonymous();

        auth.MapPost("OtpBasedLogin", (OtpLoginRequest? body, Users users, Otps otps, Tokens tokens) =>
        {
            var user = users.FindByEmail(body?.Email);
            if (user is null || !otps.TryUse(user.Email, body?.Otp))
                return Api.Fail("The code is wrong, used or expired. Ask for a new code.");
            return Api.Ok(tokens.Issue(user), "Signed in.");
        }).AllowAnonymous();

        auth.MapGet("Me", (HttpContext context, Users users, Billing billing) =>
        {
            var user = users.Current(context.User);
            if (user is null) return Results.Unauthorized();
            return Api.Ok(new
            {
                id = user.Id,
                email = user.Email,
                name = user.Name,
                storeId = user.StoreId,
                roles = user.Roles,
                mustSetPassword = !user.HasPassword,
                subscriptionExpired = !billing.IsPaid,
            });
        });

        auth.MapPost("RefreshToken", (HttpContext context, Users users, Tokens tokens) =>
        {
            var user = users.Current(context.User);
            if (user is null) return Results.Unauthorized();
            return Api.Ok(tokens.Issue(user), "Token refreshed.");
        });

        // SetPasswordDialog and SetPasswordBanner: { newPassword, confirmPassword }.
        auth.MapPost("SetPassword", (SetPasswordRequest? body, HttpContext context, Users users) =>
        {
            var user = users.Current(context.User);
            if (user is null) return Results.Unauthorized();
            var error = PasswordError(body?.NewPassword);
            if (error is not null) return Api.Fail(error);
            if (body!.NewPassword != body.ConfirmPassword) return Api.Fail("Passwords do not match.");
            users.SetPassword(user, body.NewPassword!);
            return Api.Ok(null, "Password set.");
        });
    }

    private static string? PasswordError(string? password) =>
        string.IsNullOrWhiteSpace(password) || password.Length < MinPasswordLength
            ? $"The password must be at least {MinPasswordLength} characters."
            : null;
}
