// A plain stand-in for the product's API server, for running and testing the UI on this machine.
// The messages sent to support through the help page's contact form.
using System.Collections.Concurrent;

namespace ApiStandIn;

public sealed record ContactMessage(string? Name, string? Email, string? Phone, string? Message, string? SentBy, DateTime Sent);

public sealed class HelpMessages
{
    private readonly ConcurrentQueue<ContactMessage> _messages = new();

    public void Add(ContactMessage message) => _messages.Enqueue(message);

    public IReadOnlyList<ContactMessage> All => _messages.ToList();
}
