/*
 * Shows a three-dot toggle button that opens a floating panel holding the caller's content, using
 * one private open flag. Clicking the toggle flips the flag. Clicking the backdrop or the header's
 * close button clears it. The backdrop and the panel are rendered only while the flag is set. The
 * wrapper stops click propagation, so opening, closing or using the menu never reaches an
 * ancestor's onclick handler, such as a clickable list row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MELNOVO.RetailManagement.UI.Shared.Common;

namespace MELNOVO.RetailManagement.UI.Shared.Common;

/// <summary>
/// A three-dot ("more") toggle that opens a small floating panel holding the given entries.
/// Clicking the backdrop or the close button closes the panel, like an overflow menu.
/// </summary>
public class OverflowActionMenu : BaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public string? Title { get; set; } = "More actions";

    /// <summary>
    /// Open state lives only in this instance, not in a parameter, so a parent cannot open or close
    /// the menu, and a newly created instance always starts closed.
    /// </summary>
    private bool _isOpen;

    private void Toggle() => _isOpen = !_isOpen;
    private void Close() => _isOpen = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dropdown rm-overflow-menu");
        // Stops clicks on the toggle, the backdrop and the panel entries from bubbling to the
        // enclosing element's click handler.
        builder.AddEventStopPropagationAttribute(2, "onclick", true);

        // The backdrop is emitted before the toggle and only while open, and any click on it
        // closes the menu.
        if (_isOpen)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rm-overflow-menu-backdrop");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.CloseElement();
        }

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "btn btn-link p-0 m-0 rm-overflow-menu-toggle");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        // Mirrors the open flag, so assistive technology reports the menu as expanded or
        // collapsed.
        builder.AddAttribute(10, "aria-expanded", _isOpen);
        builder.AddAttribute(11, "title", Title);
        builder.AddMarkupContent(12, "<span class=\"material-symbols-outlined\">more_vert</span>");
        builder.CloseElement();

        if (_isOpen)
        {
            RenderPanel(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence numbers from 20 upward so they never collide with the frames emitted by
    /// BuildRenderTree.
    /// </summary>
    private void RenderPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "rm-overflow-menu-panel");

        // With a null or empty Title the header and its close button are left out, so only the
        // toggle or the backdrop can close the panel.
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "rm-overflow-menu-header");
            builder.OpenElement(24, "span");
            builder.AddContent(25, Title);
            builder.CloseElement();
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "btn btn-link p-0 rm-overflow-menu-close");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(30, "aria-label", "Close");
            builder.AddMarkupContent(31, "<span class=\"material-symbols-outlined\" style=\"font-size:20px;\">close</span>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "rm-overflow-menu-grid");
        // A null ChildContent adds nothing, leaving an empty grid inside the panel.
        builder.AddContent(34, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
