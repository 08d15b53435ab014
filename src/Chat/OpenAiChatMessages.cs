namespace Westwind.AI.Chat;

/// <summary>
/// A parsed chat-completions response.
/// </summary>
public class OpenAiChatMessages
{
	public List<OpenAiChatChoice> choices { get; set; } = new();
}

public class OpenAiChatChoice
{
	public OpenAiChatMessage? message { get; set; }
}
