// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The share links of invoices (a token per document, opened without sign-in) and the send requests
// (email, SMS, WhatsApp), which are only recorded: no mail or message is sent.
using System.Security.Cryptography;
using MELNOVO.RetailManagement.Domain.DTOs;

namespace ApiStandIn;

public sealed record SharedInvoice(Guid StoreId, Guid InvoiceId, bool IsPurchase);

public sealed class InvoiceShares
{
    private readonly Dictionary<string, SharedInvoice> _links = new();
    private readonly List<(Guid StoreId, Guid InvoiceId, SendInvoiceRequest Request, DateTime When)> _sent = [];

    /// <summary>The document's token: the one given before, or a new unguessable one.</summary>
    public string Token(Guid storeId, Guid invoiceId, bool isPurchase)
    {
        lock (_links)
        {
            var shared = new SharedInvoice(storeId, invoiceId, isPurchase);
            var token = _links.FirstOrDefault(l => l.Value == shared).Key;
            if (token is not null) return token;
            token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            _links[token] = shared;
            return token;
        }
    }

    public SharedInvoice? Find(string token)
    {
        lock (_links) return _links.GetValueOrDefault(token);
    }

    public void RecordSend(Guid storeId, Guid invoiceId, SendInvoiceRequest request)
    {
        lock (_sent) _sent.Add((storeId, invoiceId, request, DateTime.UtcNow));
    }

    public IReadOnlyList<SendInvoiceRequest> SentFor(Guid invoiceId)
    {
        lock (_sent) return _sent.Where(s => s.InvoiceId == invoiceId).Select(s => s.Request).ToList();
    }
}
