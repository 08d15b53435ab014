/*
 * Checks the two pure rules behind the client without a server: which transport the factory picks
 * for a connection, and how the mapper turns an OpenAI-style message into a
 * Microsoft.Extensions.AI ChatMessage.
 */
using Microsoft.Extensions.AI;
using Westwind.AI.Chat;
using Westwind.AI.Chat.Transport;
using Westwind.AI.Configuration;

namespace AiClient.Tests;

public class RuleTests
{
	/// <summary>
	/// Only the first row picks the Microsoft transport. Changing any single setting sends the call
	/// to the HTTP fallback: an api-key header, a Basic scheme, image generation, or a provider
	/// value cast from a bare number.
	/// </summary>
	[Theory]
	[InlineData(AiProviderModes.Ollama, AiOperationModes.Completions, "Authorization", "Bearer", true)]
	[InlineData(AiProviderModes.OpenAi, AiOperationModes.Completions, "api-key", "", false)]
	[InlineData(AiProviderModes.OpenAi, AiOperationModes.Completions, "Authorization", "Basic", false)]
	[InlineData(AiProviderModes.OpenAi, AiOperationModes.ImageGeneration, "Authorization", "Bearer", false)]
	[InlineData((AiProviderModes) 99, AiOperationModes.Completions, "Authorization", "Bearer", false)]
	public void MicrosoftTransportOnlyForBearerCompletionsOfListedProviders(AiProviderModes provider, AiOperationModes operation, string header, string scheme, bool microsoft)
	{
		var connection = new OpenAiConnectionConfiguration { ModelId = "test-model", ProviderMode = provider, OperationMode = operation, ApiKeyHeaderName = header, ApiKeyHeaderScheme = scheme };

		var transport = WestwindAiChatTransportFactory.Create(connection);

		Assert.Equal(microsoft ? typeof(MicrosoftAiChatTransport) : typeof(OpenAiHttpFallbackTransport), transport.GetType());
	}

	[Fact]
	public void MapperMapsContentKindsAndUnknownRoles()
	{
		// A message with plain Text becomes one TextContent, and the assistant role is kept.
		var text = ChatMessageMapper.ToMicrosoftAiMessage(new OpenAiChatMessage { role = "assistant", Text = "Hi" });
		var parts = ChatMessageMapper.ToMicrosoftAiMessage(new OpenAiChatMessage
		{
			role = "narrator",
			content = new[]
			{
				new OpenAiContentData { type = "text", text = "Look" },
				new OpenAiContentData { type = "image_url", image_url = new OpenAiImageUrl("https://example.com/cat.png") },
				new OpenAiContentData { type = "image_url", image_url = new OpenAiImageUrl("data:image/png;base64,AQID") }
			}
		});

		Assert.Equal(ChatRole.Assistant, text.Role);
		Assert.Equal("Hi", Assert.IsType<TextContent>(Assert.Single(text.Contents)).Text);
		// The unrecognized role narrator maps to User.
		Assert.Equal(ChatRole.User, parts.Role);
		Assert.Equal("Look", Assert.IsType<TextContent>(parts.Contents[0]).Text);
		// Parts keep their order. An http image becomes UriContent and a data URL becomes
		// DataContent holding the bytes the assertion compares.
		Assert.Equal("https://example.com/cat.png", Assert.IsType<UriContent>(parts.Contents[1]).Uri.ToString());
		Assert.Equal(new byte[] { 1, 2, 3 }, Assert.IsType<DataContent>(parts.Contents[2]).Data.ToArray());
	}
}
