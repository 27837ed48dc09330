/*
 * Runs a step-by-step Blazor form that loads a store's setup status, builds a list of steps from
 * it and from the mode, checks each step when the person tries to move on, and saves at the end.
 * LoadAsync fills `_model`, sets the money text boxes, calls BuildSteps and then takes
 * `_originalKey`. Every render and save reads that state, so the form is only drawn once loading
 * has finished. SaveAsync first re-checks every step. It sends the store update only when StateKey
 * differs from `_originalKey`, then sends opening money only when those boxes changed, and then
 * posts the completed-setup marker. Rendering is done by hand in BuildRenderTree, and each helper
 * opens its own region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.Common.Domain.APIs;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.Domain.DTOs;
using MELNOVO.RetailManagement.UI.Shared.Common;
using MELNOVO.RetailManagement.UI.Shared.Interfaces;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Stores
{
    /// <summary>
    /// Fills in a shop's details step by step.
    ///
    /// Two modes share this one screen:
    ///   <see cref="SetupMode.Onboarding"/> - a shop nobody has set up yet.
    ///       Asks only for what is missing and lets the person skip without
    ///       filling anything in.
    ///   Editing - shows every page so any detail can be corrected.
    /// </summary>
    public class StoreSetupStepper : BaseComponent
    {
        /// <summary>
        /// Starts true because Blazor renders once before the awaited load in OnInitializedAsync
        /// finishes. That first render must show the spinner rather than reach `Current` on an
        /// empty `_steps`.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// A non-null `_loadError` replaces the whole body with the error panel. `_saveError` is
        /// shown above the current step and is cleared by Next, Back and the skip-money button.
        /// </summary>
        private string? _loadError;
        private string? _saveError;

        /// <summary>
        /// Begins with an empty BankDetails so the bank inputs, which dereference BankDetails with
        /// `!`, always have an object. LoadAsync later replaces the whole model.
        /// </summary>
        private UpdateStore _model = new() { BankDetails = new BankDetails() };
        /// <summary>
        /// A snapshot of StateKey, taken after loading and again after each successful store
        /// update. SaveAsync compares against it to decide whether the EditStore request is sent at
        /// all.
        /// </summary>
        private string _originalKey = string.Empty;

        /// <summary>
        /// Extra holds caller-supplied content. When present it is always the last step, and
        /// SaveAsync leaves it out of validation because this class has no rules for it.
        /// </summary>
        private enum Step { Shop, Bank, Money, Extra }

        /// <summary>
        /// The ordered steps to show; `_index` is the position in them. `Current` and `IsLast` read
        /// both, so `_index` has to stay between 0 and Count-1. Back and NextOrSaveAsync only move
        /// it inside that range, and SaveAsync sets it with IndexOf on a step already in the list.
        /// </summary>
        private List<Step> _steps = new();
        private int _index;

        // Which of the shop's own details are actually missing. A store that
        // already has its PAN does not get asked for its PAN.
        private bool _askName;
        private bool _askBusinessType;
        private bool _askState;
        private bool _askAddress;
        private bool _askGst;
        private bool _askPan;
        private bool _askDrugLicense;

        // GST registration is a yes/no that the rest of the form follows:
        // a shop that says yes must give its GSTIN, one that says no never sees it.
        private bool? _gstChoice;
        /// <summary>
        /// True while PAN holds a value taken from the GSTIN. OnGstinInput may overwrite PAN only
        /// in that state or when PAN is empty, and OnPanInput clears it.
        /// </summary>
        private bool _panAutofilled;

        /// <summary>
        /// Steps whose error messages are shown. A step is added only after it fails a Next or Save
        /// check and is never removed, so from then on its messages update live as the person
        /// types.
        /// </summary>
        private readonly HashSet<Step> _showErrors = new();

        // What was typed, as typed. Kept apart from the model because the money
        // step is optional - typing nothing must not count as "set it to zero".
        private string _cashText = string.Empty;
        private string _bankText = string.Empty;
        /// <summary>
        /// Only loaded when editing with view permission. When it stays null, the money step leaves
        /// out the note about what the books currently show.
        /// </summary>
        private OpeningBalanceStatus? _openingStatus;
        /// <summary>
        /// The text the loaded figures were formatted into. SaveOpeningMoneyAsync compares the
        /// boxes against these, so an unchanged box is not sent again. In onboarding they stay
        /// empty, so any typed amount counts as a change.
        /// </summary>
        private string _enteredCashText = string.Empty;
        private string _enteredBankText = string.Empty;

        // Whether this login may record opening money.
        private bool _canSaveMoney;

        [Inject] private IAPIService ApiService { get; set; } = default!;
        [Inject] private IAuthorizationService AuthorizationService { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthState { get; set; } = default!;

        /// <summary>
        /// Read through IsOnboarding while loading, building steps and rendering. BuildSteps
        /// branches on it only during a load, so changing it afterwards does not rebuild the steps.
        /// </summary>
        [Parameter] public SetupMode Mode { get; set; }

        /// <summary>
        /// Tells the host to close. <c>true</c> when the details were saved,
        /// <c>false</c> when they were left alone.
        /// </summary>
        [Parameter] public EventCallback<bool> OnFinished { get; set; }

        /// <summary>
        /// Lets the industry screens add their own questions without making this
        /// screen know their types. Whatever the caller puts here is shown as the
        /// last step.
        /// </summary>
        [Parameter] public RenderFragment? ExtraSteps { get; set; }

        /// <summary>
        /// Heading used for the Extra step by the default arm of StepTitle.
        /// </summary>
        [Parameter] public string ExtraStepTitle { get; set; } = "More";

        private bool IsOnboarding => Mode == SetupMode.Onboarding;
        /// <summary>
        /// Throws on an empty list. Render only reaches it through RenderForm, which runs only when
        /// `_steps` has at least one entry.
        /// </summary>
        private Step Current => _steps[_index];
        private bool IsLast => _index == _steps.Count - 1;

        // ------------------------------------------------------------------
        // Loading
        // ------------------------------------------------------------------

        protected override async Task OnInitializedAsync()
        {
            // The whole screen depends on this one load; nothing else is fetched on first show.
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Resetting both fields here lets the "Try again" button on the error panel run the
            // same load again from a clean state.
            _loading = true;
            _loadError = null;

            try
            {
                // One request returns both the store and the flags BuildSteps needs, such as
                // HasOpeningBalance.
                var result = await ApiService.GetAsync<ResponseModel<StoreSetupStatus>>("api/store/SetupStatus");

                // A missing store is treated like a failed call. The server's message is shown
                // when there is one, otherwise a fixed text.
                if (result?.IsSuccess != true || result.Data?.Store == null)
                {
                    _loadError = result?.Message ?? "We could not load your shop details.";
                    return;
                }

                var status = result.Data;
                // Not null here because the check above returned early when Store was null.
                var store = status.Store!;

                // Every string is turned from null into "" so the inputs and StateKey see the same
                // empty value. Normalise later sets an empty DrugLicenseNo to null, but
                // string.Join writes null and "" alike, so the key does not change because of it.
                _model = new UpdateStore
                {
                    Id = store.Id,
                    StoreName = store.StoreName ?? string.Empty,
                    Address = store.Address ?? string.Empty,
                    IndustryType = store.IndustryType,
                    IsGSTRegistered = store.IsGSTRegistered,
                    GSTIN = store.GSTIN ?? string.Empty,
                    PAN = store.PAN ?? string.Empty,
                    DrugLicenseNo = store.DrugLicenseNo ?? string.Empty,
                    StateCode = store.StateCode ?? string.Empty,
                    BankDetails = new BankDetails
                    {
                        BankName = store.BankDetails?.BankName ?? string.Empty,
                        AccountHolderName = store.BankDetails?.AccountHolderName ?? string.Empty,
                        AccountNo = store.BankDetails?.AccountNo ?? string.Empty,
                        IFSC = store.BankDetails?.IFSC ?? string.Empty,
                        UPIID = store.BankDetails?.UPIID ?? string.Empty
                    }
                };

                // Permissions are checked against the signed-in user from the authentication
                // state, not passed in by the host.
                var auth = await AuthState.GetAuthenticationStateAsync();
                var principal = auth.User;

                // Seeing the opening figures and saving them are separate
                // permissions.
                var canView = (await AuthorizationService.AuthorizeAsync(principal, "JournalEntryFeature.View")).Succeeded;
                // Saving money is only checked later, in SaveOpeningMoneyAsync. The money step is
                // still shown to a login without this permission, and that login gets a warning
                // instead of a save.
                _canSaveMoney = (await AuthorizationService.AuthorizeAsync(principal, "JournalEntryFeature.Add")).Succeeded;

                // Onboarding never fetches the opening status. The entered-text fields therefore
                // stay empty there, and any amount typed counts as new.
                if (!IsOnboarding && canView)
                {
                    try
                    {
                        // Wrapped in its own try so a failure here leaves the store details loaded
                        // and the form usable.
                        var opening = await ApiService.GetAsync<ResponseModel<OpeningBalanceStatus>>("api/ownermoney/ViewOpeningBalanceStatus");

                        if (opening?.IsSuccess == true && opening.Data != null)
                        {
                            _openingStatus = opening.Data;
                            // What was entered today is loaded into the inputs, so
                            // opening the wizard and pressing Save does not quietly
                            // re-record it.
                            _cashText = _enteredCashText = FormatMoney(opening.Data.EnteredCash);
                            // For example, EnteredBank 1200.50 becomes "1200.5" in both the bank
                            // box and `_enteredBankText`, so an untouched box compares equal at
                            // save time.
                            _enteredBankText = _bankText = FormatMoney(opening.Data.EnteredBank);
                        }
                    }
                    catch
                    {
                        // The screen still works without this - it is a nice to have,
                        // not something the person came here for.
                    }
                }

                // Runs after `_model` is filled because BuildSteps reads it. `_originalKey` must
                // come after BuildSteps because StateKey reads `_gstChoice`, which BuildSteps
                // sets.
                BuildSteps(status);
                _originalKey = StateKey();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // The filter above lets cancellation pass through uncaught. Any other failure
                // shows this fixed message no matter what went wrong.
                _loadError = "We could not load your shop details. Please check your internet and try again.";
            }
            finally
            {
                // Runs on the early return for a failed response too, so the spinner is always
                // replaced by either the form or the error panel.
                _loading = false;
            }
        }

        /// <summary>
        /// Works out which pages a person actually has to look at.
        ///
        /// Onboarding asks only for what is genuinely missing. Editing an existing
        /// shop always shows every page.
        /// </summary>
        private void BuildSteps(StoreSetupStatus status)
        {
            // Works from the freshly loaded model, not from `status.Store`, so the same trimmed,
            // null-free values drive both the questions and the form.
            var store = _model;
            var medical = IsMedical(store.IndustryType);

            // A new list on every load, so pressing "Try again" cannot leave duplicate steps
            // behind.
            _steps = new List<Step>();

            if (IsOnboarding)
            {
                // Name and business type are never asked during onboarding, so Errors never
                // reports a missing name in this mode.
                _askName = _askBusinessType = false;
                _askAddress = string.IsNullOrWhiteSpace(store.Address);
                _askState = string.IsNullOrWhiteSpace(store.StateCode);
                _askGst = string.IsNullOrWhiteSpace(store.GSTIN);
                _askPan = string.IsNullOrWhiteSpace(store.PAN);
                // The drug licence is asked only of a pharmacy or healthcare store that has none
                // yet.
                _askDrugLicense = medical && string.IsNullOrWhiteSpace(store.DrugLicenseNo);

                // Only yes or unanswered. A shop already marked as registered is
                // not asked to restate it.
                _gstChoice = store.IsGSTRegistered ? true : (bool?)null;

                // All the missing shop questions share a single page.
                if (_askAddress || _askState || _askGst || _askPan || _askDrugLicense)
                {
                    // For example, a store with an address and a state but no GSTIN or PAN gets a
                    // Shop step showing only the GST question and the PAN box.
                    _steps.Add(Step.Shop);
                }

                // The Bank step is never added in onboarding. If the shop details are complete and
                // an opening balance exists, only Extra can be added; with no ExtraSteps the list
                // stays empty and the "all set" panel is shown.
                if (!status.HasOpeningBalance)
                {
                    _steps.Add(Step.Money);
                }
            }
            else
            {
                // Editing shows every question. `_askDrugLicense` is true here, but
                // ShowDrugLicense still checks the industry, so switching the type to Pharmacy
                // brings up the field on the next render.
                _askName = _askBusinessType = _askState = _askAddress = _askGst = _askPan = true;
                _askDrugLicense = true;
                // Editing starts from an explicit yes or no, so Normalise always writes
                // IsGSTRegistered back in this mode.
                _gstChoice = store.IsGSTRegistered;

                _steps.Add(Step.Shop);
                _steps.Add(Step.Bank);
                _steps.Add(Step.Money);
            }

            if (ExtraSteps != null)
            {
                // Added after both branches, so Extra is always the last step, and its presence
                // alone keeps the list from being empty.
                _steps.Add(Step.Extra);
            }
        }

        // ------------------------------------------------------------------
        // Which questions show
        // ------------------------------------------------------------------

        private bool ShowDrugLicense => _askDrugLicense && IsMedical(_model.IndustryType);

        /// <summary>
        /// GSTIN is only asked of a shop that holds one. Showing an empty GSTIN
        /// box to someone who does not have a GSTIN invites a made-up value.
        /// </summary>
        private bool ShowGstin => _askGst && (_gstChoice ?? false);

        /// <summary>
        /// Checks the format only; the checksum is checked separately in GstinLooksMistyped. It
        /// reads `_model.GSTIN` even while the GSTIN box is hidden.
        /// </summary>
        private bool GstinIsValid => GSTHelper.IsValidGstinFormat(_model.GSTIN);

        /// <summary>
        /// Pharmacy and Healthcare are the two types that count as medical.
        /// </summary>
        private static bool IsMedical(IndustryTypeEnum type)
            => type is IndustryTypeEnum.Pharmacy or IndustryTypeEnum.Healthcare;

        /// <summary>
        /// One shared label source keeps the wizard and setup guide from
        /// drifting apart when a business type is added or reworded.
        /// </summary>
        private static string BusinessTypeLabel(IndustryTypeEnum type) =>
            IndustryTypeLabels.For(type);

        /// <summary>
        /// Sorted by the value (the state name), so the drop-down lists names alphabetically. The
        /// key is what gets stored in StateCode.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> States =>
            GSTHelper.IndianStateCodeMap.OrderBy(x => x.Value);

        // ------------------------------------------------------------------
        // Wording
        //
        // Plain short headings.
        // ------------------------------------------------------------------

        private string StepTitle(Step s) => s switch
        {
            Step.Shop => "Your shop",
            Step.Bank => "Bank & UPI",
            Step.Money => "Opening money",
            _ => ExtraStepTitle
        };

        /// <summary>
        /// Extra gets an empty hint, which RenderForm checks for and skips, so no empty paragraph
        /// is drawn.
        /// </summary>
        private string StepHint(Step s) => s switch
        {
            Step.Shop => IsOnboarding
                ? "A few details for your bills. You can change them later."
                : "These details appear on your bills.",
            Step.Bank => "Optional. You can add this later.",
            Step.Money => "So your books start with the right amounts.",
            _ => string.Empty
        };

        private void OnGstChoice(bool yes)
        {
            // A "No" answer only hides the GSTIN box. The number is cleared in Normalise at save
            // time, and StateKey ignores it while the answer is No.
            _gstChoice = yes;
            // Swapping leaves the numbers the shop owner already typed alone, so
            // the answer can be corrected without retyping them.
        }

        /// <summary>
        /// Uppercase input, and fill in the two things a GSTIN determines.
        /// A shop that types its GSTIN has already told us its state and its PAN,
        /// so asking for both again is pure waste.
        /// </summary>
        private void OnGstinInput(string? value)
        {
            // Spaces are removed and letters upper-cased before storing, so the box shows the
            // cleaned text. For example, "22 aaaaa0000a1z5" becomes "22AAAAA0000A1Z5".
            var gstin = (value ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            _model.GSTIN = gstin;

            // Partial input stops here, so state and PAN are left alone until the whole GSTIN has
            // a valid format.
            if (!GSTHelper.IsValidGstinFormat(gstin))
            {
                return;
            }

            var state = GSTHelper.GetStateCodeFromGSTIN(gstin);
            // Only a recognised state code overwrites StateCode; an unknown one leaves the earlier
            // choice in place.
            if (GSTHelper.IsKnownStateCode(state))
            {
                _model.StateCode = state!;
            }

            // For example, if PAN was typed by hand, `_panAutofilled` is false and PAN is not
            // empty, so a new GSTIN leaves it alone. If PAN was filled from a previous GSTIN, each
            // new valid GSTIN refreshes it.
            if (string.IsNullOrWhiteSpace(_model.PAN) || _panAutofilled)
            {
                // A null result becomes "", and the flag is still set, so the next valid GSTIN is
                // allowed to fill the empty PAN.
                _model.PAN = GSTHelper.PanFromGstin(gstin) ?? string.Empty;
                _panAutofilled = true;
            }
        }

        /// <summary>
        /// Once someone types a PAN themselves it stops being the "guessed"
        /// value, so a later GSTIN edit will not overwrite their answer.
        /// </summary>
        private void OnPanInput(string? value)
        {
            // Cleaned the same way as the GSTIN. Clearing the flag makes this value permanent
            // against later GSTIN edits, even when the person empties the box; in that case an
            // empty PAN is filled again on the next valid GSTIN.
            _model.PAN = (value ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            _panAutofilled = false;
        }

        private void OnIfscInput(string? value)
        {
            // BankDetails is never null here because both the initial model and the loaded model
            // create one.
            _model.BankDetails!.IFSC = (value ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
        }

        // ------------------------------------------------------------------
        // Answers
        //
        // Everything is collected first and only reported when the person tries
        // to move on. Red text under a box the moment it loads reads as "you did
        // something wrong", which is wrong when you have not started.
        // ------------------------------------------------------------------

        private Dictionary<string, string> Errors(Step step)
        {
            // Builds a new dictionary on every call. The keys are the field names that Err and
            // ErrorLine look up. Bank and Extra have no case, so they always pass.
            var e = new Dictionary<string, string>();
            var store = _model;

            switch (step)
            {
                case Step.Shop:
                    if (_askName && string.IsNullOrWhiteSpace(store.StoreName))
                    {
                        e["name"] = "Please enter your shop's name.";
                    }
                    if (_askAddress && string.IsNullOrWhiteSpace(store.Address))
                    {
                        e["address"] = "Please write your shop's address. It is printed on your bills.";
                    }
                    // The state error is held back while the GSTIN has a valid format, because
                    // OnGstinInput fills the state from such a GSTIN.
                    if (_askState && string.IsNullOrWhiteSpace(store.StateCode) && !GstinIsValid)
                    {
                        e["state"] = "Please choose your state.";
                    }
                    // GSTIN errors exist only while the box is shown, so choosing No removes them
                    // at once.
                    if (ShowGstin)
                    {
                        if (string.IsNullOrWhiteSpace(store.GSTIN))
                        {
                            e["gstin"] = "Please enter your GSTIN, or choose No.";
                        }
                        else if (!GstinIsValid)
                        {
                            e["gstin"] = "This does not look like a GSTIN. It has 15 letters and numbers, like 22AAAAA0000A1Z5.";
                        }
                    }
                    // PAN is optional: an empty box passes and only a non-empty one is checked.
                    if (_askPan && !string.IsNullOrWhiteSpace(store.PAN) && !GSTHelper.IsValidPan(store.PAN))
                    {
                        e["pan"] = "PAN has 10 characters, like ABCDE1234F.";
                    }
                    break;

                case Step.Money:
                    // An empty box passes, because TryParseMoney returns true for it. The parsed
                    // value is thrown away here; SaveOpeningMoneyAsync parses again.
                    if (!TryParseMoney(_cashText, out _, out var cashError)) e["cash"] = cashError!;
                    if (!TryParseMoney(_bankText, out _, out var bankError)) e["bank"] = bankError!;
                    break;
            }

            return e;
        }

        /// <summary>
        /// The GSTIN has the right shape but its check character does not match,
        /// so one character is probably mistyped. This is only a warning; the
        /// owner can still continue.
        /// </summary>
        private bool GstinLooksMistyped =>
            ShowGstin && GstinIsValid && !GSTHelper.HasValidGstinChecksum(_model.GSTIN);

        /// <summary>
        /// Returns a message only for the current step, and only once that step is in
        /// `_showErrors`. Errors is recomputed on each call, so fixing a field clears its message
        /// on the next render.
        /// </summary>
        private string? Err(string field)
            => _showErrors.Contains(Current) && Errors(Current).TryGetValue(field, out var m) ? m : null;

        /// <summary>
        /// Accepts what a person actually types: "25,000", "25000", an empty box.
        /// </summary>
        private static bool TryParseMoney(string? text, out decimal? value, out string? error)
        {
            // Both outputs are set first so that every return path leaves them defined.
            value = null;
            error = null;

            // Strips the rupee sign, commas and spaces. For example, "₹ 25,000" becomes "25000".
            var cleaned = (text ?? string.Empty)
                .Replace("₹", string.Empty)
                .Replace(",", string.Empty)
                .Replace(" ", string.Empty);

            // An empty box succeeds with a null value, which callers treat as "nothing entered",
            // not as zero.
            if (cleaned.Length == 0)
            {
                return true;
            }

            // Invariant culture makes "." the decimal point. NumberStyles.Number accepts a leading
            // minus sign, so "-5" parses and is rejected by the check below.
            if (!decimal.TryParse(cleaned, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out var parsed))
            {
                error = "Please type numbers only, like 25000.";
                return false;
            }

            if (parsed < 0)
            {
                error = "The amount cannot be below zero.";
                return false;
            }

            // The limit is inclusive: exactly 1,000,000,000 is accepted.
            if (parsed > 1_000_000_000)
            {
                error = "That amount looks too big. Please check it.";
                return false;
            }

            // Math.Round's default rounds a midpoint to the even digit, so 10.125 becomes 10.12
            // and 10.135 becomes 10.14.
            value = Math.Round(parsed, 2);
            return true;
        }

        /// <summary>
        /// "0.##" drops trailing zeros: 25000.00 gives "25000" and 1200.50 gives "1200.5". A null
        /// amount leaves the box empty.
        /// </summary>
        private static string FormatMoney(decimal? v)
            => v.HasValue ? v.Value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

        // ------------------------------------------------------------------
        // Moving around and saving
        // ------------------------------------------------------------------

        private async Task NextOrSaveAsync()
        {
            // Ignores a second submit while a save is running.
            if (IsBusy)
            {
                return;
            }

            _saveError = null;

            // A failing step stays where it is; StepIsValid has already made its errors visible.
            if (!StepIsValid(Current))
            {
                return;
            }

            if (IsLast)
            {
                await SaveAsync(skipMoney: false);
            }
            else
            {
                // Moving forward checks only the step being left; SaveAsync checks the others
                // again before saving.
                _index++;
            }
        }

        private bool StepIsValid(Step step)
        {
            if (Errors(step).Count == 0)
            {
                return true;
            }

            // Adding the step here is what turns its error messages on.
            _showErrors.Add(step);
            return false;
        }

        private void Back()
        {
            _saveError = null;

            // Back never checks anything and stops at the first step.
            if (_index > 0)
            {
                _index--;
            }
        }

        /// <summary>
        /// The way out that must never feel like a punishment.
        /// Onboarding records that the person has seen the setup before closing.
        /// </summary>
        public async Task DismissAsync()
        {
            // Closing while a save is in flight is ignored, so the host is not told "not saved" in
            // the middle of a save.
            if (IsBusy)
            {
                return;
            }

            if (IsOnboarding)
            {
                // In onboarding the setup is marked as seen even though nothing was saved; editing
                // closes without any request.
                await MarkSeenAsync();
            }

            await OnFinished.InvokeAsync(false);
        }

        /// <summary>
        /// Saves the details and leaves opening money for later.
        /// </summary>
        private async Task SaveWithoutMoneyAsync()
        {
            if (IsBusy)
            {
                return;
            }

            _saveError = null;
            // Goes through the same save path, but leaves the money step out of both checking and
            // sending.
            await SaveAsync(skipMoney: true);
        }

        private async Task MarkSeenAsync()
        {
            try
            {
                // An empty body is posted. Any failure is swallowed so that dismissing or
                // finishing a save is never blocked by it.
                await ApiService.PostAsync<ResponseModel<object>>("api/store/CompleteSetup", new { });
            }
            catch
            {
                // Saving the shop details matters more than recording this.
            }
        }

        /// <summary>
        /// Saves whatever changed and nothing that did not.
        ///
        /// The store update and the opening money go in separate requests, and
        /// the store is only sent when something on it changed.
        /// </summary>
        private async Task SaveAsync(bool skipMoney)
        {
            // Check every page first and go back to the first one with a problem.
            foreach (var step in _steps.Where(s => s != Step.Extra))
            {
                // With skipMoney, an invalid amount on the money page does not stop the rest from
                // saving.
                if (skipMoney && step == Step.Money)
                {
                    continue;
                }
                // Steps are checked in list order and the first failing one becomes current. For
                // example, if Shop is fine and the cash box holds "abc", the form jumps to the
                // money step with its errors shown.
                if (Errors(step).Count > 0)
                {
                    _showErrors.Add(step);
                    _index = _steps.IndexOf(step);
                    return;
                }
            }

            // Set only on the last line of the delegate. An early return after a failed store
            // update leaves it false, so no success message or `OnFinished(true)` follows and the
            // save error stays on screen.
            var saved = false;

            await RunBusy(async () =>
            {
                // Runs before the key comparison and the request, so cleaned values are sent. With
                // the GST answer No, the GSTIN is cleared here.
                Normalise();

                // For example, changing only the bank name changes the key and sends the request.
                // Adding only a trailing space to the address does not, because StateKey trims, so
                // nothing is sent.
                if (StateKey() != _originalKey)
                {
                    var result = await ApiService.PutAsync<ResponseModel<GetStore>>("api/store/EditStore", _model);

                    if (result?.IsSuccess != true)
                    {
                        _saveError = result?.Message ?? "We could not save your shop details. Please try again.";
                        // Returns to the Shop page so the error sits next to the store details
                        // when that page exists; otherwise the form stays on the current step.
                        _index = _steps.IndexOf(Step.Shop) >= 0 ? _steps.IndexOf(Step.Shop) : _index;
                        return;
                    }

                    // Refreshed so that a later save in the same session compares against what was
                    // just stored.
                    _originalKey = StateKey();
                }

                // Money is sent only when the money step is in the list and was not skipped. An
                // onboarding store that already has an opening balance has no money step.
                if (!skipMoney && _steps.Contains(Step.Money))
                {
                    await SaveOpeningMoneyAsync();
                }

                // Called after a successful save in both modes, not only in onboarding.
                await MarkSeenAsync();

                saved = true;
            });

            if (!saved)
            {
                return;
            }

            ShowSuccess("Your shop details are saved", 1500);
            await OnFinished.InvokeAsync(true);
        }

        /// <summary>
        /// Sends opening money only when it was changed.
        ///
        /// A failure here is shown as a warning and is not fatal, because the shop
        /// details have already been saved.
        /// </summary>
        private async Task SaveOpeningMoneyAsync()
        {
            // The results are ignored because SaveAsync has already checked these boxes. An empty
            // box yields null.
            TryParseMoney(_cashText, out var cash, out _);
            TryParseMoney(_bankText, out var bank, out _);

            // For example, loaded "25000" left unchanged counts as no change and is not sent.
            // Typing "25,000" differs as text, so it is sent as 25000. An emptied box yields null
            // and is not sent.
            var cashChanged = cash.HasValue && _cashText.Trim() != _enteredCashText.Trim();
            var bankChanged = bank.HasValue && _bankText.Trim() != _enteredBankText.Trim();

            if (!cashChanged && !bankChanged)
            {
                return;
            }

            // The permission check comes after the change check, so the warning appears only when
            // there is something to send.
            if (!_canSaveMoney)
            {
                ShowWarning(
                    "Your shop details are saved. Your login cannot enter opening money - please ask the owner to add it.", 1500);
                return;
            }

            try
            {
                // Only the side that changed is filled; the other is sent as null.
                var result = await ApiService.PutAsync<ResponseModel<object>>(
                    "api/ownermoney/SaveOpeningBalances",
                    new SaveOpeningBalances
                    {
                        CashToday = cashChanged ? cash : null,
                        BankToday = bankChanged ? bank : null
                    });

                if (result?.IsSuccess != true)
                {
                    // Adds the server's message in parentheses when it has one, for example "
                    // (reason)".
                    var why = string.IsNullOrWhiteSpace(result?.Message) ? string.Empty : $" ({result!.Message})";
                    ShowWarning(
                        $"Your shop details are saved, but we could not save the opening money{why}. You can add it later.", 1500);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation passes through; other failures become the same warning, because the
                // store update has already succeeded.
                ShowWarning("Your shop details are saved, but we could not save the opening money. You can add it later.", 1500);
            }
        }

        private void Normalise()
        {
            var store = _model;

            store.StoreName = (store.StoreName ?? string.Empty).Trim();
            store.Address = (store.Address ?? string.Empty).Trim();
            store.PAN = (store.PAN ?? string.Empty).Trim().ToUpperInvariant();
            store.GSTIN = (store.GSTIN ?? string.Empty).Trim().ToUpperInvariant();
            // An empty drug licence is sent as null, not as "".
            store.DrugLicenseNo = string.IsNullOrWhiteSpace(store.DrugLicenseNo) ? null : store.DrugLicenseNo.Trim();

            // Ensures a BankDetails object is always sent with the update.
            store.BankDetails ??= new BankDetails();

            // A null `_gstChoice` (an unanswered onboarding question) leaves IsGSTRegistered as it
            // was loaded.
            if (_gstChoice == true)
            {
                store.IsGSTRegistered = true;
            }
            else if (_gstChoice == false)
            {
                store.IsGSTRegistered = false;
                store.GSTIN = string.Empty;
            }
        }

        /// <summary>
        /// Everything the store update sends, as one string, so saving can tell
        /// whether anything changed.
        /// </summary>
        private string StateKey()
        {
            var store = _model;
            var bank = store.BankDetails ?? new BankDetails();
            // Resolves the GST answer the same way Normalise does, so the key matches what would
            // actually be sent.
            var regField = _gstChoice ?? store.IsGSTRegistered;

            // The GSTIN is part of the key only when registered, so editing a hidden GSTIN under
            // No does not count as a change. string.Join writes null values as empty parts.
            return string.Join('|',
                store.StoreName?.Trim(),
                store.Address?.Trim(),
                (int)store.IndustryType,
                regField,
                regField ? store.GSTIN?.Trim().ToUpperInvariant() : string.Empty,
                store.PAN?.Trim().ToUpperInvariant(),
                store.DrugLicenseNo?.Trim(),
                store.StateCode,
                bank.BankName?.Trim(),
                bank.AccountHolderName?.Trim(),
                bank.AccountNo?.Trim(),
                bank.IFSC?.Trim(),
                bank.UPIID?.Trim());
        }

        // ------------------------------------------------------------------
        // Layout
        // ------------------------------------------------------------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Draws exactly one of four bodies inside the outer container: spinner, load error,
            // "all set" or the form.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-setup");
            builder.AddAttribute(2, "data-testid", "store-setup");

            if (_loading)
            {
                builder.AddMarkupContent(3,
                    "<div class=\"text-center py-5\"><div class=\"spinner-border text-primary\" role=\"status\" aria-label=\"Loading\"></div>" +
                    "<div class=\"rm-setup-help mt-2\">Getting your shop details...</div></div>");
            }
            else if (_loadError != null)
            {
                RenderLoadError(builder, 4);
            }
            else if (_steps.Count == 0)
            {
                // An empty step list means nothing needs asking.
                RenderAllSet(builder, 5);
            }
            else
            {
                RenderForm(builder, 6);
            }

            builder.CloseElement();
        }

        private void RenderLoadError(RenderTreeBuilder builder, int sequence)
        {
            // A region gives this helper its own sequence numbers from 0, so they cannot clash
            // with the caller's numbers.
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-setup-body");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "alert alert-danger d-flex gap-2 align-items-start");
            builder.AddAttribute(4, "role", "alert");
            builder.AddMarkupContent(5, "<span class=\"material-symbols-outlined\">error</span>");
            builder.OpenElement(6, "div");
            builder.AddContent(7, _loadError);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "d-flex gap-2");
            // Runs the same LoadAsync again. Its first lines clear the error and show the spinner.
            RenderButton(builder, 10, "btn btn-primary btn-lg flex-fill", "Try again",
                EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            // Calls `OnFinished(false)` directly rather than DismissAsync, so closing from the
            // error panel posts no completed-setup marker.
            RenderButton(builder, 11, "btn btn-outline-secondary btn-lg", "Close",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFinished.InvokeAsync(false)));
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderAllSet(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.AddMarkupContent(0,
                "<div class=\"rm-setup-body text-center py-4\"><span class=\"material-symbols-outlined text-success\" style=\"font-size:48px\">check_circle</span>" +
                "<div class=\"rm-setup-title mt-2\">You are all set</div>" +
                "<div class=\"rm-setup-sub\">Your shop details are complete.</div></div>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "rm-setup-actions");
            // Goes through DismissAsync, so in onboarding the setup is marked as seen before the
            // host closes.
            RenderButton(builder, 3, "btn btn-primary btn-lg", "Done",
                EventCallback.Factory.Create<MouseEventArgs>(this, DismissAsync));
            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderForm(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "form");
            builder.AddAttribute(1, "class", "rm-setup-form");
            // Both pressing Enter in a box and the submit button end in NextOrSaveAsync. The next
            // line stops the browser from reloading the page.
            builder.AddAttribute(2, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, NextOrSaveAsync));
            builder.AddEventPreventDefaultAttribute(3, "onsubmit", true);
            // Turns off the browser's own field checks; Errors does all the checking.
            builder.AddAttribute(4, "novalidate", true);

            RenderHead(builder, 5);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "rm-setup-body");

            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "class", "rm-setup-title");
            builder.AddContent(10, StepTitle(Current));
            builder.CloseElement();

            var hint = StepHint(Current);
            if (!string.IsNullOrEmpty(hint))
            {
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, "class", "rm-setup-sub");
                builder.AddContent(13, hint);
                builder.CloseElement();
            }

            // Save errors appear above the step's fields on whichever step SaveAsync left current.
            if (!string.IsNullOrWhiteSpace(_saveError))
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "alert alert-danger d-flex gap-2 align-items-start py-2");
                builder.AddAttribute(16, "role", "alert");
                builder.AddAttribute(17, "data-testid", "setup-save-error");
                builder.AddMarkupContent(18, "<span class=\"material-symbols-outlined\">error</span>");
                builder.OpenElement(19, "div");
                builder.AddContent(20, _saveError);
                builder.CloseElement();
                builder.CloseElement();
            }

            switch (Current)
            {
                case Step.Shop:
                    RenderShopStep(builder, 21);
                    break;
                case Step.Bank:
                    RenderBankStep(builder, 22);
                    break;
                case Step.Money:
                    RenderMoneyStep(builder, 23);
                    break;
                case Step.Extra:
                    // The caller's fragment is drawn as it is; this class adds only the title and
                    // the buttons around it.
                    builder.AddContent(24, ExtraSteps);
                    break;
            }

            builder.CloseElement();

            RenderActions(builder, 25);

            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderHead(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-setup-head");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rm-setup-headrow");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "rm-setup-step-label");
            builder.OpenElement(6, "span");
            // With one step, the label names the mode instead of showing "Step 1 of 1".
            builder.AddContent(7, _steps.Count > 1
                ? $"Step {_index + 1} of {_steps.Count}"
                : IsOnboarding ? "Quick setup" : "Shop details");
            builder.CloseElement();
            builder.CloseElement();

            // Disabled while a save runs, matching the IsBusy guard inside DismissAsync.
            RenderButton(builder, 8, "btn btn-link rm-setup-skip", IsOnboarding ? "Skip for now" : "Cancel",
                EventCallback.Factory.Create<MouseEventArgs>(this, DismissAsync), IsBusy);

            builder.CloseElement();

            // The progress bar is drawn only when there is more than one step.
            if (_steps.Count > 1)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "rm-setup-bar");
                builder.AddAttribute(11, "role", "progressbar");
                builder.AddAttribute(12, "aria-valuemin", "1");
                builder.AddAttribute(13, "aria-valuemax", _steps.Count);
                builder.AddAttribute(14, "aria-valuenow", _index + 1);

                for (var i = 0; i < _steps.Count; i++)
                {
                    builder.OpenElement(15, "span");
                    // For example, with 3 steps and `_index` 1, the first two segments get "done".
                    // A null class leaves the attribute off.
                    builder.AddAttribute(16, "class", i <= _index ? "done" : null);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderShopStep(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // Each field block is drawn only when its question is asked, so the onboarding Shop
            // page shows just the missing items.
            if (_askName)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "rm-setup-field");
                builder.AddMarkupContent(2, "<label for=\"setup-name\">Shop name</label>");
                RenderInput(builder, 3, "setup-name", FieldClass("form-control", "name"), _model.StoreName,
                    value => _model.StoreName = value!,
                    ("maxlength", "150"), ("autocomplete", "organization"));
                builder.AddContent(4, ErrorLine("name"));
                builder.CloseElement();
            }

            if (_askBusinessType)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "rm-setup-field");
                builder.AddMarkupContent(7, "<label for=\"setup-type\">Type of business</label>");
                builder.OpenElement(8, "select");
                builder.AddAttribute(9, "id", "setup-type");
                builder.AddAttribute(10, "class", "form-select");
                builder.AddAttribute(11, "value", BindConverter.FormatValue(_model.IndustryType));
                // The binder converts the selected option back to the enum and writes it straight
                // into the model; ShowDrugLicense reacts on the next render.
                builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder<IndustryTypeEnum>(
                    this, value => _model.IndustryType = value, _model.IndustryType));
                builder.SetUpdatesAttributeName("value");

                // Lists every value of the enum, each labelled through the shared label helper.
                foreach (var type in Enum.GetValues<IndustryTypeEnum>())
                {
                    builder.OpenElement(13, "option");
                    builder.AddAttribute(14, "value", type);
                    builder.AddContent(15, BusinessTypeLabel(type));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            if (_askAddress)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "rm-setup-field");
                builder.AddMarkupContent(18, "<label for=\"setup-address\">Shop address</label>");
                builder.OpenElement(19, "textarea");
                builder.AddAttribute(20, "id", "setup-address");
                builder.AddAttribute(21, "class", FieldClass("form-control", "address"));
                builder.AddAttribute(22, "rows", "2");
                builder.AddAttribute(23, "autocomplete", "street-address");
                builder.AddAttribute(24, "placeholder", "Shop number, street, area, city, pincode");
                builder.AddAttribute(25, "value", _model.Address);
                // Bound on input, so the address reaches the model on every keystroke and error
                // messages update as the person types.
                builder.AddAttribute(26, "oninput", EventCallback.Factory.CreateBinder(
                    this, (string? value) => _model.Address = value!, _model.Address));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddContent(27, ErrorLine("address"));
                builder.AddMarkupContent(28, "<div class=\"rm-setup-help\">Printed on your bills.</div>");
                builder.CloseElement();
            }

            if (_askState)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "rm-setup-field");
                builder.AddMarkupContent(31, "<label for=\"setup-state\">State</label>");
                builder.OpenElement(32, "select");
                builder.AddAttribute(33, "id", "setup-state");
                builder.AddAttribute(34, "class", FieldClass("form-select", "state"));
                builder.AddAttribute(35, "value", _model.StateCode);
                builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(
                    this, (string? value) => _model.StateCode = value!, _model.StateCode));
                builder.SetUpdatesAttributeName("value");

                // The empty first option maps to an empty StateCode, which Errors reports as a
                // missing state.
                builder.OpenElement(37, "option");
                builder.AddAttribute(38, "value", string.Empty);
                builder.AddContent(39, "Choose your state");
                builder.CloseElement();

                foreach (var state in States)
                {
                    builder.OpenElement(40, "option");
                    builder.AddAttribute(41, "value", state.Key);
                    builder.AddContent(42, state.Value);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.AddContent(43, ErrorLine("state"));
                builder.AddMarkupContent(44, "<div class=\"rm-setup-help\">Used to work out GST on your bills.</div>");
                builder.CloseElement();
            }

            if (_askGst)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "rm-setup-field");
                builder.AddMarkupContent(47, "<label id=\"setup-gst-label\">Do you charge GST on your bills?</label>");
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "rm-setup-choice");
                builder.AddAttribute(50, "role", "group");
                builder.AddAttribute(51, "aria-labelledby", "setup-gst-label");
                RenderChoiceButton(builder, 52, true, "Yes");
                RenderChoiceButton(builder, 53, false, "No");
                builder.CloseElement();
                builder.CloseElement();

                // The GSTIN box appears only after the answer Yes.
                if (ShowGstin)
                {
                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "rm-setup-field");
                    builder.AddMarkupContent(56, "<label for=\"setup-gstin\">GSTIN (your GST number)</label>");
                    RenderInput(builder, 57, "setup-gstin", FieldClass("form-control text-uppercase", "gstin"), _model.GSTIN,
                        OnGstinInput,
                        ("maxlength", "15"), ("autocapitalize", "characters"), ("autocomplete", "off"),
                        ("spellcheck", "false"), ("placeholder", "22AAAAA0000A1Z5"));
                    builder.AddContent(58, ErrorLine("gstin"));

                    // The green state line appears only when the format is valid and no error is
                    // being shown for the field.
                    if (GstinIsValid && Err("gstin") == null)
                    {
                        builder.OpenElement(59, "div");
                        builder.AddAttribute(60, "class", "rm-setup-help text-success");
                        builder.AddAttribute(61, "data-testid", "setup-gstin-ok");
                        builder.AddMarkupContent(62, "<span class=\"material-symbols-outlined\">check_circle</span> State: ");
                        builder.AddContent(63, GSTHelper.GetStateName(GSTHelper.GetStateCodeFromGSTIN(_model.GSTIN)));
                        builder.CloseElement();
                    }

                    // The checksum warning does not block moving on; Errors never reports it.
                    if (GstinLooksMistyped)
                    {
                        builder.AddMarkupContent(64,
                            "<div class=\"rm-setup-warn\" data-testid=\"setup-gstin-warn\"><span class=\"material-symbols-outlined\">warning</span> " +
                            "Please check the GSTIN once more - one letter or number may be wrong. You can still continue.</div>");
                    }

                    builder.AddMarkupContent(65, "<div class=\"rm-setup-help\">15 letters and numbers. We fill in your state and PAN from it.</div>");
                    builder.CloseElement();
                }
            }

            if (_askPan)
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "rm-setup-field");
                builder.AddMarkupContent(68, "<label for=\"setup-pan\">PAN <span class=\"rm-setup-optional\">(optional)</span></label>");
                RenderInput(builder, 69, "setup-pan", FieldClass("form-control text-uppercase", "pan"), _model.PAN,
                    OnPanInput,
                    ("maxlength", "10"), ("autocapitalize", "characters"), ("autocomplete", "off"),
                    ("spellcheck", "false"), ("placeholder", "ABCDE1234F"));
                builder.AddContent(70, ErrorLine("pan"));
                builder.CloseElement();
            }

            if (ShowDrugLicense)
            {
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "rm-setup-field");
                builder.AddMarkupContent(73, "<label for=\"setup-dl\">Drug licence number <span class=\"rm-setup-optional\">(optional)</span></label>");
                // The drug licence has no check and is written as typed; Normalise trims it at
                // save time.
                RenderInput(builder, 74, "setup-dl", "form-control", _model.DrugLicenseNo,
                    value => _model.DrugLicenseNo = value,
                    ("maxlength", "100"), ("autocomplete", "off"));
                builder.AddMarkupContent(75, "<div class=\"rm-setup-help\">Needed on medicine bills. You can add it later.</div>");
                builder.CloseElement();
            }

            builder.CloseRegion();
        }

        private void RenderChoiceButton(RenderTreeBuilder builder, int sequence, bool answer, string text)
        {
            // With no answer yet (null), neither button shows as chosen.
            var chosen = _gstChoice == answer;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            // "button" keeps a click from submitting the form; a button inside a form defaults to
            // submit.
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn " + (chosen ? "btn-primary" : "btn-outline-secondary"));
            builder.AddAttribute(3, "aria-pressed", chosen);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGstChoice(answer)));
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderBankStep(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // Every bank field is optional and has no check in Errors, so this step always passes.
            RenderPlainField(builder, 0, "setup-bank", "Bank name", "form-control",
                _model.BankDetails!.BankName, value => _model.BankDetails!.BankName = value!,
                ("maxlength", "100"), ("autocomplete", "off"));

            RenderPlainField(builder, 1, "setup-holder", "Account holder name", "form-control",
                _model.BankDetails!.AccountHolderName, value => _model.BankDetails!.AccountHolderName = value!,
                ("maxlength", "100"), ("autocomplete", "off"));

            RenderPlainField(builder, 2, "setup-acc", "Account number", "form-control",
                _model.BankDetails!.AccountNo, value => _model.BankDetails!.AccountNo = value!,
                ("inputmode", "numeric"), ("maxlength", "30"), ("autocomplete", "off"));

            RenderPlainField(builder, 3, "setup-ifsc", "IFSC code", "form-control text-uppercase",
                _model.BankDetails!.IFSC, OnIfscInput,
                ("maxlength", "11"), ("autocapitalize", "characters"), ("autocomplete", "off"),
                ("placeholder", "SBIN0001234"));

            RenderPlainField(builder, 4, "setup-upi", "UPI ID", "form-control",
                _model.BankDetails!.UPIID, value => _model.BankDetails!.UPIID = value!,
                ("maxlength", "100"), ("autocomplete", "off"), ("autocapitalize", "none"),
                ("spellcheck", "false"), ("placeholder", "yourshop@upi"));

            builder.CloseRegion();
        }

        private void RenderMoneyStep(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            // The note showing what the books currently hold appears only when the loaded status
            // reports transactions.
            if (_openingStatus?.HasTransactions == true)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "rm-setup-note");
                builder.AddContent(2, "Right now the app shows cash ");
                builder.AddContent(3, FormatAmount(_openingStatus.BooksCash));
                builder.AddContent(4, " and bank ");
                builder.AddContent(5, FormatAmount(_openingStatus.BooksBank));
                builder.AddContent(6, ". Type what you really have today and we will adjust it.");
                builder.CloseElement();
            }

            // Bound to the text fields, not to the model, so what was typed is kept as it is until
            // save time.
            RenderMoneyField(builder, 7, "setup-cash", "Cash in your shop today", "cash",
                _cashText, value => _cashText = value ?? string.Empty, "Count the cash in your drawer.");

            RenderMoneyField(builder, 8, "setup-bankmoney", "Money in your bank account today", "bank",
                _bankText, value => _bankText = value ?? string.Empty, "Check your bank balance.");

            builder.AddMarkupContent(9,
                "<div class=\"rm-setup-note\">We will make your books match this exactly. You can change it later.</div>");

            if (IsOnboarding)
            {
                // Offered only in onboarding. It saves the shop details and sends no opening
                // money.
                RenderButton(builder, 10, "btn btn-link rm-setup-later", "I will do this later",
                    EventCallback.Factory.Create<MouseEventArgs>(this, SaveWithoutMoneyAsync), IsBusy);
            }

            builder.CloseRegion();
        }

        private void RenderMoneyField(RenderTreeBuilder builder, int sequence, string id, string label,
            string field, string text, Action<string?> onInput, string help)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-setup-field");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "input-group");
            builder.AddMarkupContent(7, "<span class=\"input-group-text\">₹</span>");
            RenderInput(builder, 8, id, FieldClass("form-control", field), text, onInput,
                ("inputmode", "decimal"), ("autocomplete", "off"), ("placeholder", "0"));
            builder.CloseElement();

            builder.AddContent(9, ErrorLine(field));

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "rm-setup-help");
            builder.AddContent(12, help);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderActions(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-setup-actions");

            // Back is shown from the second step on.
            if (_index > 0)
            {
                RenderButton(builder, 2, "btn btn-outline-secondary", "Back",
                    EventCallback.Factory.Create<MouseEventArgs>(this, Back), IsBusy);
            }

            // A real submit button, so it goes through the form's onsubmit like the Enter key
            // does.
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "submit");
            builder.AddAttribute(5, "class", "btn btn-primary");
            builder.AddAttribute(6, "disabled", IsBusy);
            builder.AddAttribute(7, "data-testid", "setup-next");

            if (IsBusy)
            {
                builder.AddMarkupContent(8, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>");
                builder.AddMarkupContent(9, "<span>Saving...</span>");
            }
            else
            {
                builder.OpenElement(10, "span");
                // The last step says Save because NextOrSaveAsync saves there instead of moving
                // on.
                builder.AddContent(11, IsLast ? "Save" : "Next");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderButton(RenderTreeBuilder builder, int sequence, string cssClass, string text,
            EventCallback<MouseEventArgs> onClick, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "onclick", onClick);
            builder.AddAttribute(4, "disabled", disabled);
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderPlainField(RenderTreeBuilder builder, int sequence, string id, string label,
            string cssClass, string? value, Action<string?> onInput, params (string Name, string Value)[] attributes)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rm-setup-field");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, label);
            builder.CloseElement();

            // The label's "for" and the input's id share the same value so clicking the label
            // focuses the box.
            RenderInput(builder, 5, id, cssClass, value, onInput, attributes);

            builder.CloseElement();

            builder.CloseRegion();
        }

        private void RenderInput(RenderTreeBuilder builder, int sequence, string id, string cssClass,
            string? value, Action<string?> onInput, params (string Name, string Value)[] attributes)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "id", id);
            builder.AddAttribute(2, "class", cssClass);

            foreach (var (name, attributeValue) in attributes)
            {
                // Every extra attribute uses the same sequence number inside this region.
                builder.AddAttribute(3, name, attributeValue);
            }

            builder.AddAttribute(4, "value", value);
            // Writes to the model on every keystroke. The next line tells Blazor that the browser
            // updates "value" itself, so diffing does not fight the typed text.
            builder.AddAttribute(5, "oninput", EventCallback.Factory.CreateBinder(this, onInput, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseRegion();
        }

        private string FieldClass(string baseClass, string field)
            => baseClass + " " + (Err(field) == null ? null : "is-invalid");

        private RenderFragment? ErrorLine(string field)
        {
            var message = Err(field);
            if (message == null)
            {
                // A null fragment renders nothing, so fields without an error get no empty line.
                return null;
            }

            return lineBuilder =>
            {
                lineBuilder.OpenElement(0, "div");
                lineBuilder.AddAttribute(1, "class", "rm-setup-error");
                lineBuilder.AddAttribute(2, "role", "alert");
                lineBuilder.AddMarkupContent(3, "<span class=\"material-symbols-outlined\">error</span>");
                lineBuilder.AddContent(4, message);
                lineBuilder.CloseElement();
            };
        }
    }
}
