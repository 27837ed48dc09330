/*
 * Shows three fixed emoji lists inside a MudBlazor dialog and narrows each list by a search text.
 * An emoji is kept when the trimmed search text appears in the emoji itself or in its short
 * keyword string, ignoring case. Picking closes the dialog with the emoji as its result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace MELNOVO.RetailManagement.UI.Shared.Components.WhatsApp;

/// <summary>
/// Emoji picker popup (no async injection here).
/// Uses a searchable tab-based palette so it doesn't depend on 3rd-party emoji components.
/// </summary>
public partial class EmojiPickerPopup : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing dialog; when it is null, Pick and Cancel do nothing.
    /// </summary>
    [CascadingParameter]
    public IMudDialogInstance? MudDialog { get; set; }

    private string _search = string.Empty;

    private readonly List<string> _emojiSmileys = new()
    {
        "🙂","😀","😁","😊","😍","😂","😅","😉","😎","🤝","🙏","👍","👋","🎉","✨","✅","❗","⚠️","❤️",
    };

    private readonly List<string> _emojiBusiness = new()
    {
        "💼","🧾","📄","📦","🛒","🏪","📌","📞","📍","🕒","📈","💳","💰","🏷️","🚚","🧑‍💼","🛠️",
    };

    private readonly List<string> _emojiPopular = new()
    {
        "⭐","🔥","🚀","🎁","💡","🤩","😇","🤗","🫶","🧡","💙","💚","🟣","🟡",
    };

    private IEnumerable<string> Filter(IEnumerable<string> source)
    {
        if (string.IsNullOrWhiteSpace(_search))
            return source;

        var s = _search.Trim();
        // Searching "invoice" keeps 🧾 and 📄 through their keywords, while pasting an emoji finds
        // that same emoji.
        return source.Where(e => e.Contains(s, StringComparison.OrdinalIgnoreCase) || EmojiKeywords(e).Contains(s, StringComparison.OrdinalIgnoreCase));
    }

    private static string EmojiKeywords(string emoji)
    {
        return emoji switch
        {
            "🧾" => "bill invoice receipt",
            "📄" => "document invoice pdf",
            "💳" => "pay payment card",
            "💰" => "money cash amount",
            "📞" => "phone call contact",
            "🏪" => "store shop",
            "📦" => "package delivery",
            "🛒" => "cart purchase",
            "✅" => "ok done success",
            "⚠️" => "warning",
            "❗" => "important",
            _ => "",
        };
    }

    /// <summary>
    /// The caller reads the chosen emoji string from the dialog result's data.
    /// </summary>
    private void Pick(string emoji) => MudDialog?.Close(DialogResult.Ok(emoji));
    private void Cancel() => MudDialog?.Cancel();
}
