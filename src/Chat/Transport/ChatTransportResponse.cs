/*
 * Holds one chat call's outcome, and Success needs no error message and non-null Text.
 */
namespace Westwind.AI.Chat.Transport;

internal class ChatTransportResponse
{
	public string? Text { get; set; }

	public string? ErrorMessage { get; set; }

	public object? NativeResponse { get; set; }

	public TimeSpan TimeTaken { get; set; }

	public bool Success => string.IsNullOrEmpty(ErrorMessage) && Text != null;
}
