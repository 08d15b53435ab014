// Stand-in for an OpenAI-compatible chat-completions server (no model behind it): the reply lists
// the roles of the messages, the text of the last one and its images, so a caller can see what
// arrived. Run as `dotnet run --project stubs/ChatServer -- --urls http://127.0.0.1:5080 --ApiKey demo-key`.
using System.Text.Json.Nodes;

namespace ChatServer;

public static class ChatServerApp
{
	public static void Main(string[] args) => Build(args).Run();

	public static WebApplication Build(string[] args)
	{
		var app = WebApplication.CreateBuilder(args).Build();
		var apiKey = app.Configuration["ApiKey"];

		async Task<IResult> Complete(HttpRequest request)
		{
			if (!string.IsNullOrEmpty(apiKey) && request.Headers.Authorization != "Bearer " + apiKey && request.Headers["api-key"] != apiKey)
				return Error(401, "Incorrect API key provided.");

			var body = await JsonNode.ParseAsync(request.Body);
			var messages = body?["messages"]?.AsArray();
			if (messages == null || messages.Count == 0)
				return Error(400, "messages must hold at least one message.");

			var content = messages[^1]?["content"];
			var parts = content as JsonArray ?? new JsonArray();
			var text = content is JsonValue ? (string?) content : string.Join(" ", parts.Where(p => (string?) p?["type"] == "text").Select(p => (string?) p?["text"]));
			var images = parts.Where(p => (string?) p?["type"] == "image_url").Select(p => (string) p!["image_url"]!["url"]!)
				.Select(url => url.StartsWith("data:") ? $"data {Convert.FromBase64String(url[(url.IndexOf(',') + 1)..]).Length} bytes" : url);
			var reply = $"roles: {string.Join(",", messages.Select(m => (string?) m?["role"]))}; text: {text}; images: {string.Join(", ", images)}";
			// About four characters a token, as a rough count.
			var promptTokens = body!.ToJsonString().Length / 4;

			return Results.Json(new
			{
				id = "chatcmpl-" + Guid.NewGuid().ToString("N"),
				@object = "chat.completion",
				created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
				model = (string?) body["model"],
				choices = new[] { new { index = 0, message = new { role = "assistant", content = reply }, finish_reason = "stop" } },
				usage = new { prompt_tokens = promptTokens, completion_tokens = reply.Length / 4, total_tokens = promptTokens + reply.Length / 4 }
			});
		}

		app.MapPost("/v1/chat/completions", Complete);
		app.MapPost("/openai/v1/chat/completions", Complete);
		app.MapFallback(() => Error(404, "No such endpoint."));
		return app;
	}

	private static IResult Error(int status, string message) => Results.Json(new { error = new { message } }, statusCode: status);
}
