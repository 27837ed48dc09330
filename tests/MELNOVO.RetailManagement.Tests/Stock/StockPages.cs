using AngleSharp.Dom;
using ApiStandIn;
using Bunit;
using MELNOVO.RetailManagement.Tests.Shell;
using Microsoft.AspNetCore.Components;

namespace MELNOVO.RetailManagement.Tests.Stock;

/// <summary>What the stock tests share: a paid, signed-in shell and finding a form's field by its label.</summary>
internal static class StockPages
{
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    public static async Task<ShellHarness> StartPaidAsync()
    {
        var shell = await ShellHarness.StartAsync();
        shell.Service<Billing>().MarkPaid();
        shell.Service<ApiStandIn.Stores>().All[0].SetupSeen = true;
        await shell.SignInAsync();
        return shell;
    }

    public static Guid StoreId(ShellHarness shell) => shell.Service<ApiStandIn.Stores>().All[0].Id;

    /// <summary>An item of the signed-in owner's store, stored straight into the stand-in.</summary>
    public static Product AddItem(ShellHarness shell, string name, decimal quantity = 0, decimal minStock = 0,
        bool service = false, string? barcode = null) =>
        shell.Service<Products>().Add(new Product
        {
            StoreId = StoreId(shell),
            ProductName = name,
            AvailableQuantity = quantity,
            ReservedStock = minStock,
            Barcode = barcode,
            ItemType = service ? MELNOVO.RetailManagement.Domain.ItemTypeEnum.Service : default,
        });

    /// <summary>Clicks the first button whose text starts with <paramref name="text"/>, else the first that holds it.</summary>
    public static void ClickButton(IRenderedComponent<IComponent> app, string text) =>
        app.WaitForAssertion(() =>
        {
            var buttons = app.FindAll("button");
            (buttons.FirstOrDefault(b => b.TextContent.Trim().StartsWith(text))
                ?? buttons.First(b => b.TextContent.Contains(text))).Click();
        }, Wait);

    /// <summary>
    /// Clicks <paramref name="selector"/> until <paramref name="outcome"/> holds: a click that lands
    /// while the page is still starting can be lost (the stand-in refuses a second copy of an item).
    /// </summary>
    public static void ClickUntil(IRenderedComponent<IComponent> app, string selector, Action outcome) =>
        app.WaitForAssertion(() =>
        {
            try { outcome(); return; } catch (Exception) { }
            // A button that is disabled while a save runs is not clicked again.
            var button = app.Find(selector);
            if (!button.HasAttribute("disabled")) button.Click();
            outcome();
        }, Wait);

    /// <summary>
    /// Changes the field under <paramref name="label"/> until the page shows the value: while the
    /// shell and the page are still starting, a change can land on a render that is replaced.
    /// </summary>
    public static void Set(IRenderedComponent<IComponent> app, string label, string value) =>
        app.WaitForAssertion(() =>
        {
            Field(app, label).Change(value);
            Assert.True(Shows(Field(app, label), value));
        }, Wait);

    /// <summary>As <see cref="Set"/>, for the first input that <paramref name="selector"/> finds.</summary>
    public static void SetInput(IRenderedComponent<IComponent> app, string selector, string value) =>
        app.WaitForAssertion(() =>
        {
            app.Find(selector).Change(value);
            Assert.True(Shows(app.Find(selector), value));
        }, Wait);

    /// <summary>The field shows the value (a number in any scale: "400.0" shows 400).</summary>
    private static bool Shows(IElement field, string value) =>
        field.GetAttribute("value") is { } shown
        && (shown == value || (decimal.TryParse(shown, out var a) && decimal.TryParse(value, out var b) && a == b));

    /// <summary>The input or select beside the label that starts with <paramref name="label"/>.</summary>
    public static IElement Field(IRenderedComponent<IComponent> app, string label) =>
        app.FindAll("label").First(l => l.TextContent.Trim().StartsWith(label))
            .ParentElement!.QuerySelector("input, select, textarea")!;
}
