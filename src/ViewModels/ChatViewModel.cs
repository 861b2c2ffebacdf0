using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Models;
using BrimeVik.Services;

namespace BrimeVik.ViewModels;

public partial class ChatViewModel : ObservableObject
{
    private readonly LocalTutorService _tutorService;
    private readonly CanvasCalendarService _calendarService;
    private readonly SettingsService _settingsService;
    private readonly ChatHistoryService _historyService;
    private readonly ModelStatusService _modelStatus;

    [ObservableProperty]
    private ChatConversation currentSession;
    
    [ObservableProperty]
    private string inputText;
    
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendCommand))]
    [NotifyPropertyChangedFor(nameof(CanInteract))]
    [NotifyPropertyChangedFor(nameof(ActiveInferenceModeLabel))]
    [NotifyPropertyChangedFor(nameof(ShowReviewingIndicator))]
    [NotifyPropertyChangedFor(nameof(IsWorking))]
    [NotifyPropertyChangedFor(nameof(BusyPhaseText))]
    private bool isBusy;
    
    [ObservableProperty]
    private bool isHistoryVisible;
    
    [ObservableProperty]
    private bool sendOnEnter = true;

    [ObservableProperty]
    private double thinkingSeconds;

    /// <summary>
    /// Владелица чатов — всегда живой сервис, так что коллекция готова сразу.
    /// </summary>
    public ObservableCollection<ChatConversation> Sessions => _historyService.Sessions;

    public ModelStatusService ModelStatus => _modelStatus;

    private readonly System.Timers.Timer _thinkingTimer;
    private DateTime _thinkingStartedAt;
    private ChatConversation? _subscribedSession;

    // Switching chats reloads the tutor's history for that conversation; a send waits for the
    // pending switch to finish, and the "reviewing" indicator is shown while it runs.
    private Task _pendingSwitch = Task.CompletedTask;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowReviewingIndicator))]
    [NotifyPropertyChangedFor(nameof(IsWorking))]
    [NotifyPropertyChangedFor(nameof(BusyPhaseText))]
    private bool isReviewingHistory;

    public ChatViewModel(
        LocalTutorService tutorService,
        CanvasCalendarService calendarService,
        SettingsService settingsService,
        ChatHistoryService historyService,
        ModelStatusService modelStatus)
    {
        _tutorService = tutorService;
        _calendarService = calendarService;
        _settingsService = settingsService;
        _historyService = historyService;
        _modelStatus = modelStatus;

        currentSession = _historyService.GetOrCreateActiveSession();
        SubscribeToSessionMessages(currentSession);
        BeginSwitchToSession(currentSession);

        _thinkingTimer = new System.Timers.Timer(1000);
        // Elapsed is raised on a thread-pool thread, so the bound property is set on the main
        // thread. The value is rounded to whole seconds: 2.6 s elapsed shows as 3.
        _thinkingTimer.Elapsed += (_, _) =>
            MainThread.BeginInvokeOnMainThread(() =>
                ThinkingSeconds = Math.Round((DateTime.Now - _thinkingStartedAt).TotalSeconds));

        // CanInteract depends on the model state, which lives in another object, so changes to it
        // are forwarded to the command and the binding by hand.
        _modelStatus.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ModelStatusService.State))
            {
                SendCommand.NotifyCanExecuteChanged();
                OnPropertyChanged(nameof(CanInteract));
            }
        };

        // If this chat still has a request pending from before navigation, this restores the timer
        // and busy flag. Otherwise it clears them.
        SyncBusyStateWithPendingRequest();
    }

    public bool CanInteract => _modelStatus.CanUseModel && !IsBusy;

    /// <summary>GPU vs CPU label for the last native load (shown next to "Owl is thinking").</summary>
    public static string ActiveInferenceModeLabel =>
        NativeBackendSelector.LastLoadUsedGpu ? "GPU" : "CPU";

    /// <summary>
    /// Если модель ещё отвечает в фоне после переключения чата (навигация страницы) —
    /// восстановить таймер, индикатор и статус в поле ввода.
    /// </summary>
    private void SyncBusyStateWithPendingRequest()
    {
        SubscribeToSessionMessages(CurrentSession);

        if (_historyService.TryGetPendingStartedAt(CurrentSession.Id, out var startedAt))
        {
            _thinkingStartedAt = startedAt;
            ThinkingSeconds = Math.Round((DateTime.Now - startedAt).TotalSeconds);
            IsBusy = true;
            _thinkingTimer.Start();
        }
        else
        {
            _thinkingTimer.Stop();
            IsBusy = false;
        }
    }

    /// <summary>
    /// Страховка: если ответ уже записан в сессию, но флаг pending не сбросился
    /// (гонка/прерванная навигация) — показываем ответ и убираем «В работе…».
    /// </summary>
    private void SubscribeToSessionMessages(ChatConversation session)
    {
        // Subscribing only once per session keeps the handler from being attached twice.
        if (ReferenceEquals(_subscribedSession, session))
            return;

        if (_subscribedSession is not null)
            _subscribedSession.Messages.CollectionChanged -= OnSessionMessagesChanged;

        _subscribedSession = session;
        session.Messages.CollectionChanged += OnSessionMessagesChanged;
    }

    private void OnSessionMessagesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            return;

        // Ignores notifications from a collection that is no longer the current chat's.
        if (sender != CurrentSession.Messages)
            return;

        // While a request for this chat is still pending, an added message is not its answer, so
        // the busy state stays.
        if (_historyService.TryGetPendingStartedAt(CurrentSession.Id, out _))
            return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            _thinkingTimer.Stop();
            IsBusy = false;
        });
    }

    /// <summary>
    /// True while the history is being (re)loaded into the session — shown as its own
    /// "reviewing" state, distinct from a normal message being generated.
    /// </summary>
    public bool ShowReviewingIndicator => IsReviewingHistory && !IsBusy;

    /// <summary>
    /// Один флаг занятого чата: генерация ответа или перечитывание истории тоже.
    /// </summary>
    public bool IsWorking => IsBusy || ShowReviewingIndicator;

    /// <summary>Пояснение для индикатора «в работе» — модель или просмотр контекста.</summary>
    public string BusyPhaseText => !ShowReviewingIndicator
        ? $"Owl is thinking ({ActiveInferenceModeLabel})..."
        : "Reviewing chat history...";

    private bool CanSend() => CanInteract;

    [RelayCommand]
    private void ToggleHistory()
    {
        IsHistoryVisible = !IsHistoryVisible;
    }

    [RelayCommand]
    private void ToggleSendOnEnter()
    {
        SendOnEnter = !SendOnEnter;
    }

    [RelayCommand]
    private void NewChat()
    {
        CurrentSession = _historyService.CreateSession();
        IsHistoryVisible = false;
        SyncBusyStateWithPendingRequest();
        BeginSwitchToSession(CurrentSession);
    }

    [RelayCommand]
    private void SelectSession(ChatConversation session)
    {
        CurrentSession = session;
        _historyService.SetActive(session);
        IsHistoryVisible = false;
        SyncBusyStateWithPendingRequest();
        BeginSwitchToSession(session);
    }

    private void BeginSwitchToSession(ChatConversation session)
    {
        IsReviewingHistory = true;
        _pendingSwitch = RunSwitchAsync(session);
    }

    private async Task RunSwitchAsync(ChatConversation session)
    {
        try
        {
            // A failed history reload is ignored so that sending still works and the indicator
            // still clears.
            await _tutorService.SwitchToConversationAsync(session);
        }
        catch
        {
        }
        finally
        {
            // A slower, older switch can finish after the user has moved on. Clearing the flag
            // only for the current session keeps the newer switch's "reviewing" state visible.
            if (ReferenceEquals(CurrentSession, session))
                IsReviewingHistory = false;
        }
    }

    [RelayCommand]
    private void DeleteSession(ChatConversation session)
    {
        bool wasCurrent = ReferenceEquals(session, CurrentSession);
        _historyService.DeleteSession(session);
        if (wasCurrent)
        {
            // When the open chat is deleted, the first remaining chat opens, or a new one if none
            // are left, and becomes the active chat the tutor answers in.
            CurrentSession = Sessions.FirstOrDefault() ?? _historyService.CreateSession();
            _historyService.SetActive(CurrentSession);
            SyncBusyStateWithPendingRequest();
            BeginSwitchToSession(CurrentSession);
        }
    }

    [RelayCommand(CanExecute = nameof(CanSend))]
    private async Task SendAsync()
    {
        string? question = InputText?.Trim();
        // Whitespace-only input is dropped. The check is repeated because the command can run
        // after CanExecute was last evaluated.
        if (string.IsNullOrEmpty(question) || !CanSend())
            return;

        // Captures the session up front so the reply and the pending flag stay with the chat that
        // asked, even if the user switches chats during the await.
        var session = CurrentSession;

        // Сообщение пользователя сразу — до любых await (загрузка Canvas, ожидание
        // смены истории).
        _historyService.AddMessage(session, "You", question);

        InputText = string.Empty;
        IsBusy = true;
        // Yields once so the busy indicator renders before the calendar load and model call.
        await Task.Yield(); // дать UI отрисовать «В работе…» до долгих операций

        // Таймер помогает увидеть, жива ли модель.
        _thinkingStartedAt = DateTime.Now;
        ThinkingSeconds = 0;
        _thinkingTimer.Start();

        // Флаг в сервисе истории — переживает навигацию между страницами.
        _historyService.SetPending(session.Id, true);

        try
        {
            var assignments = await LoadAssignmentsAsync();

            // Waits for the last chat switch to finish so the tutor answers with this chat's
            // history loaded. RunSwitchAsync swallows its own errors, so this await never throws
            // because of a failed switch.
            await _pendingSwitch;
            var response = await _tutorService.AskGeneralAsync(assignments, question);

            // Pending is cleared before the reply is added. When the Add notification arrives,
            // OnSessionMessagesChanged then sees no pending request and can drop the busy state.
            _historyService.SetPending(session.Id, false);
            _historyService.AddMessage(session, "Owl", response.Text, response.Elapsed.TotalSeconds, response.ModelId, response.UsedGpu);
        }
        catch (Exception ex)
        {
            _historyService.SetPending(session.Id, false);
            // The failure is shown as a reply in the chat instead of being thrown to the caller.
            _historyService.AddMessage(session, "Owl", $"Sorry, I couldn't answer that: {ex.Message}");
        }
        finally
        {
            // The timer and busy flag belong to the open chat, which may be another one with its
            // own request pending.
            if (ReferenceEquals(CurrentSession, session))
            {
                _thinkingTimer.Stop();
                IsBusy = false;
            }
        }
    }

    private async Task<System.Collections.Generic.List<Assignment>> LoadAssignmentsAsync()
    {
        var icalUrl = _settingsService.CanvasIcalUrl;
        // With no feed configured, the tutor gets an empty assignment list and no request is made.
        if (string.IsNullOrWhiteSpace(icalUrl))
            return new System.Collections.Generic.List<Assignment>();

        try
        {
            return await _calendarService.GetAssignmentsAsync(icalUrl);
        }
        catch
        {
            return new System.Collections.Generic.List<Assignment>();
        }
    }
}
