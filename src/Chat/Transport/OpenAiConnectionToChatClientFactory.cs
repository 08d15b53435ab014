using System.ClientModel;
using Microsoft.Extensions.AI;
using OpenAI;
using Westwind.AI.Configuration;

namespace Westwind.AI.Chat.Transport;

internal static class OpenAiConnectionToChatClientFactory
{
	public static IChatClient Create(IOpenAiConnection connection)
	{
		if (connection == null)
			throw new ArgumentNullException(nameof(connection));

		// Null key and model become empty strings so the SDK constructors get non-null values.
		var apiKey = connection.ApiKey ?? string.Empty;
		var modelId = connection.ModelId ?? string.Empty;
		var baseUri = BuildBaseUri(connection);

		// nokey is a sentinel used by configs that have a base URL but no API key (for example Ollama).
		// Some providers return 404 when auth headers are present with empty values.
		var credential = new ApiKeyCredential(string.IsNullOrEmpty(apiKey) ? "nokey" : apiKey);

		var clientOptions = new OpenAIClientOptions
		{
			Endpoint = baseUri
		};

		var openAiClient = new OpenAIClient(credential, clientOptions);
		var chatClient = openAiClient.GetChatClient(modelId);
		return chatClient.AsIChatClient();
	}

	internal static Uri BuildBaseUri(IOpenAiConnection connection)
	{
		// Environment variable tokens may be used in endpoint values.
		var endpoint = Environment.ExpandEnvironmentVariables(connection.Endpoint ?? string.Empty).Trim();

		if (connection.ProviderMode == AiProviderModes.AzureOpenAi)
		{
			var normalized = endpoint.TrimEnd('/');
			if (!normalized.EndsWith("/openai/v1", StringComparison.OrdinalIgnoreCase))
				normalized += "/openai/v1";

			return new Uri(normalized);
		}

		// An empty endpoint makes new Uri throw here.
		return new Uri(endpoint.TrimEnd('/'));
	}
}
