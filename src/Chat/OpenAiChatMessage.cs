using System.Text.Json;
using System.Text.Json.Serialization;

namespace Westwind.AI.Chat;

/// <summary>
/// One chat message in the wire format: content is a string or a list of OpenAiContentData parts.
/// </summary>
public class OpenAiChatMessage
{
	public string? role { get; set; }

	public object? content { get; set; }

	/// <summary>
	/// String content, also when it was parsed from a response; null for content parts.
	/// </summary>
	[JsonIgnore]
	public string? Text
	{
		get => content is JsonElement { ValueKind: JsonValueKind.String } json ? json.GetString() : content as string;
		set => content = value;
	}
}

public class OpenAiContentData
{
	/// <summary>
	/// text or image_url
	/// </summary>
	public string? type { get; set; }

	public string? text { get; set; }

	public OpenAiImageUrl? image_url { get; set; }
}

public class OpenAiImageUrl
{
	public OpenAiImageUrl(string? url)
	{
		this.url = url;
	}

	/// <summary>
	/// An http(s) URL or a data URI that carries the image bytes.
	/// </summary>
	public string? url { get; set; }
}
