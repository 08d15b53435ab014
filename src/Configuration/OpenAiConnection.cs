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
