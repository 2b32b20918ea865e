namespace Shared.Models;

public class ChatMessage
{
}
