/*
 * Converts chat messages in both directions between the library's OpenAiChatMessage and
 * Microsoft.Extensions.AI ChatMessage. Roles map by name, with user as the fallback. Content
 * becomes text, URI image or data image parts, and the reverse direction reduces a message to
 * either one image or joined text.
 */
using System.Linq;
using Microsoft.Extensions.AI;
using Westwind.AI.Configuration;
using ChatMessage = Microsoft.Extensions.AI.ChatMessage;

namespace Westwind.AI.Chat.Transport;

internal static class ChatMessageMapper
{
	public static ChatMessage ToMicrosoftAiMessage(OpenAiChatMessage message)
	{
		if (message == null)
			throw new ArgumentNullException(nameof(message));

		// Role matching ignores case, and a null or unrecognized role such as "developer" becomes
		// User.
		var role = RoleFromString(message.role);
		var contents = BuildAiContents(message.content);
		return new ChatMessage(role, contents);
	}

	public static OpenAiChatMessage? FromMicrosoftAiMessage(ChatMessage message)
	{
		if (message == null)
			throw new ArgumentNullException(nameof(message));

		var role = RoleToString(message.Role);

		// A URI image wins over a data image, and once an image is found only that first one is
		// mapped: the message's text parts are not carried over.
		var imageUrl = message.Contents.OfType<UriContent>().FirstOrDefault();
		if (imageUrl != null)
		{
			return new OpenAiChatMessage
			{
				role = role,
				content = new OpenAiContentData
				{
					type = "image_url",
					image_url = new OpenAiImageUrl(imageUrl.Uri.ToString())
				}
			};
		}

		var dataImage = message.Contents.OfType<DataContent>().FirstOrDefault();
		if (dataImage != null)
		{
			return new OpenAiChatMessage
			{
				role = role,
				content = new OpenAiContentData
				{
					type = "image_url",
					image_url = new OpenAiImageUrl(dataImage.Uri?.ToString())
				}
			};
		}

		// Text parts are joined with no separator, so "Hello " and "world" give "Hello world".
		var text = string.Concat(message.Contents.OfType<TextContent>().Select(c => c.Text));
		return new OpenAiChatMessage
		{
			role = role,
			Text = text
		};
	}

	private static ChatRole RoleFromString(string? role)
	{
		return role?.ToLowerInvariant() switch
		{
			"system" => ChatRole.System,
			"assistant" => ChatRole.Assistant,
			"tool" => ChatRole.Tool,
			_ => ChatRole.User
		};
	}

	private static string RoleToString(ChatRole role)
	{
		if (role == ChatRole.System)
			return "system";

		if (role == ChatRole.Assistant)
			return "assistant";

		if (role == ChatRole.Tool)
			return "tool";

		return "user";
	}

	private static IList<AIContent> BuildAiContents(object? content)
	{
		var contents = new List<AIContent>();

		// This check must come before the IEnumerable one, because a string is enumerable and
		// would otherwise be walked as characters that match no branch, giving no content.
		if (content is string text)
		{
			contents.Add(new TextContent(text));
			return contents;
		}

		if (content is OpenAiContentData contentData)
		{
			contents.Add(MapContentData(contentData));
			return contents;
		}

		if (content is System.Collections.IEnumerable enumerable)
		{
			foreach (var entry in enumerable)
			{
				if (entry is OpenAiContentData entryData)
					contents.Add(MapContentData(entryData));
				else if (entry is string entryText)
					contents.Add(new TextContent(entryText));
			}
		}

		// Null, or any other content type, returns an empty list, and entries that are neither
		// strings nor content data are skipped.
		return contents;
	}

	private static AIContent MapContentData(OpenAiContentData data)
	{
		if (data.type == "image_url" && data.image_url != null)
		{
			var uri = data.image_url.url;
			if (!string.IsNullOrEmpty(uri))
			{
				if (uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
					return new DataContent(uri, "image/*");

				return new UriContent(uri, "image/*");
			}
		}

		// Non-image parts, and image parts without a URL, fall back to text, which is empty when
		// none is set.
		return new TextContent(data.text ?? string.Empty);
	}
}
