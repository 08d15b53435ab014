using Westwind.AI.Chat.Transport;
using Westwind.AI.Configuration;

namespace Westwind.AI.Chat;

/// <summary>
/// Holds the connection, the error state and the diagnostics of the last call, and the transport
/// that the chat clients send through.
/// </summary>
public abstract class AiBase
{
	public IOpenAiConnection Connection { get; }

	public string? ErrorMessage { get; private set; }

	/// <summary>
	/// Carries TimeTaken and LastChatResponse of the last call, whichever transport ran it.
	/// </summary>
	public OpenAiHttpClient AiHttpClient { get; }

	internal IWestwindAiChatTransport Transport { get; }

	protected AiBase(OpenAiConnectionConfiguration connection) : this((IOpenAiConnection) connection)
	{
	}

	protected AiBase(IOpenAiConnection connection)
	{
		Connection = connection;
		AiHttpClient = new OpenAiHttpClient(connection);
		Transport = WestwindAiChatTransportFactory.Create(connection);
	}

	protected void SetError(string? errorMessage)
	{
		ErrorMessage = errorMessage;
	}
}
