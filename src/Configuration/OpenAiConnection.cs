namespace Westwind.AI.Configuration;

/// <summary>
/// Declaration order sets the numeric values, so new members go at the end to keep stored values
/// meaningful.
/// </summary>
public enum AiProviderModes
{
    OpenAi,
    AzureOpenAi,
    Ollama,
    OllamaCloud,
    Nvidia,
    XOpenAi,
    Other,
    DeepSeek,
    GitHubModels,
    OpenRouterAi,
    Gemini,
    Mistral,
    Perplexity
}

public enum AiOperationModes
{
    /// <summary>
    /// Only Completions is eligible for the Microsoft transport.
    /// </summary>
    Completions,
    ImageGeneration
}

/// <summary>
/// What the chat clients and transports read of a connection: where to send, which model, and how
/// the key is sent.
/// </summary>
public interface IOpenAiConnection
{
	string? Name { get; }

	string? ApiKey { get; }

	string? ModelId { get; }

	string? Endpoint { get; }

	AiProviderModes ProviderMode { get; }

	AiOperationModes OperationMode { get; }

	/// <summary>
	/// Only Authorization with the Bearer scheme is eligible for the Microsoft transport; an empty
	/// scheme sends the bare key.
	/// </summary>
	string? ApiKeyHeaderName { get; }

	string? ApiKeyHeaderScheme { get; }
}
