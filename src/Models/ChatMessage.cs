using System.Text.Json.Serialization;
using BrimeVik.Services;

namespace BrimeVik.Models;

/// <summary>
/// A single message in a chat conversation. For Owl messages the stored <see cref="Text"/>
/// may be raw model output (thinking + answer); <see cref="DisplayText"/> strips that down
/// to the final answer. User messages display verbatim.
/// </summary>
public record ChatMessage(
    string Author,
    string Text,
    DateTime Timestamp,
    double? ElapsedSeconds = null,
    string? ModelId = null,
    bool? UsedGpu = null,
    // True for the transient card shown in the chat panel when handing the
    // conversation from one owl to another.
    bool IsHandoffDivider = false)
{
    /// <summary>
    /// For Owl messages, the thinking/answer markup is stripped at creation time and
    /// the cleaned string is cached here — so the chat list and any other display
    /// surface pay the cleaning cost once instead of on every render.
    /// </summary>
    [JsonIgnore]
    public string DisplayText { get; } = Author == "Owl"
        ? ChatResponseFormatter.Clean(Text)
        : Text;
}
