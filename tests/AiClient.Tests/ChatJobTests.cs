/*
 * Tests GenericAiChatClient end to end against an in-process chat server that the fixture starts
 * once and shares across every test in the class. Each test builds a connection from the
 * Connection helper, sends a prompt or a message list, and compares the reply to the summary the
 * server sends back. That summary lists the roles received, the text and the images. The header
 * and scheme settings decide which transport the client uses. A failed call returns null, leaves
 * the reason in ErrorMessage, and the next successful call clears it.
 */
using ChatServer;
using Microsoft.AspNetCore.Builder;
using Westwind.AI.Chat;
using Westwind.AI.Chat.Transport;
using Westwind.AI.Configuration;

namespace AiClient.Tests;

/// <summary>
/// Starts the stand-in chat server once on a free loopback port, with a key it checks.
/// </summary>
public sealed class ChatServerFixture : IAsyncLifetime
{
	/// <summary>
	/// The server accepts only this key, so connections built with any other key are expected to
	/// fail authentication.
	/// </summary>
	public const string ApiKey = "test-key";

	/// <summary>
	/// Port 0 lets the system choose a free port, and the address actually bound is read back
	/// through BaseUrl.
	/// </summary>
	private readonly WebApplication _app = ChatServerApp.Build(["--urls", "http://127.0.0.1:0", "--ApiKey", ApiKey]);

	/// <summary>
	/// First() relies on the single URL passed above, and it only holds the real port after
	/// InitializeAsync has started the app.
	/// </summary>
	public string BaseUrl => _app.Urls.First();

	public Task InitializeAsync() => _app.StartAsync();

	public Task DisposeAsync() => _app.DisposeAsync().AsTask();
}

/// <summary>
/// One test a job of the library, each through GenericAiChatClient against the stand-in.
/// </summary>
public class ChatJobTests(ChatServerFixture server) : IClassFixture<ChatServerFixture>
{
	/// <summary>
	/// The defaults give an Authorization Bearer connection. Tests change the header and scheme to
	/// steer which transport is chosen, or change the key to force a failure.
	/// </summary>
	private OpenAiConnectionConfiguration Connection(string header = "Authorization", string scheme = "Bearer", string key = ChatServerFixture.ApiKey) => new()
	{
		Name = "test",
		Endpoint = server.BaseUrl + "/v1",
		ApiKey = key,
		ModelId = "test-model",
		ApiKeyHeaderName = header,
		ApiKeyHeaderScheme = scheme
	};

	private static OpenAiContentData Image(string url) => new() { type = "image_url", image_url = new OpenAiImageUrl(url) };

	[Fact]
	public async Task PromptWithSystemPromptGoesThroughMicrosoftTransport()
	{
		var client = new GenericAiChatClient(Connection());

		var reply = await client.Complete("What is 2+2?", "Answer briefly.");

		Assert.IsType<MicrosoftAiChatTransport>(client.Transport);
		// The empty images part shows the server received no images, and the system role shows the
		// second argument was sent before the user prompt.
		Assert.Equal("roles: system,user; text: What is 2+2?; images: ", reply);
	}

	[Fact]
	public async Task MessageListCarriesTextAndImages()
	{
		var client = new GenericAiChatClient(Connection());
		var messages = new[]
		{
			new OpenAiChatMessage { role = "system", Text = "Describe images." },
			new OpenAiChatMessage
			{
				role = "user",
				content = new[] { new OpenAiContentData { type = "text", text = "What is this?" }, Image("https://example.com/cat.png"), Image("data:image/png;base64,AQID") }
			}
		};

		var reply = await client.Complete(messages);

		// The http image is expected back as its URL, while the data URL is expected to arrive as
		// 3 bytes of inline data.
		Assert.Equal("roles: system,user; text: What is this?; images: https://example.com/cat.png, data 3 bytes", reply);
	}

	[Fact]
	public async Task DifferentImageOnlyMessagesAreAllSent()
	{
		var client = new GenericAiChatClient(Connection());
		OpenAiChatMessage ImageMessage(string url) => new() { role = "user", content = new[] { Image(url) } };

		var inOneList = await client.Complete([ImageMessage("https://example.com/a.png"), ImageMessage("https://example.com/b.png")]);
		var withHistory = await client.Complete([ImageMessage("https://example.com/c.png")], includeHistory: true);

		// The roles show that both image-only messages were sent, even though only the last
		// message's image appears in the summary.
		Assert.Equal("roles: user,user; text: ; images: https://example.com/b.png", inOneList);
		// The earlier list call and its reply come back as history, so a call made without
		// includeHistory still records its exchange.
		Assert.Equal("roles: user,user,assistant,user; text: ; images: https://example.com/c.png", withHistory);
	}

	[Theory]
	[InlineData("Authorization", "Bearer")]
	[InlineData("api-key", "")]
	public async Task HistoryCarriesEarlierPromptsAndReplies(string header, string scheme)
	{
		var client = new GenericAiChatClient(Connection(header, scheme));

		await client.Complete("First", includeHistory: true);
		var second = await client.Complete("Second", "Be brief.", includeHistory: true);
		var alone = await client.Complete("Third");
		var repeated = await client.Complete("First", includeHistory: true);

		// History from the first call comes ahead of the system prompt, and the system prompt
		// comes before the new user text.
		Assert.Equal("roles: user,assistant,system,user; text: Second; images: ", second);
		// Without includeHistory only the new prompt is sent, even though history exists.
		Assert.Equal("roles: user; text: Third; images: ", alone);
		// A prompt that repeats an earlier one is still sent as the last user message instead of
		// being dropped.
		Assert.EndsWith("assistant,user; text: First; images: ", repeated);
	}

	[Fact]
	public async Task ApiKeyHeaderConnectionGoesThroughHttpClient()
	{
		var client = new GenericAiChatClient(Connection("api-key", ""));

		var reply = await client.Complete("Hello");

		Assert.IsType<OpenAiHttpFallbackTransport>(client.Transport);
		Assert.Equal("roles: user; text: Hello; images: ", reply);
		// LastChatResponse keeps the raw response, and the reply is the text of its first choice.
		Assert.Equal(reply, client.AiHttpClient.LastChatResponse!.choices[0].message!.Text);
	}

	[Fact]
	public async Task AzureConnectionPostsToOpenAiV1()
	{
		var connection = Connection();
		connection.ProviderMode = AiProviderModes.AzureOpenAi;
		// The endpoint here has no /v1 suffix, so the call only succeeds if Azure mode builds the
		// request path onto the bare base URL.
		connection.Endpoint = server.BaseUrl;

		var reply = await new GenericAiChatClient(connection).Complete("Hello");

		Assert.Equal("roles: user; text: Hello; images: ", reply);
	}

	[Fact]
	public async Task ErrorIsReportedThenClearedByTheNextGoodCall()
	{
		var connection = Connection("api-key", "", "wrong-key");
		var client = new GenericAiChatClient(connection);

		Assert.Null(await client.Complete("Hello"));
		// While an error is set, ToString puts the error text before the connection name.
		Assert.Equal("Error: Incorrect API key provided.  Connection: test", client.ToString());

		// The key is changed on the same configuration object the client already holds, and the
		// next call is expected to pick up the change.
		connection.ApiKey = ChatServerFixture.ApiKey;
		Assert.NotNull(await client.Complete("Hello"));
		Assert.Null(client.ErrorMessage);
		Assert.Equal("test", client.ToString());
	}

	[Fact]
	public async Task FailedCallsReturnNullWithTheReason()
	{
		var wrongKey = new GenericAiChatClient(Connection(key: "wrong-key"));
		var unreachable = Connection("api-key", "");
		// Nothing is expected to listen on port 1, so this call fails before any reply comes back.
		unreachable.Endpoint = "http://127.0.0.1:1/v1";
		var unreachableClient = new GenericAiChatClient(unreachable);
		var empty = new GenericAiChatClient(Connection());

		Assert.Null(await wrongKey.Complete("Hello"));
		Assert.Contains("Incorrect API key provided.", wrongKey.ErrorMessage);
		Assert.Null(await unreachableClient.Complete("Hello"));
		Assert.Contains("Connection refused", unreachableClient.ErrorMessage);
		// An empty message list is expected to fail with a message of its own.
		Assert.Null(await empty.Complete(Array.Empty<OpenAiChatMessage>()));
		Assert.Equal("No messages provided for chat request.", empty.ErrorMessage);
	}

	[Theory]
	[InlineData("Authorization", "Bearer")]
	[InlineData("api-key", "")]
	public async Task TimeTakenIsMeasuredOnBothTransports(string header, string scheme)
	{
		var client = new GenericAiChatClient(Connection(header, scheme));

		await client.Complete("Hello");

		// Runs on both transports, so each one must record a positive elapsed time.
		Assert.True(client.AiHttpClient.TimeTaken > TimeSpan.Zero);
	}
}
