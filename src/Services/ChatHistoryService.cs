using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using BrimeVik.Models;

namespace BrimeVik.Services;

/// <summary>
/// Keeps every chat session in memory and rewrites the whole list to one JSON file after each
/// change. Sessions is ordered most recent first.
/// </summary>
public class ChatHistoryService
{
    private static readonly string StorePath = Path.Combine(FileSystem.AppDataDirectory, "chat_history.json");
    private const int TitleMaxLength = 40;

    public ObservableCollection<ChatConversation> Sessions { get; } = new();
    public string? ActiveSessionId { get; set; }

    // Runtime-only tracking of sessions whose response is still being generated, deliberately NOT persisted,
    // so a page can tell after reappearing that a response is still in progress.
    private readonly Dictionary<string, DateTime> _pendingSince = new();
    /// <summary>
    /// Guards _pendingSince, since a Dictionary is not safe for concurrent use.
    /// </summary>
    private readonly object _pendingLock = new();

    public void SetPending(string sessionId, bool pending)
    {
        lock (_pendingLock)
        {
            if (pending)
            {
                // TryAdd, not overwrite: if a send is already tracked for this session (e.g. a second message
                // queued mid-generation), keep the original start time so the loading bubble's elapsed
                // timer doesn't visibly reset.
                _pendingSince.TryAdd(sessionId, DateTime.Now);
            }
            else
            {
                // Removing an id that is not tracked does nothing.
                _pendingSince.Remove(sessionId);
            }
        }
    }

    public bool TryGetPendingStartedAt(string sessionId, out DateTime startedAt)
    {
        lock (_pendingLock)
        {
            return _pendingSince.TryGetValue(sessionId, out startedAt);
        }
    }

    public ChatHistoryService()
    {
        // Loads in the constructor, so Sessions is filled before any caller reads it. A failed
        // load leaves it empty.
        Load();
    }

    public ChatConversation GetOrCreateActiveSession()
    {
        // A stored id that matches no session falls through to a new session, which then becomes
        // active.
        var active = ActiveSessionId != null ? Sessions.FirstOrDefault(s => s.Id == ActiveSessionId) : null;
        return active ?? CreateSession();
    }

    public ChatConversation CreateSession()
    {
        var conversation = new ChatConversation();
        // Inserting at index 0 keeps the newest-first order that AddMessage also maintains.
        Sessions.Insert(0, conversation);
        ActiveSessionId = conversation.Id;
        Save();
        return conversation;
    }

    public void SetActive(ChatConversation session)
    {
        ActiveSessionId = session.Id;
        Save();
    }

    public void DeleteSession(ChatConversation session)
    {
        Sessions.Remove(session);
        if (ActiveSessionId == session.Id)
        {
            ActiveSessionId = null;
        }
        Save();
    }

    public void AddMessage(ChatConversation session, string author, string text, double? elapsedSeconds = null,
        string? modelId = null, bool? usedGpu = null)
    {
        var message = new ChatMessage(author, text, DateTime.Now, elapsedSeconds, modelId, usedGpu);
        session.Messages.Add(message);
        session.LastMessageAt = message.Timestamp;

        // Only the first "You" message sets the title. Until then Title stays null.
        if (session.Title == null && author == "You")
        {
            session.Title = Truncate(text);
        }

        // move this session to the top of the list (most recent first)
        int index = Sessions.IndexOf(session);
        // Index 0 means the session is already on top. -1 means it is not in Sessions, so it is
        // not moved, and Save will not write its messages.
        if (index > 0)
        {
            Sessions.Move(index, 0);
        }

        Save();
    }

    public void AddHandoffSummary(ChatConversation session, string summary)
    {
        session.HandoffSummary = summary;
        // The count is taken before the marker is added, so the marker falls outside the
        // summarized range. With 10 messages, the value is 10 and the marker lands at index 10.
        session.HandoffThroughMessageCount = session.Messages.Count;
        session.Messages.Add(new ChatMessage(
            "System",
            "Conversation summarized to stay within the model's memory limit.",
            DateTime.Now,
            IsHandoffDivider: true));
        Save();
    }

    private static string Truncate(string text)
    {
        text = text.Trim();
        // Trimming first keeps leading spaces from using up the limit. A 50-character text becomes
        // its first 40 characters plus "…", 41 in all.
        return text.Length > TitleMaxLength ? text[..TitleMaxLength] + "…" : text;
    }

    private void Save()
    {
        try
        {
            // Serializes only what is in Sessions, replacing the whole file each time.
            var dto = new StoreDto(ActiveSessionId, Sessions.ToList());
            File.WriteAllText(StorePath, JsonSerializer.Serialize(dto));
        }
        catch
        {
            // non-critical: chat history just won't survive a restart
        }
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(StorePath))
            {
                return;
            }
            var dto = JsonSerializer.Deserialize<StoreDto>(File.ReadAllText(StorePath));
            if (dto == null)
            {
                return;
            }
            ActiveSessionId = dto.ActiveSessionId;
            foreach (var session in dto.Sessions)
            {
                Sessions.Add(session);
            }
        }
        catch
        {
            // corrupt or unreadable file - start fresh rather than crashing
        }
    }

    private record StoreDto(string? ActiveSessionId, List<ChatConversation> Sessions);
}
