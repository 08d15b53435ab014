using Westwind.AI.Configuration;

namespace Westwind.AI.Chat.Transport;

/// <summary>
/// Common contract for both chat transports; implementations return errors in the response instead
/// of throwing.
/// </summary>
internal interface IWestwindAiChatTransport
{
	IOpenAiConnection Connection { get; }

	Task<ChatTransportResponse> CompleteAsync(
		string prompt,
		string? systemPrompt = null,
		bool includeHistory = false,
		CancellationToken cancellationToken = default);

	Task<ChatTransportResponse> CompleteAsync(
		IEnumerable<OpenAiChatMessage> messages,
		bool includeHistory = false,
		CancellationToken cancellationToken = default);
}

internal static class WestwindAiChatTransportFactory
{
	/// <summary>
	/// Returns the Microsoft transport only when preferred and supported; every other case uses
	/// HTTP fallback.
	/// </summary>
	public static IWestwindAiChatTransport Create(IOpenAiConnection connection, bool preferMicrosoftTransport = true)
	{
		if (connection == null)
			throw new ArgumentNullException(nameof(connection));

		// Microsoft transport handles Bearer auth (OpenAI, Azure v1 preview, GitHub Models) by default.
		// OpenAI-compatible endpoints (Ollama, OpenRouterAi, NVIDIA, Gemini compat) also work.
		if (preferMicrosoftTransport && SupportsMicrosoftTransport(connection))
			return new MicrosoftAiChatTransport(connection);

		// Fall back to the legacy HttpClient path for specialized auth headers/query-auth scenarios.
		return new OpenAiHttpFallbackTransport(connection);
	}

	/// <summary>
	/// Returns false for null instead of throwing, so callers can probe a connection.
	/// </summary>
	public static bool SupportsMicrosoftTransport(IOpenAiConnection connection)
	{
		if (connection == null)
			return false;

		// Image operations still use the dedicated image HTTP path.
		if (connection.OperationMode != AiOperationModes.Completions)
			return false;

		// Complex auth models stay on the legacy HttpClient path.
		if (!string.Equals(connection.ApiKeyHeaderName, "Authorization", StringComparison.OrdinalIgnoreCase) ||
		    !string.Equals(connection.ApiKeyHeaderScheme, "Bearer", StringComparison.OrdinalIgnoreCase))
			return false;

        // Lists every provider mode explicitly; a newly added enum value stays on the HTTP path
        // until it is added here.
        return connection.ProviderMode == AiProviderModes.OpenAi ||
               connection.ProviderMode == AiProviderModes.AzureOpenAi ||
               connection.ProviderMode == AiProviderModes.GitHubModels ||
               connection.ProviderMode == AiProviderModes.Ollama ||
               connection.ProviderMode == AiProviderModes.OllamaCloud ||
               connection.ProviderMode == AiProviderModes.OpenRouterAi ||
               connection.ProviderMode == AiProviderModes.Gemini ||
               connection.ProviderMode == AiProviderModes.Mistral ||
               connection.ProviderMode == AiProviderModes.Perplexity ||
               connection.ProviderMode == AiProviderModes.DeepSeek ||
               connection.ProviderMode == AiProviderModes.Nvidia ||
               connection.ProviderMode == AiProviderModes.XOpenAi ||
               connection.ProviderMode == AiProviderModes.Other;
	}
}
