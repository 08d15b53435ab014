/*
 * Adapts OpenAiHttpClient to the transport interface, turning its string result and its properties
 * into a ChatTransportResponse.
 */
using Westwind.AI.Configuration;

namespace Westwind.AI.Chat.Transport;

internal class OpenAiHttpFallbackTransport : IWestwindAiChatTransport
{
	private readonly OpenAiHttpClient _httpClient;

	public IOpenAiConnection Connection { get; }

	public OpenAiHttpFallbackTransport(IOpenAiConnection connection)
	{
		Connection = connection;
		_httpClient = new OpenAiHttpClient(connection);
	}

	public async Task<ChatTransportResponse> CompleteAsync(
		string prompt,
		string? systemPrompt = null,
		bool includeHistory = false,
		CancellationToken cancellationToken = default)
	{
		// The cancellation token is not passed on.
		var result = await _httpClient.GetChatAiResponse(prompt, systemPrompt, includeHistory).ConfigureAwait(false);
		// Error, native response and time come from the client's properties after the call, so
		// they describe its latest request; the error is only taken when the result is null.
		return new ChatTransportResponse
		{
			Text = result,
			ErrorMessage = result == null ? _httpClient.ErrorMessage : null,
			NativeResponse = _httpClient.LastChatResponse,
			TimeTaken = _httpClient.TimeTaken
		};
	}

	public async Task<ChatTransportResponse> CompleteAsync(
		IEnumerable<OpenAiChatMessage> messages,
		bool includeHistory = false,
		CancellationToken cancellationToken = default)
	{
		// The cancellation token is not passed on here either.
		var result = await _httpClient.GetChatAiResponse(messages, includeHistory).ConfigureAwait(false);
		return new ChatTransportResponse
		{
			Text = result,
			ErrorMessage = result == null ? _httpClient.ErrorMessage : null,
			NativeResponse = _httpClient.LastChatResponse,
			TimeTaken = _httpClient.TimeTaken
		};
	}
}
