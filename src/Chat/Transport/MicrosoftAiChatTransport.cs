/*
 * Sends chats through a Microsoft.Extensions.AI IChatClient, which is either supplied or built
 * from the connection. Both CompleteAsync overloads turn their input into a ChatMessage list for
 * ExecuteAsync. ExecuteAsync merges optional history, calls the client with the connection's model
 * id, and wraps the reply or any exception with the elapsed time. _chatHistory belongs to the
 * instance and grows on every call, whether or not history is sent.
 */
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.AI;
using Westwind.AI.Configuration;
using ChatMessage = Microsoft.Extensions.AI.ChatMessage;

namespace Westwind.AI.Chat.Transport;

internal class MicrosoftAiChatTransport : IWestwindAiChatTransport
{
	private readonly IChatClient _chatClient;
	private readonly List<ChatMessage> _chatHistory = new();

	public IOpenAiConnection Connection { get; }

	public MicrosoftAiChatTransport(
		IOpenAiConnection connection,
		IChatClient? chatClient = null)
	{
		Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		_chatClient = chatClient ?? OpenAiConnectionToChatClientFactory.Create(connection);
	}

	public Task<ChatTransportResponse> CompleteAsync(
		string prompt,
		string? systemPrompt = null,
		bool includeHistory = false,
		CancellationToken cancellationToken = default)
	{
		var messages = new List<ChatMessage>();

		if (!string.IsNullOrEmpty(systemPrompt))
			messages.Add(new ChatMessage(ChatRole.System, systemPrompt));

		// The user prompt goes last, and BuildSendList relies on that, because the last message is
		// never dropped as a duplicate.
		messages.Add(new ChatMessage(ChatRole.User, prompt));

		return ExecuteAsync(messages, includeHistory, cancellationToken);
	}

	public Task<ChatTransportResponse> CompleteAsync(
		IEnumerable<OpenAiChatMessage> messages,
		bool includeHistory = false,
		CancellationToken cancellationToken = default)
	{
		if (messages == null)
			return Task.FromResult(new ChatTransportResponse { ErrorMessage = "No messages provided for chat request." });

		// ToList runs the mapper here, outside ExecuteAsync's try, so a null entry throws instead
		// of becoming an error response.
		var mapped = messages.Select(ChatMessageMapper.ToMicrosoftAiMessage).ToList();
		return ExecuteAsync(mapped, includeHistory, cancellationToken);
	}

	private async Task<ChatTransportResponse> ExecuteAsync(
		List<ChatMessage> incomingMessages,
		bool includeHistory,
		CancellationToken cancellationToken)
	{
		if (incomingMessages == null || incomingMessages.Count == 0)
			return new ChatTransportResponse { ErrorMessage = "No messages provided for chat request." };

		var sw = Stopwatch.StartNew();

		try
		{
			var sendMessages = BuildSendList(incomingMessages, includeHistory);
			var options = new ChatOptions { ModelId = Connection.ModelId };
			var completion = await _chatClient.GetResponseAsync(sendMessages, options, cancellationToken).ConfigureAwait(false);
			sw.Stop();

			var responseText = completion?.Text;

			// Reply messages are added to history after the sent ones, so a later includeHistory
			// call replays question and answer in order.
			if (completion?.Messages != null)
			{
				foreach (var message in completion.Messages)
					_chatHistory.Add(message);
			}

			return new ChatTransportResponse
			{
				Text = responseText,
				TimeTaken = sw.Elapsed,
				NativeResponse = completion
			};
		}
		catch (Exception ex)
		{
			// Failures, including cancellation, return an error response with the time spent
			// instead of throwing.
			sw.Stop();
			return new ChatTransportResponse
			{
				ErrorMessage = ex.Message,
				TimeTaken = sw.Elapsed
			};
		}
	}

	private List<ChatMessage> BuildSendList(List<ChatMessage> incoming, bool includeHistory)
	{
		var result = new List<ChatMessage>();

		if (includeHistory)
			result.AddRange(_chatHistory);

		foreach (var msg in incoming)
		{
			// Skip messages with the same role, text and images that are already in the send list
			var msgKey = GetContentKey(msg);
			// The last message is the current question and is always sent, even when it repeats
			// an earlier one in history.
			var already = !ReferenceEquals(msg, incoming[^1]) && result.Any(existing => existing.Role == msg.Role && GetContentKey(existing) == msgKey);
			// For example, if history holds user "hi" and includeHistory is set, then incoming
			// [user "hi", user "bye"] sends the history plus "bye", and only "bye" joins the
			// history.
			if (!already)
			{
				result.Add(msg);
				_chatHistory.Add(msg);
			}
		}

		return result;
	}

	/// <summary>
	/// Text and image URIs together, so messages with other images don't compare equal.
	/// </summary>
	private static string GetContentKey(ChatMessage msg) =>
		string.Concat(msg.Contents.Select(c => c switch
		{
			TextContent text => text.Text,
			UriContent uri => uri.Uri.ToString(),
			DataContent data => data.Uri,
			_ => null
		}));
}
