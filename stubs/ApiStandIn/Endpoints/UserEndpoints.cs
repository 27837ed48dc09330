// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// Users as administrators and the profile page manage them: list, add, edit, delete, own profile,
// and the uploaded photos. These are business endpoints: the subscription gate applies.
namespace ApiStandIn.Endpoints;

public static class UserEndpoints
{
    /// <summary>RegisterVM's MinLength on Password.</summary>
    private const int MinPasswordLength = 6;

    private const string StaffLimitKey = "MaxStaffAccounts";

    public static void Map(IEndpointRouteBuilder app)
    {
        var auth = app.MapGroup("api/auth");

        auth.MapGet("ViewUserList", (int? page, int? size, Users users, Stores stores) =>
        {
            var take = size is > 0 ? size.Value : 50;
            var skip = (Math.Max(page ?? 1, 1) - 1) * take;
            return Api.Ok(users.All
                .OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase)
                .Skip(skip).Take(take)
                .Select(View)
                .ToList());
        });

        auth.MapGet("ViewUserDetailById/by-id/{id:guid}", (Guid id, Users users) =>
            users.Find(id) is { } user ? Api.Ok(View(user)) : Api.NotFound("User not found."));

        auth.MapGet("GetCurrentUserProfile", (HttpContext context, Users users) =>
            users.Current(context.User) is { } user ? Api.Ok(View(user)) : Results.Unauthorized());

        // UserDialog: FullName, Email, PhoneNumber, Address, StoreId, Password, Roles*, photo.
        // A blank password makes a user who signs in by code and then sets one.
        auth.MapPost("AddUser", async (HttpRequest request, HttpContext context, Users users, Stores stores, Roles roles,
            PriceList prices, Purchases purchases) =>
        {
            var form = await request.ReadFormAsync();
            var name = form["FullName"].ToString().Trim();
            var email = form["Email"].ToString().Trim();
            var password = form["Password"].ToString();
            if (name.Length == 0 || email.Length == 0)
                return Api.Fail("The name and the email are needed.");
            if (password.Length > 0 && password.Length < MinPasswordLength)
                return Api.Fail($"The password must be at least {MinPasswordLength} characters.");
            if (!Guid.TryParse(form["StoreId"], out var storeId) || stores.Find(storeId) is null)
                return Api.Fail("Choose a store for the user.");
            var roleError = UnknownRole(form["Roles"], roles);
            if (roleError is not null) return Api.Fail(roleError);
            if (users.FindByEmail(email) is not null)
                return Api.Fail($"A user with the email {email} already exists.");
            // The plan's staff limit; the header raises the UI's add-on offer.
            var limit = SubscriptionEndpoints.Limit(StaffLimitKey, StoreEndpoints.CurrentStore(context, users, stores),
                users, prices, purchases);
            if (users.All.Count(u => u.StoreId == storeId && !u.Roles.Contains(Permissions.OwnerRole)) >= limit)
            {
                context.Response.Headers["X-Feature-Limit-Reached"] = StaffLimitKey;
                return Api.Fail($"Your plan allows {limit} staff accounts. Buy an add-on or upgrade to add more.");
            }

            User user;
            try
            {
                user = users.Add(email, password.Length > 0 ? password : null, name, storeId,
                    form["Roles"].OfType<string>().Select(r => roles.FindByName(r)!.RoleName).Distinct(), []);
            }
            catch (InvalidOperationException e)
            {
                return Api.Fail(e.Message);
            }
            user.PhoneNumber = Text(form["PhoneNumber"]);
            user.Address = Text(form["Address"]);
            user.Photo = await Photo(form.Files["photo"], user) ?? user.Photo;
            return Api.Ok(View(user), "User created.");
        });

        // UserDialog and the profile page as an admin: Id, FullName, Email, PhoneNumber, Address, Roles*, photo.
        auth.MapPut("EditUser", async (HttpRequest request, Users users, Roles roles) =>
        {
            var form = await request.ReadFormAsync();
            if (!Guid.TryParse(form["Id"], out var id) || users.Find(id) is not { } user)
                return Api.NotFound("User not found.");
            var name = form["FullName"].ToString().Trim();
            var email = form["Email"].ToString().Trim();
            if (name.Length == 0 || email.Length == 0)
                return Api.Fail("The name and the email are needed.");
            var roleError = UnknownRole(form["Roles"], roles);
            if (roleError is not null) return Api.Fail(roleError);
            if (!users.ChangeEmail(user, email))
                return Api.Fail($"A user with the email {email} already exists.");

            user.Name = name;
            user.PhoneNumber = Text(form["PhoneNumber"]);
            user.Address = Text(form["Address"]);
            user.Roles = form["Roles"].OfType<string>().Select(r => roles.FindByName(r)!.RoleName).Distinct().ToList();
            user.Photo = await Photo(form.Files["photo"], user) ?? user.Photo;
            return Api.Ok(View(user), "User updated.");
        });

        auth.MapDelete("DeleteUser/{id:guid}", (Guid id, Users users) =>
            users.Find(id) is { } user && users.Remove(user)
                ? Api.Ok(null, "User deleted.")
                : Api.NotFound("User not found."));

        // UserProfile, own profile: FirstName, LastName, Email, PhoneNumber, photo.
        auth.MapPut("UpdateCurrentUserProfile", async (HttpRequest request, HttpContext context, Users users) =>
        {
            if (users.Current(context.User) is not { } user) return Results.Unauthorized();
            var form = await request.ReadFormAsync();
            var name = $"{form["FirstName"]} {form["LastName"]}".Trim();
            var email = form["Email"].ToString().Trim();
            if (name.Length == 0 || email.Length == 0)
                return Api.Fail("The name and the email are needed.");
            if (!users.ChangeEmail(user, email))
                return Api.Fail($"A user with the email {email} already exists.");

            user.Name = name;
            user.PhoneNumber = Text(form["PhoneNumber"]);
            user.Photo = await Photo(form.Files["photo"], user) ?? user.Photo;
            return Api.Ok(View(user), "Profile updated.");
        });

        // The photos that UserResponse.Photo names. An <img> sends no token, so no sign-in is asked.
        app.MapGet("uploads/{**path}", (string path, Users users) =>
            users.All.Select(u => u.Photo).FirstOrDefault(p => p?.Path == path) is { } photo
                ? Results.File(photo.Bytes, photo.ContentType)
                : Results.NotFound())
            .AllowAnonymous();
    }

    /// <summary>The UI's UserResponse.</summary>
    private static object View(User user) => new
    {
        id = user.Id.ToString(),
        fullName = user.Name,
        email = user.Email,
        phoneNumber = user.PhoneNumber,
        address = user.Address,
        photo = user.Photo?.Path,
        roles = user.Roles,
        storeId = user.StoreId,
    };

    private static string? UnknownRole(IEnumerable<string?> names, Roles roles) =>
        names.FirstOrDefault(name => roles.FindByName(name) is null) is { } unknown
            ? $"There is no role named {unknown}."
            : null;

    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The uploaded picture, under a new path so the browser does not show an old one.</summary>
    private static async Task<UserPhoto?> Photo(IFormFile? file, User user)
    {
        if (file is null || file.Length == 0) return null;
        using var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        var extension = Path.GetExtension(file.FileName);
        return new UserPhoto($"photos/{user.Id:N}-{Guid.NewGuid():N}{extension}",
            string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType, bytes.ToArray());
    }
}
