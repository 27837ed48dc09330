/*
 * Marks whether a chat message came from the user or the assistant.
 */
namespace MELNOVO.AI.Assistant.Blazor.Components;

public enum ChatAuthor
{
    User,
    Assistant,
}
