using Westwind.AI.Chat.Transport;
using Westwind.AI.Configuration;

namespace Westwind.AI.Chat;

/// <summary>
/// Generic Chat Client that works of OpenAi compatible APIs and that doesn't require
/// logic for specific content types like images or embedding support.
/// </summary>
public class GenericAiChatClient : AiBase
{

	public GenericAiChatClient(OpenAiConnectionConfiguration openAiAuthConfig) : base(openAiAuthConfig)
	{
	}

	public GenericAiChatClient(IOpenAiConnection connection) : base(connection)
	{
	}


	/// <summary>
	/// Executes a  text prompt against the OpenAI Chat API.
	/// </summary>
	/// <param name="prompt"></param>
	/// <param name="includeHistory"></param>
	/// <param name="systemPrompt">Optional system prompt if none supplied falls back to the system prompt property</param>
	/// <returns></returns>
	public virtual async Task<string?> Complete(string prompt, string? systemPrompt = null, bool includeHistory = false)
	{
		// The transport is not cancellable from here; CompleteAsync is called without a token.
		var response = await Transport.CompleteAsync(prompt, systemPrompt, includeHistory);
		MapTransportResponseToDiagnostics(response);

		return response.Text;
	}

	/// <summary>
	/// Executes a  text prompt against the OpenAI Chat API.
	/// </summary>
	/// <param name="prompts">
	/// OpenAiChatMessage objects that contain the full list of all messages and their
	/// types since the API is stateless
	/// </param>
	/// <param name="includeHistory">if true includes all messages submitted in this session otherwise only the current chat is send</param>
	/// <returns></returns>
	public virtual async Task<string?> Complete(IEnumerable<OpenAiChatMessage> prompts, bool includeHistory = false)
	{
		var response = await Transport.CompleteAsync(prompts, includeHistory);
		MapTransportResponseToDiagnostics(response);

		return response.Text;
	}

	/// <summary>
	/// Copies a transport result into the base class error state and timing so callers see the same
	/// diagnostics whichever transport ran.
	/// </summary>
	private void MapTransportResponseToDiagnostics(ChatTransportResponse response)
	{
		if (response == null)
			return;

		// A successful call clears any error left from a previous request.
		if (!string.IsNullOrEmpty(response.ErrorMessage))
			SetError(response.ErrorMessage);
		else
			SetError(null);

		AiHttpClient.TimeTaken = response.TimeTaken;
		// Only the HTTP fallback stores OpenAiChatMessages here; a Microsoft transport response
		// leaves LastChatResponse unchanged.
		if (response.NativeResponse is OpenAiChatMessages nativeMessages)
			AiHttpClient.LastChatResponse = nativeMessages;
	}

	/// <summary>
	/// Shows the error with the connection name when the last call failed, otherwise just the
	/// connection name.
	/// </summary>
	public override string ToString()
	{
		if (!string.IsNullOrEmpty(ErrorMessage))
			return "Error: " + ErrorMessage + "  Connection: " + Connection?.Name;
		else if (Connection != null)
			return Connection.Name ?? "";

		return base.ToString();
	}
}
