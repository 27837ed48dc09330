using Bunit;
using MELNOVO.AI.Assistant.Blazor.Client;
using MELNOVO.AI.Assistant.Blazor.Components;
using MELNOVO.AI.Assistant.Contracts;
using MELNOVO.RetailManagement.Domain;
using MELNOVO.RetailManagement.UI.Shared.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace MELNOVO.RetailManagement.Tests.Domain;

public class EnumRulesTests
{
    [Fact]
    public void Purchase_status_label_puts_cancellation_first_and_gives_return_documents_refund_wording()
    {
        var bill = new GetPurchase { PurchaseType = PurchaseTypeEnum.PurchaseInvoice, PaymentStatus = PaymentStatus.FullyPaid };
        Assert.Equal("Paid", bill.StatusLabel);

        bill.PaymentStatus = PaymentStatus.PartiallyReturned;
        Assert.Equal("Part. Returned", bill.StatusLabel);
        Assert.True(bill.ArePaymentsLocked);

        bill.Status = StatusEnum.Cancelled;
        Assert.Equal("Cancelled", bill.StatusLabel);

        var purchaseReturn = new GetPurchase { PurchaseType = PurchaseTypeEnum.PurchaseReturn, PaymentStatus = PaymentStatus.FullyReturned };
        Assert.Equal("Pending Refund", purchaseReturn.StatusLabel);
        purchaseReturn.PaymentStatus = PaymentStatus.FullyPaid;
        Assert.Equal("Refunded", purchaseReturn.StatusLabel);
    }

    [Fact]
    public void New_item_draft_starts_a_pharmacy_purchase_in_strips_sold_as_tablets()
    {
        var medical = NewItemDraft.Create(IndustryTypeEnum.Pharmacy, isPurchase: true);
        Assert.Equal(UOMEnum.Strip, medical.EntryUnit);
        Assert.Equal(UOMEnum.Tablet, medical.SoldUnit);

        var retail = NewItemDraft.Create(IndustryTypeEnum.Retail, isPurchase: true);
        Assert.Equal(UOMEnum.Pieces, retail.EntryUnit);
        Assert.Null(retail.SoldUnit);
        Assert.Null(retail.ToSetup().SoldUnit);
    }

    [Fact]
    public async Task Full_page_assistant_opens_the_chat_instead_of_a_floating_button()
    {
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddQtlAssistantUiCore();
        ctx.Services.AddSingleton<IAssistantClient>(new HttpAssistantClient(new HttpClient()));

        var page = ctx.Render<AssistantLauncher>(p => p.Add(c => c.Mode, AssistantDisplayMode.FullPage));

        Assert.NotEmpty(page.FindAll("textarea"));
    }
}
