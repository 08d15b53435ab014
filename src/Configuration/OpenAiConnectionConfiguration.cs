namespace Westwind.AI.Configuration;

/// <summary>
/// A connection that callers configure; the defaults are a plain OpenAI connection, which runs on
/// the Microsoft transport.
/// </summary>
public class OpenAiConnectionConfiguration : IOpenAiConnection
{
	public string? Name { get; set; }

	public string? ApiKey { get; set; }

	public string? ModelId { get; set; }

	public string? Endpoint { get; set; } = "https://api.openai.com/v1";

	public AiProviderModes ProviderMode { get; set; } = AiProviderModes.OpenAi;

	public AiOperationModes OperationMode { get; set; } = AiOperationModes.Completions;

	public string? ApiKeyHeaderName { get; set; } = "Authorization";

	public string? ApiKeyHeaderScheme { get; set; } = "Bearer";
}
