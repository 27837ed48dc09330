/*
 * Runs the sign-in page at /login and /otplogin. It offers three ways in: a one-time code sent to
 * an email address, a one-time code sent to a mobile number, and email-and-password login, all
 * through the injected authentication service. Each method keeps its own input, busy flag, error
 * text and lock flag, and BuildRenderTree reads those fields on every render to pick steps,
 * spinners and alerts. On success the state provider is cast to CustomAuthenticationStateProvider
 * and given the returned message, then NavigateAfterLogin reloads the app at a checked returnUrl
 * or the root. OnInitialized starts a one-second timer that counts down resend cooldowns, and
 * Dispose stops it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using MELNOVO.RetailManagement.Entities.Models;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Layout;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Authentication;

/// <summary>
/// Reachable without being signed in, under both routes, and shown inside LoginLayout. It
/// implements IDisposable so the countdown timer started in OnInitialized is released when the
/// component is torn down.
/// </summary>
[AllowAnonymous]
[Layout(typeof(LoginLayout))]
[Route("/login")]
[Route("/otplogin")]
public class Login : BaseComponent, IDisposable
{
    // ── Services ──────────────────────────────────────────────────────────────
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    /// <summary>
    /// Performs the send, OTP login and password login calls. Each returns an (ok, msg) pair: on
    /// failure msg is error text, and on success it is the value passed to the state provider.
    /// </summary>
    [Inject] private IAppAuthenticationService authService { get; set; }

    // ── Shared ────────────────────────────────────────────────────────────────
    private string activeTab = "email";
    /// <summary>
    /// Filled from the returnUrl query parameter in OnInitialized. It stays empty when the
    /// parameter is absent, which makes NavigateAfterLogin go to the root.
    /// </summary>
    private string returnUrl = string.Empty;

    // ── Email OTP ─────────────────────────────────────────────────────────────
    private string emailOtpAddress      = string.Empty;
    private string emailOtpCode         = string.Empty;
    /// <summary>
    /// Remember-me starts checked for the OTP flows and travels as RememberMe in the OtpLoginVM
    /// sent at verification.
    /// </summary>
    private bool   emailOtpRememberMe   = true;
    /// <summary>
    /// An empty string means no alert; BuildRenderTree draws the red alert box only when the error
    /// text is non-empty.
    /// </summary>
    private string emailOtpError        = string.Empty;

    // ── Mobile OTP ───────────────────────────────────────────────────────────
    private string mobileNumber         = string.Empty;
    private string mobileOtpCode        = string.Empty;
    private bool   mobileOtpRememberMe  = true;
    private string mobileOtpError       = string.Empty;
    // ── Password ──────────────────────────────────────────────────────────────
    private LoginVM loginModel = new();
    /// <summary>
    /// Non-empty pwError turns on the password pane's alert. loginModel is bound straight to the
    /// Email, Password and RememberMe inputs and sent unchanged to LoginAsync.
    /// </summary>
    private string  pwError    = string.Empty;

    protected override void OnInitialized()
    {
        // ParseQuery needs the query part of an absolute Uri. For example,
        // /login?returnUrl=%2Forders%2F5 yields returnUrl "/orders/5".
        var uri = Navigation.ToAbsoluteUri(Navigation.Uri);
        if (QueryHelpers.ParseQuery(uri.Query).TryGetValue("returnUrl", out var rv))
            returnUrl = Uri.UnescapeDataString(rv!);

        // The callback runs outside the renderer's context, so the rerender goes through
        // InvokeAsync. It only rerenders when a cooldown moved. Example: a successful send sets
        // emailResendCooldown to 60; the first tick, one second later, makes it 59, and after
        // about 60 ticks it rests at 0 and Resend is enabled.
        _ticker = new Timer(_ =>
        {
            bool dirty = false;
            if (emailResendCooldown  > 0) { emailResendCooldown--;  dirty = true; }
            if (mobileResendCooldown > 0) { mobileResendCooldown--; dirty = true; }
            if (dirty) InvokeAsync(StateHasChanged);
        }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Clears all three error strings so an alert from one method does not reappear after switching
    /// tabs. Sent state, typed codes and cooldowns are left as they are.
    /// </summary>
    private void SwitchTab(string tab)
    {
        activeTab = tab;
        emailOtpError = mobileOtpError = pwError = string.Empty;
    }

    /// <summary>
    /// A returnUrl is followed only if it is non-empty, same-origin and does not end in one of the
    /// authentication routes, so a successful sign-in never lands back on login, logout or
    /// access-denied. Anything else goes to the root. Passing true makes the browser load the
    /// target afresh instead of routing in-process.
    /// </summary>
    private void NavigateAfterLogin()
    {
        if (!string.IsNullOrEmpty(returnUrl)
            && IsLocalUrl(returnUrl)
            && !returnUrl.EndsWith("/redirectToLogin")
            && !returnUrl.EndsWith("/login")
            && !returnUrl.EndsWith("/otplogin")
            && !returnUrl.EndsWith("/logout")
            && !returnUrl.EndsWith("/accessdenied"))
            Navigation.NavigateTo(returnUrl, true);
        else
            Navigation.NavigateTo("/", true);
    }

    private bool IsLocalUrl(string url) =>
        url.IndexOf('\\') < 0
        && Uri.TryCreate(new Uri(Navigation.BaseUri), url, out var target)
        && target.AbsoluteUri.StartsWith(Navigation.BaseUri, StringComparison.OrdinalIgnoreCase);

    // ─────────────────────────────────────────────────────────────────────────
    // Email OTP
    // ─────────────────────────────────────────────────────────────────────────
    private bool   emailOtpLocked;
    /// <summary>
    /// emailOtpSent switches the pane from the address step to the code step. emailOtpLocked
    /// appends the support link to the alert. emailResendCooldown holds the seconds left before
    /// Resend is enabled.
    /// </summary>
    private bool   emailOtpSent;
    private bool   isSendingEmailOtp, isResendingEmail, isVerifyingEmailOtp;
    private int    emailResendCooldown;          

    /// <summary>
    /// Pressing Enter in the address box or the code box runs the same handler as the matching
    /// button.
    /// </summary>
    private async Task EmailOtpEmailKeyDown(KeyboardEventArgs e) { if (e.Key == "Enter") await SendEmailOtp(); }
    private async Task EmailOtpCodeKeyDown (KeyboardEventArgs e) { if (e.Key == "Enter") await VerifyEmailOtp(); }

    /// <summary>
    /// Only blank input is rejected here; anything else goes to the service after trimming. On
    /// success the pane moves to the code step and a 60-second resend cooldown starts. On failure
    /// the service message is shown, or a default text when it is null.
    /// </summary>
    private async Task SendEmailOtp()
    {
        emailOtpError = string.Empty;
        if (string.IsNullOrWhiteSpace(emailOtpAddress)) { emailOtpError = "Please enter a valid email address."; return; }
        isSendingEmailOtp = true;
        try
        {
            var (ok, msg) = await authService.SendOtpAsync(emailOtpAddress.Trim());
            if (ok) { emailOtpSent = true; emailResendCooldown = 60; }
            else    emailOtpError = msg ?? "Failed to send code. Please try again.";
        }
        finally { isSendingEmailOtp = false; }
    }

    /// <summary>
    /// Sends again to the same trimmed address without re-checking it. On success it clears any
    /// code already typed and restarts the 60-second cooldown. The StateHasChanged call in finally
    /// renders the cleared busy flag.
    /// </summary>
    private async Task ResendEmailOtp()
    {
        emailOtpError = string.Empty;
        isResendingEmail = true;
        try
        {
            var (ok, msg) = await authService.SendOtpAsync(emailOtpAddress.Trim());
            if (ok) { emailOtpCode = string.Empty; emailResendCooldown = 60; }
            else    emailOtpError = msg ?? "Failed to resend code.";
        }
        finally { isResendingEmail = false; StateHasChanged(); }
    }

    /// <summary>
    /// A code shorter than six characters after trimming is refused before any call; for example "
    /// 12345 " trims to length 5 and shows the 6-digit prompt. Success updates the auth state and
    /// navigates away, and failure shows a lock message or the service text. Any exception,
    /// including a failed provider cast, ends in the generic error.
    /// </summary>
    private async Task VerifyEmailOtp()
    {
        emailOtpError = string.Empty;
        if (string.IsNullOrWhiteSpace(emailOtpCode) || emailOtpCode.Trim().Length < 6)
        { emailOtpError = "Please enter the 6-digit code."; return; }
        isVerifyingEmailOtp = true;
        try
        {
            var (ok, msg) = await authService.LoginWithOtpAsync(new OtpLoginVM
            {
                Email      = emailOtpAddress.Trim(),
                Otp        = emailOtpCode.Trim(),
                RememberMe = emailOtpRememberMe
            });
            // The cast expects the registered provider to be CustomAuthenticationStateProvider,
            // and the success message is what it receives.
            if (ok)
            {
                ((CustomAuthenticationStateProvider)AuthenticationStateProvider).NotifyUserAuthentication(msg);
                NavigateAfterLogin();
            }
            else
            {
                // The lock is detected by a substring match on the service message. On a match the
                // shown text is replaced, and the render appends the support mail link after it.
                emailOtpLocked = msg?.Contains("Account locked due to") == true;
                emailOtpError  = emailOtpLocked
                    ? "Account locked. Please try after 15 minutes or contact "
                    : (msg ?? "Invalid code. Please try again.");
            }
        }
        catch { emailOtpError = "Something went wrong. Please try again."; }
        finally  { isVerifyingEmailOtp = false;  }
    }

    /// <summary>
    /// Returns the pane to the address step. The typed address is kept, so it stays in the input,
    /// and the cooldown is zeroed so the ticker stops counting it.
    /// </summary>
    private void ResetEmailOtp()
    {
        emailOtpSent = false; emailOtpCode = string.Empty;
        emailOtpError = string.Empty;
        emailOtpLocked = false; emailResendCooldown = 0;
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Mobile OTP
    // ─────────────────────────────────────────────────────────────────────────
    private bool   mobileOtpLocked;
    /// <summary>
    /// The mobile flags play the same roles as their email counterparts: sent step, lock link, busy
    /// states and resend cooldown.
    /// </summary>
    private bool   mobileOtpSent;
    private bool   isSendingMobileOtp, isResendingMobile, isVerifyingMobileOtp;


    private int    mobileResendCooldown;

    /// <summary>
    /// Trims the input and removes inner spaces and dashes, so " 12345-67890 " becomes
    /// "1234567890". Other characters, such as parentheses or a plus sign, are left in.
    /// </summary>
    private string NormalizePhone() => mobileNumber.Trim().Replace(" ", "").Replace("-", "");

    private async Task MobileOtpPhoneKeyDown(KeyboardEventArgs e) { if (e.Key == "Enter") await SendMobileOtp(); }
    private async Task MobileOtpCodeKeyDown (KeyboardEventArgs e) { if (e.Key == "Enter") await VerifyMobileOtp(); }

    /// <summary>
    /// After normalising, any number shorter than 10 characters is rejected; longer ones pass. The
    /// fixed "+91" string is prepended before calling the same SendOtpAsync that the email flow
    /// uses. Success starts a 60-second cooldown.
    /// </summary>
    private async Task SendMobileOtp()
    {
        mobileOtpError = string.Empty;
        var phone = NormalizePhone();
        if (phone.Length < 10) { mobileOtpError = "Please enter a valid 10-digit mobile number."; return; }
        isSendingMobileOtp = true;
        try
        {
            var (ok, msg) = await authService.SendOtpAsync("+91" + phone);
            if (ok) { mobileOtpSent = true; mobileResendCooldown = 60; }
            else    mobileOtpError = msg ?? "Failed to send SMS code. Please try again.";
        }
        finally { isSendingMobileOtp = false; }
    }

    /// <summary>
    /// Rebuilds the number from mobileNumber with the same prefix and skips the length check.
    /// Success clears the typed code and restarts the cooldown.
    /// </summary>
    private async Task ResendMobileOtp()
    {
        mobileOtpError = string.Empty;
        isResendingMobile = true;
        try
        {
            var (ok, msg) = await authService.SendOtpAsync("+91" + NormalizePhone());
            if (ok) { mobileOtpCode = string.Empty; mobileResendCooldown = 60; }
            else    mobileOtpError = msg ?? "Failed to resend code.";
        }
        finally { isResendingMobile = false; StateHasChanged(); }
    }

    /// <summary>
    /// Uses the same six-character check and lock handling as the email flow. The prefixed phone
    /// number is carried in the OtpLoginVM Email property.
    /// </summary>
    private async Task VerifyMobileOtp()
    {
        mobileOtpError = string.Empty;
        if (string.IsNullOrWhiteSpace(mobileOtpCode) || mobileOtpCode.Trim().Length < 6)
        { mobileOtpError = "Please enter the 6-digit code."; return; }
        isVerifyingMobileOtp = true;
        try
        {
            var (ok, msg) = await authService.LoginWithOtpAsync(new OtpLoginVM
            {
                Email      = "+91" + NormalizePhone(),
                Otp        = mobileOtpCode.Trim(),
                RememberMe = mobileOtpRememberMe
            });
            if (ok)
            {
                ((CustomAuthenticationStateProvider)AuthenticationStateProvider).NotifyUserAuthentication(msg);
                NavigateAfterLogin();
            }
            else
            {
                mobileOtpLocked = msg?.Contains("Account locked due to") == true;
                mobileOtpError  = mobileOtpLocked
                    ? "Account locked. Please try after 15 minutes or contact "
                    : (msg ?? "Invalid code. Please try again.");
            }
        }
        catch { mobileOtpError = "Something went wrong. Please try again."; }
        finally  { isVerifyingMobileOtp = false;  }
    }

    /// <summary>
    /// Mirrors ResetEmailOtp: it keeps mobileNumber and clears the sent state, code, error, lock
    /// and cooldown.
    /// </summary>
    private void ResetMobileOtp()
    {
        mobileOtpSent = false; mobileOtpCode = string.Empty;
        mobileOtpError = string.Empty;
        mobileOtpLocked = false; mobileResendCooldown = 0;
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Password
    // ─────────────────────────────────────────────────────────────────────────
    private bool pwLocked;
    /// <summary>
    /// isPwLoading disables Sign In and swaps in the spinner. showPassword decides whether the
    /// password input is of type text or password.
    /// </summary>
    private bool isPwLoading;
    private bool showPassword;

    private void TogglePassword() => showPassword = !showPassword;

    /// <summary>
    /// Enter in the password box submits through the same HandleLogin the button uses.
    /// </summary>
    private async Task PwKeyDown(KeyboardEventArgs e) { if (e.Key == "Enter") await HandleLogin(); }

    /// <summary>
    /// Nothing is checked locally; loginModel goes straight to LoginAsync. On failure the service
    /// message is used only to detect a lock, and otherwise a fixed text is shown whatever the
    /// service said. A successful login clears pwLocked before navigating.
    /// </summary>
    private async Task HandleLogin()
    {
        pwError = string.Empty;
        isPwLoading = true;
        try
        {
            var (ok, msg) = await authService.LoginAsync(loginModel);
            if (ok)
            {
                pwLocked = false;
                ((CustomAuthenticationStateProvider)AuthenticationStateProvider).NotifyUserAuthentication(msg);
                NavigateAfterLogin();
            }
            else
            {
                pwLocked = msg?.Contains("Account locked due to") == true;
                pwError  = pwLocked
                    ? "Account locked. Please try after 15 minutes or contact "
                    : "Invalid email or password. Account locks after 5 failed attempts.";
            }
        }
        catch { pwError = "Something went wrong. Please try again."; }
        finally  { isPwLoading = false; }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Markup
    // ─────────────────────────────────────────────────────────────────────────
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers given to the builder are fixed per call site so the renderer can
        // compare one render with the next. Each branch of an if uses its own numbers. Both panes
        // are always emitted and only the "active" class marks the visible one, so values typed in
        // the hidden pane survive a tab switch.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-page");

        // Left-hand showcase panel
        builder.AddMarkupContent(2,
            "<div class=\"login-left\">" +
            "<img src=\"_content/MELNOVO.RetailManagement.UI.Shared/login.png\" alt=\"ValleRia\" class=\"login-left-img\">" +
            "<div class=\"login-left-overlay\">" +
            "<div class=\"login-left-badge\"><span class=\"mi\" style=\"font-size:15px;color:#fff\">verified</span> Trusted by 1,000+ Retailers</div>" +
            "<div class=\"login-left-title\">Your business,<br>simplified.</div>" +
            "<div class=\"login-left-sub\">Manage invoices, inventory, parties &amp; GST compliance — all from one place.</div>" +
            "<div class=\"login-left-dots\">" +
            "<div class=\"login-left-dot active\"></div><div class=\"login-left-dot\"></div><div class=\"login-left-dot\"></div>" +
            "</div></div></div>");

        // Right-hand sign-in panel
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "login-right");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "login-inner");
        builder.AddMarkupContent(7,
            "<div class=\"lp-brand\"><img src=\"_content/MELNOVO.RetailManagement.UI.Shared/valleria-logo.png\" alt=\"ValleRia\" style=\"height:50px;width:180px;object-fit:contain;\"></div>");
        builder.AddMarkupContent(8, "<div class=\"lp-heading\">Welcome back</div>");
        builder.AddMarkupContent(9, "<div class=\"lp-subheading\">Sign in to continue to your workspace.</div>");

        // Tabs
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "lp-tabs");

        builder.OpenElement(12, "button");
        // The tab matching activeTab gets the extra "active" class; clicking either tab goes
        // through SwitchTab.
        builder.AddAttribute(13, "class", "lp-tab " + (activeTab == "email" ? "active" : ""));
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTab("email")));
        builder.AddMarkupContent(15, "<span class=\"mi\" style=\"font-size:15px\">email</span> Email OTP");
        builder.CloseElement();

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "lp-tab " + (activeTab == "password" ? "active" : ""));
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SwitchTab("password")));
        builder.AddMarkupContent(20, "<span class=\"mi\" style=\"font-size:15px\">lock</span> Password");
        builder.CloseElement();

        builder.CloseElement();

        // Email OTP pane
        builder.OpenElement(22, "div");
        // The email pane carries "active" only while activeTab is "email".
        builder.AddAttribute(23, "class", "lp-pane " + (activeTab == "email" ? "active" : ""));

        // AddContent writes the error as text, not markup. Only the fixed mail link is added as
        // markup, and only while the email lock flag is set.
        if (!string.IsNullOrEmpty(emailOtpError))
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "lp-alert lp-alert-error");
            builder.AddMarkupContent(26, "<span class=\"mi\" style=\"font-size:16px;margin-top:1px\">error</span>");
            builder.OpenElement(27, "span");
            builder.AddContent(28, emailOtpError);
            if (emailOtpLocked)
                builder.AddMarkupContent(29, "<a href=\"mailto:support@retailsuite.example\">support@retailsuite.example</a>");
            builder.CloseElement();
            builder.CloseElement();
        }

        // emailOtpSent chooses between the address step (first dot done) and the code step (both
        // dots done).
        if (!emailOtpSent)
        {
            builder.AddMarkupContent(30,
                "<div class=\"lp-steps\"><div class=\"lp-step-dot done\"></div><div class=\"lp-step-dot\"></div></div>");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "lp-input-wrap");
            builder.AddMarkupContent(33, "<label class=\"lp-label\">Email Address</label>");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "class", "lp-input");
            builder.AddAttribute(36, "type", "email");
            builder.AddAttribute(37, "placeholder", "you@example.com");
            builder.AddAttribute(38, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, EmailOtpEmailKeyDown));
            builder.AddAttribute(39, "autocomplete", "email");
            // The value attribute, the oninput binder and SetUpdatesAttributeName together form a
            // two-way binding. It writes emailOtpAddress on every keystroke rather than when the
            // field loses focus, and tells the renderer that the browser changes value itself.
            builder.AddAttribute(40, "value", BindConverter.FormatValue(emailOtpAddress));
            builder.AddAttribute(41, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => emailOtpAddress = value, emailOtpAddress));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "lp-btn");
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendEmailOtp));
            // The button is disabled, with a spinner and "Sending..." label, while a send is in
            // flight.
            builder.AddAttribute(46, "disabled", isSendingEmailOtp);
            if (isSendingEmailOtp)
            {
                builder.AddMarkupContent(47, "<span class=\"lp-spin\"></span>");
                builder.AddMarkupContent(48, "<span>Sending...</span>");
            }
            else
            {
                builder.AddMarkupContent(49, "<span class=\"mi\" style=\"font-size:16px\">send</span>");
                builder.AddMarkupContent(50, "<span>Send Code</span>");
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(51,
                "<div class=\"lp-steps\"><div class=\"lp-step-dot done\"></div><div class=\"lp-step-dot done\"></div></div>");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "lp-alert lp-alert-success");
            builder.AddMarkupContent(54, "<span class=\"mi\" style=\"font-size:16px;margin-top:1px\">mark_email_read</span>");
            builder.OpenElement(55, "span");
            builder.AddContent(56, "Code sent to ");
            builder.OpenElement(57, "strong");
            builder.AddContent(58, emailOtpAddress);
            builder.CloseElement();
            builder.AddContent(59, ". Check spam too.");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "lp-input-wrap");
            builder.AddMarkupContent(63, "<label class=\"lp-label\">6-digit Code</label>");
            builder.OpenElement(64, "input");
            builder.AddAttribute(65, "class", "lp-input lp-otp-input");
            builder.AddAttribute(66, "type", "text");
            // maxlength 6 matches the length check in VerifyEmailOtp. The numeric input mode and
            // one-time-code autocomplete let supporting browsers show a number pad and offer a
            // received code.
            builder.AddAttribute(67, "maxlength", "6");
            builder.AddAttribute(68, "placeholder", "——————");
            builder.AddAttribute(69, "inputmode", "numeric");
            builder.AddAttribute(70, "autocomplete", "one-time-code");
            builder.AddAttribute(71, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, EmailOtpCodeKeyDown));
            builder.AddAttribute(72, "value", BindConverter.FormatValue(emailOtpCode));
            builder.AddAttribute(73, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => emailOtpCode = value, emailOtpCode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "lp-row");

            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "class", "lp-resend-btn");
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResendEmailOtp));
            // Resend is disabled while a resend is running or the cooldown is above zero. The
            // label then shows the seconds left, for example "Resend (42 s)", and the ticker's
            // rerenders keep it current.
            builder.AddAttribute(80, "disabled", isResendingEmail || emailResendCooldown > 0);
            if (isResendingEmail)
            {
                builder.AddMarkupContent(81, "<span>Resending...</span>");
            }
            else if (emailResendCooldown > 0)
            {
                builder.OpenElement(82, "span");
                builder.AddContent(83, "Resend (");
                builder.AddContent(84, emailResendCooldown);
                builder.AddContent(85, " s)");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(86, "<span>Resend Code</span>");
            }
            builder.CloseElement();

            builder.OpenElement(88, "label");
            builder.AddAttribute(89, "class", "lp-remember");
            builder.OpenElement(90, "input");
            builder.AddAttribute(91, "type", "checkbox");
            // Checkbox binding uses checked with onchange, so emailOtpRememberMe changes only when
            // the box is toggled.
            builder.AddAttribute(92, "checked", BindConverter.FormatValue(emailOtpRememberMe));
            builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => emailOtpRememberMe = value, emailOtpRememberMe));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(94, " Remember me");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "class", "lp-btn");
            builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerifyEmailOtp));
            builder.AddAttribute(99, "disabled", isVerifyingEmailOtp);
            if (isVerifyingEmailOtp)
            {
                builder.AddMarkupContent(100, "<span class=\"lp-spin\"></span>");
                builder.AddMarkupContent(101, "<span>Signing in...</span>");
            }
            else
            {
                builder.AddMarkupContent(102, "<span class=\"mi\" style=\"font-size:16px\">login</span>");
                builder.AddMarkupContent(103, "<span>Verify &amp; Sign In</span>");
            }
            builder.CloseElement();

            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "class", "lp-btn-ghost");
            // Goes back to the address step through ResetEmailOtp.
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetEmailOtp));
            builder.AddMarkupContent(108, "← Use a different email");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Password pane
        builder.OpenElement(110, "div");
        // The password pane carries "active" only while activeTab is "password".
        builder.AddAttribute(111, "class", "lp-pane " + (activeTab == "password" ? "active" : ""));

        if (!string.IsNullOrEmpty(pwError))
        {
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "lp-alert lp-alert-error");
            builder.AddMarkupContent(114, "<span class=\"mi\" style=\"font-size:16px;margin-top:1px\">error</span>");
            builder.OpenElement(115, "span");
            builder.AddContent(116, pwError);
            // The support link is appended only when the last password failure was recognised as a
            // lock.
            if (pwLocked)
                builder.AddMarkupContent(117, "<a href=\"mailto:support@retailsuite.example\">support@retailsuite.example</a>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "lp-input-wrap");
        builder.AddMarkupContent(120, "<label class=\"lp-label\">Email</label>");
        builder.OpenElement(121, "input");
        builder.AddAttribute(122, "class", "lp-input");
        builder.AddAttribute(123, "type", "email");
        builder.AddAttribute(124, "placeholder", "you@example.com");
        builder.AddAttribute(125, "autocomplete", "username");
        builder.AddAttribute(126, "value", BindConverter.FormatValue(loginModel.Email));
        builder.AddAttribute(127, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => loginModel.Email = value, loginModel.Email));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "lp-input-wrap");
        builder.AddMarkupContent(131, "<label class=\"lp-label\">Password</label>");
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "style", "position:relative");
        builder.OpenElement(134, "input");
        builder.AddAttribute(135, "class", "lp-input");
        // showPassword decides whether the browser masks the typed password; the icon below shows
        // the matching state.
        builder.AddAttribute(136, "type", showPassword ? "text" : "password");
        builder.AddAttribute(137, "style", "padding-right:42px");
        builder.AddAttribute(138, "placeholder", "Enter your password");
        builder.AddAttribute(139, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, PwKeyDown));
        builder.AddAttribute(140, "autocomplete", "current-password");
        builder.AddAttribute(141, "value", BindConverter.FormatValue(loginModel.Password));
        builder.AddAttribute(142, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => loginModel.Password = value, loginModel.Password));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(144, "button");
        builder.AddAttribute(145, "class", "lp-pw-toggle");
        builder.AddAttribute(146, "type", "button");
        builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePassword));
        // tabindex -1 keeps the visibility toggle out of keyboard tab order, so Tab moves from the
        // password straight on.
        builder.AddAttribute(148, "tabindex", "-1");
        builder.OpenElement(149, "span");
        builder.AddAttribute(150, "class", "mi");
        builder.AddAttribute(151, "style", "font-size:20px");
        builder.AddContent(152, showPassword ? "visibility_off" : "visibility");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "lp-row");
        builder.AddAttribute(156, "style", "margin-bottom:18px");
        builder.OpenElement(157, "label");
        builder.AddAttribute(158, "class", "lp-remember");
        builder.OpenElement(159, "input");
        builder.AddAttribute(160, "type", "checkbox");
        // RememberMe is written into loginModel and sent with the password login.
        builder.AddAttribute(161, "checked", BindConverter.FormatValue(loginModel.RememberMe));
        builder.AddAttribute(162, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => loginModel.RememberMe = value, loginModel.RememberMe));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(163, " Keep me signed in");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(165, "button");
        builder.AddAttribute(166, "class", "lp-btn");
        builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogin));
        // Disabled, with the "Signing in..." spinner, while LoginAsync is in flight.
        builder.AddAttribute(168, "disabled", isPwLoading);
        if (isPwLoading)
        {
            builder.AddMarkupContent(169, "<span class=\"lp-spin\"></span>");
            builder.AddMarkupContent(170, "<span>Signing in...</span>");
        }
        else
        {
            builder.AddMarkupContent(171, "<span class=\"mi\" style=\"font-size:16px\">login</span>");
            builder.AddMarkupContent(172, "<span>Sign In</span>");
        }
        builder.CloseElement();

        builder.CloseElement();

        // Footer
        builder.AddMarkupContent(173, "<hr class=\"lp-divider\">");
        builder.AddMarkupContent(174,
            "<div class=\"lp-footer\">Forgot your password? Sign in with <strong>Email OTP</strong> above — no password needed.</div>");

        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "lp-footer");
        builder.AddAttribute(177, "style", "margin-top:10px");
        builder.AddMarkupContent(178, "New to ValleRia? ");
        builder.OpenElement(179, "a");
        builder.AddAttribute(180, "href", "https://www.retailsuite.example/Onboarding/Plans");
        // The link opens in a new tab only when running in the browser. Elsewhere the null value
        // leaves the target attribute out of the rendered element.
        builder.AddAttribute(181, "target", OperatingSystem.IsBrowser() ? "_blank" : null);
        builder.AddAttribute(182, "rel", "noopener noreferrer");
        builder.AddContent(183, "Register here");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

   
    /// <summary>
    /// Created in OnInitialized, so it is null until then; Dispose tolerates that.
    /// </summary>
    private Timer? _ticker;
    /// <summary>
    /// Stops the one-second ticker so it no longer decrements cooldowns or asks this component to
    /// render.
    /// </summary>
    public void Dispose() => _ticker?.Dispose();
}
