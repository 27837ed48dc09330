/*
 * Builds, in C# render-tree code rather than markup, a MudBlazor dialog that shows read-only
 * details of the one user passed in as a parameter. BuildRenderTree lays out a title, a content
 * area filled by RenderDetails, and a Close button that closes the cascaded dialog instance.
 * RenderDetails shows an avatar, then a grid of labelled fields and role chips. The helpers wrap
 * their output in a region keyed by the caller's sequence number, so the sequence numbers inside
 * each helper can restart at zero. A relative photo path is turned into a full address using the
 * configured ApiBaseUrl.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.Domain.DTOs;
using MudBlazor;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Pages.Administration
{
    public class UserViewDialog : BaseComponent
    {
        /// <summary>
        /// Supplied by the MudBlazor dialog host when the component is opened as a dialog; Close
        /// calls it without a null check, so it needs that host.
        /// </summary>
        [CascadingParameter]
        IMudDialogInstance MudDialog { get; set; }

        [Parameter] public UserResponse User { get; set; }

        [Inject]
        private Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; }

        private void Close() => MudDialog.Close();

        private string GetPhotoUrl(string photoPath)
        {
            if (string.IsNullOrWhiteSpace(photoPath))
            {
                return string.Empty;
            }

            string normalizedPath = photoPath.Replace('\\', '/').Trim();

            // Rooted paths are kept out of the absolute check because on non-Windows platforms
            // .NET parses "/x" as an absolute file URI, which would stop them from being joined to
            // the API base.
            if (!normalizedPath.StartsWith('/') && Uri.TryCreate(normalizedPath, UriKind.Absolute, out var absoluteUri))
            {
                return absoluteUri.ToString();
            }

            if (normalizedPath.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                return normalizedPath;
            }

            var apiBaseUrl = Configuration["ApiBaseUrl"]?.TrimEnd('/');

            if (string.IsNullOrWhiteSpace(apiBaseUrl))
            {
                // With no base configured, the result is relative to the app's own base address:
                // "/img/a.png" becomes "img/a.png".
                return normalizedPath.TrimStart('/');
            }

            return $"{apiBaseUrl}/{normalizedPath.TrimStart('/')}";
        }

        /// <summary>
        /// Each sequence number is a constant tied to its place in the source, which is what the
        /// renderer's diff uses to match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddComponentParameter(1, "Typo", Typo.h6);
                title.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "User Details")));
                title.CloseComponent();
            }));
            builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderDetails);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(0);
                actions.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                actions.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Close")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderDetails(RenderTreeBuilder builder)
        {
            // With no user, the content area is empty, but the title and Close button are still
            // rendered.
            if (User == null)
            {
                return;
            }

            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Spacing", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                RenderAvatar(content);

                // Starts at 10 so that it stays clear of the sequences 0 to 4 that RenderAvatar
                // writes into this same builder.
                content.OpenComponent<MudGrid>(10);
                content.AddComponentParameter(11, "Spacing", 2);
                content.AddAttribute(12, "ChildContent", (RenderFragment)(grid =>
                {
                    // The numbers 0 to 5 are region sequences. Phone and Address fall back to
                    // "N/A" when null, while the other values are passed on unchanged.
                    RenderField(grid, 0, "Full Name", User.FullName, true, "font-weight-medium");
                    RenderField(grid, 1, "Email", User.Email, true, null);
                    RenderField(grid, 2, "Phone Number", User.PhoneNumber ?? "N/A", true, null);
                    RenderField(grid, 3, "Store ID", User.StoreId, true, null);
                    RenderField(grid, 4, "Address", User.Address ?? "N/A", false, null);
                    RenderRoles(grid, 5);
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderAvatar(RenderTreeBuilder builder)
        {
            // IsNullOrEmpty lets a whitespace-only photo count as a photo, and GetPhotoUrl then
            // returns an empty Src for it.
            bool hasPhoto = !string.IsNullOrEmpty(User.Photo);

            // Using a different sequence for each branch makes the diff treat a photo and an
            // initial as different components, so switching between them rebuilds the stack
            // instead of patching it.
            builder.OpenComponent<MudStack>(hasPhoto ? 0 : 1);
            builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(3, "Spacing", 2);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudAvatar>(0);
                stack.AddComponentParameter(1, "Size", Size.Large);
                if (hasPhoto)
                {
                    stack.AddAttribute(2, "ChildContent", (RenderFragment)(image =>
                    {
                        image.OpenComponent<MudImage>(0);
                        image.AddComponentParameter(1, "Src", GetPhotoUrl(User.Photo));
                        image.CloseComponent();
                    }));
                }
                else
                {
                    // Sequences 3 and 4 belong to this branch only and are kept apart from
                    // sequence 2 in the photo branch.
                    stack.AddComponentParameter(3, "Color", Color.Secondary);
                    // Shows the first letter upper-cased in the current culture: "ada" gives "A",
                    // an empty name gives "", and a null name gives null through the ?. chain.
                    stack.AddAttribute(4, "ChildContent", (RenderFragment)(initial =>
                        initial.AddContent(0, User.FullName?.Substring(0, Math.Min(1, User.FullName?.Length ?? 0)).ToUpper())));
                }
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Draws a small secondary caption inside its own region, so it can be placed at any
        /// sequence in the caller's builder.
        /// </summary>
        private static void RenderLabel(RenderTreeBuilder builder, int sequence, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.caption);
            builder.AddComponentParameter(2, "Class", "mud-text-secondary");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Every field is full width on extra-small screens. When halfWidth is true, it takes half
        /// a row from the sm breakpoint up, so two such fields share a line.
        /// </summary>
        private static void RenderField(RenderTreeBuilder builder, int sequence, string label, object value, bool halfWidth, string valueClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            if (halfWidth)
            {
                builder.AddComponentParameter(2, "sm", 6);
            }
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                RenderLabel(item, 0, label);

                item.OpenComponent<MudText>(1);
                item.AddComponentParameter(2, "Typo", Typo.body1);
                // The Class parameter is set only when valueClass is given, so the MudText keeps
                // its default styling otherwise.
                if (valueClass != null)
                {
                    item.AddComponentParameter(3, "Class", valueClass);
                }
                item.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Always spans the full row. It lists each role as a chip, or shows a placeholder when
        /// there are none.
        /// </summary>
        private void RenderRoles(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                RenderLabel(item, 0, "Roles");

                item.OpenComponent<MudStack>(1);
                item.AddComponentParameter(2, "Row", true);
                item.AddComponentParameter(3, "Spacing", 1);
                item.AddComponentParameter(4, "Wrap", Wrap.Wrap);
                item.AddAttribute(5, "ChildContent", (RenderFragment)(chips =>
                {
                    // A null list and an empty list both lead to the "No roles assigned" text.
                    if (User.Roles != null && User.Roles.Any())
                    {
                        foreach (var role in User.Roles)
                        {
                            // Every chip reuses sequences 0 to 3 and has no key, so the renderer
                            // matches chips by their order between renders.
                            chips.OpenComponent<MudChip<string>>(0);
                            chips.AddComponentParameter(1, "Size", Size.Small);
                            chips.AddComponentParameter(2, "Color", Color.Primary);
                            chips.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, role)));
                            chips.CloseComponent();
                        }
                    }
                    else
                    {
                        // Sequences 4 to 7 keep the placeholder apart from the chip frames when
                        // the roles change between empty and non-empty.
                        chips.OpenComponent<MudText>(4);
                        chips.AddComponentParameter(5, "Typo", Typo.body2);
                        chips.AddComponentParameter(6, "Class", "mud-text-secondary");
                        chips.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, "No roles assigned")));
                        chips.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
