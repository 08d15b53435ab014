// Chats with an OpenAI-compatible server from the console, one prompt a line, keeping the
// conversation. Settings: CHAT_ENDPOINT, CHAT_API_KEY, CHAT_MODEL, and CHAT_KEY_HEADER to send the
// key in that header with no scheme.
using Westwind.AI.Chat;
using Westwind.AI.Configuration;

var connection = new OpenAiConnectionConfiguration
{
	Name = "ChatExample",
	Endpoint = Environment.GetEnvironmentVariable("CHAT_ENDPOINT"),
	ApiKey = Environment.GetEnvironmentVariable("CHAT_API_KEY"),
	ModelId = Environment.GetEnvironmentVariable("CHAT_MODEL")
};

var keyHeader = Environment.GetEnvironmentVariable("CHAT_KEY_HEADER");
if (!string.IsNullOrEmpty(keyHeader))
{
	connection.ApiKeyHeaderName = keyHeader;
	connection.ApiKeyHeaderScheme = "";
}

var client = new GenericAiChatClient(connection);

string? line;
while ((line = Console.ReadLine()) != null)
	Console.WriteLine(await client.Complete(line, includeHistory: true) ?? client.ToString());
