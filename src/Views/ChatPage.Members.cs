using System.Collections.Specialized;
using BrimeVik.Models;
using BrimeVik.ViewModels;

namespace BrimeVik.Views;

/// <summary>
/// ChatPage's constructor, the elements InitializeComponent names, the input row's layout and the
/// row loaders its two lists use.
/// </summary>
public partial class ChatPage : ContentPage
{
    /// <summary>Below this width the send options move under the editor.</summary>
    private const double NarrowInputRowWidth = 560;

    private readonly ChatViewModel _viewModel;
    private ChatConversation? _scrolledSession;

    private ChatPage Root;
    private CollectionView MessagesList;
    private HorizontalStackLayout StatusStack;
    private Grid InputRow;
    private Editor MessageEditor;
    private HorizontalStackLayout SendOptionsStack;
    private Button SendButton;

    public ChatPage(ChatViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        MessageEditor.TextChanged += OnEditorTextChanged;
        _viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ChatViewModel.CurrentSession))
                FollowSession();
        };
        FollowSession();
    }

    /// <summary>
    /// With Send on Enter on, a typed Enter sends the message instead of staying as a newline.
    /// </summary>
    private void OnEditorTextChanged(object? sender, TextChangedEventArgs e)
    {
        var text = e.NewTextValue ?? string.Empty;
        if (!_viewModel.SendOnEnter || !text.EndsWith('\n') || text.Length <= (e.OldTextValue?.Length ?? 0))
            return;
        MessageEditor.Text = text.TrimEnd('\r', '\n');
        if (_viewModel.SendCommand.CanExecute(null))
            _viewModel.SendCommand.Execute(null);
    }

    /// <summary>Keeps the newest message of the open chat in view.</summary>
    private void FollowSession()
    {
        if (_scrolledSession != null)
            _scrolledSession.Messages.CollectionChanged -= OnMessagesChanged;
        _scrolledSession = _viewModel.CurrentSession;
        _scrolledSession.Messages.CollectionChanged += OnMessagesChanged;
        ScrollToNewest();
    }

    private void OnMessagesChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        Dispatcher.Dispatch(ScrollToNewest);

    private void ScrollToNewest()
    {
        if (_scrolledSession?.Messages.Count > 0)
            MessagesList.ScrollTo(_scrolledSession.Messages.Count - 1, position: ScrollToPosition.End, animate: false);
    }

    private void OnInputRowSizeChanged(object? sender, EventArgs e)
    {
        bool narrow = InputRow.Width < NarrowInputRowWidth;
        if (narrow == (Grid.GetRow(SendOptionsStack) == 1))
            return;
        if (narrow && InputRow.RowDefinitions.Count < 2)
            InputRow.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        Grid.SetRow(SendOptionsStack, narrow ? 1 : 0);
        Grid.SetColumn(SendOptionsStack, narrow ? 0 : 1);
        Grid.SetRow(SendButton, narrow ? 1 : 0);
    }

    /// <summary>One chat message row, built by CreateMessageView.</summary>
    private class MessageTemplateLoader
    {
        public ChatPage root;

        public View LoadDataTemplate() => root.CreateMessageView();
    }

    /// <summary>One row of the history panel, built by CreateSessionItemTemplate.</summary>
    private class SessionTemplateLoader
    {
        public ChatPage root;

        public View LoadDataTemplate() => (View)root.CreateSessionItemTemplate().CreateContent();
    }
}
