using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Westwind.AI.Chat.Transport;
using Westwind.AI.Configuration;

namespace Westwind.AI.Chat;

/// <summary>
/// Sends chat-completions requests over HttpClient, with the key in whatever header the connection
/// names, and keeps its own history across calls on this instance.
/// </summary>
public class OpenAiHttpClient
{
	private static readonly HttpClient HttpClient = new();

	private static readonly JsonSerializerOptions JsonOptions = new()
	{
		DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
	};

	private readonly IOpenAiConnection _connection;

	private readonly List<OpenAiChatMessage> _chatHistory = new();

	public OpenAiHttpClient(IOpenAiConnection connection)
	{
		_connection = connection;
	}

	public string? ErrorMessage { get; set; }

	public OpenAiChatMessages? LastChatResponse { get; set; }

	public TimeSpan TimeTaken { get; set; }

	public Task<string?> GetChatAiResponse(string prompt, string? systemPrompt = null, bool includeHistory = false)
	{
		var messages = new List<OpenAiChatMessage>();

		if (!string.IsNullOrEmpty(systemPrompt))
			messages.Add(new OpenAiChatMessage { role = "system", Text = systemPrompt });

		messages.Add(new OpenAiChatMessage { role = "user", Text = prompt });

		return GetChatAiResponse(messages, includeHistory);
	}

	/// <summary>
	/// Returns the first choice's text, or null with ErrorMessage set to the server's error message,
	/// the status or the exception.
	/// </summary>
	public async Task<string?> GetChatAiResponse(IEnumerable<OpenAiChatMessage> messages, bool includeHistory = false)
	{
		ErrorMessage = null;
		var incoming = messages.ToList();
		var sendMessages = includeHistory ? _chatHistory.Concat(incoming).ToList() : incoming;
		_chatHistory.AddRange(incoming);

		var sw = Stopwatch.StartNew();
		try
		{
			using var request = new HttpRequestMessage(HttpMethod.Post, OpenAiConnectionToChatClientFactory.BuildBaseUri(_connection) + "/chat/completions");
			request.Content = JsonContent.Create(new { model = _connection.ModelId, messages = sendMessages }, options: JsonOptions);

			// No header at all without a key, since some providers reject empty auth values.
			if (!string.IsNullOrEmpty(_connection.ApiKey))
			{
				var value = string.IsNullOrEmpty(_connection.ApiKeyHeaderScheme) ? _connection.ApiKey : _connection.ApiKeyHeaderScheme + " " + _connection.ApiKey;
				request.Headers.TryAddWithoutValidation(_connection.ApiKeyHeaderName ?? "Authorization", value);
			}

			using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
			var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				ErrorMessage = ReadServerError(json) ?? $"{(int) response.StatusCode} {response.ReasonPhrase}";
				return null;
			}

			LastChatResponse = JsonSerializer.Deserialize<OpenAiChatMessages>(json);
			var text = LastChatResponse?.choices.FirstOrDefault()?.message?.Text;
			_chatHistory.Add(new OpenAiChatMessage { role = "assistant", Text = text });
			return text;
		}
		catch (Exception ex)
		{
			ErrorMessage = ex.Message;
			return null;
		}
		finally
		{
			TimeTaken = sw.Elapsed;
		}
	}

	/// <summary>
	/// The error.message of an OpenAI-style error body, or null for any other body.
	/// </summary>
	private static string? ReadServerError(string json)
	{
		try
		{
			using var document = JsonDocument.Parse(json);
			return document.RootElement.GetProperty("error").GetProperty("message").GetString();
		}
		catch (Exception)
		{
			return null;
		}
	}
}
