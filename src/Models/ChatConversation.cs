using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BrimeVik.Models;

/// <summary>
/// One persisted chat. Title and LastMessageAt are observable so the history row updates as
/// messages arrive; the handoff fields record how much of the chat a summary replaces.
/// </summary>
public partial class ChatConversation : ObservableObject
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DisplayTitle))]
    private string? title;

    [ObservableProperty]
    private DateTime? lastMessageAt;

    public ObservableCollection<ChatMessage> Messages { get; set; } = new();

    public string? HandoffSummary { get; set; }

    public int HandoffThroughMessageCount { get; set; }

    /// <summary>Title stays null until the first "You" message, so the row shows a placeholder.</summary>
    [JsonIgnore]
    public string DisplayTitle => Title ?? "New chat";
}
