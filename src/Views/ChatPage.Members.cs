using System.Collections.Specialized;
using Microsoft.Maui.Controls.Internals;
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
    private class MessageTemplateLoader : TemplateLoaderScopes
    {
        public ChatPage root;
        public object[] parentValues;

        public View LoadDataTemplate() => root.CreateMessageView();
    }

    /// <summary>One row of the history panel, built by CreateSessionItemTemplate.</summary>
    private class SessionTemplateLoader : TemplateLoaderScopes
    {
        public ChatPage root;
        public object[] parentValues;

        public View LoadDataTemplate() => (View)root.CreateSessionItemTemplate().CreateContent();
    }

    /// <summary>The name scopes the page hands each loader, one per named element of a row.</summary>
    private class TemplateLoaderScopes
    {
        public INameScope _scope0, _scope1, _scope2, _scope3, _scope4, _scope5, _scope6, _scope7, _scope8, _scope9,
            _scope10, _scope11, _scope12, _scope13, _scope14, _scope15, _scope16, _scope17, _scope18, _scope19,
            _scope20, _scope21, _scope22, _scope23, _scope24, _scope25, _scope26, _scope27, _scope28, _scope29,
            _scope30, _scope31, _scope32, _scope33, _scope34, _scope35, _scope36, _scope37, _scope38, _scope39,
            _scope40, _scope41, _scope42, _scope43, _scope44, _scope45, _scope46, _scope47, _scope48, _scope49,
            _scope50, _scope51, _scope52, _scope53, _scope54, _scope55, _scope56, _scope57, _scope58, _scope59,
            _scope60, _scope61, _scope62, _scope63, _scope64, _scope65, _scope66, _scope67, _scope68, _scope69,
            _scope70, _scope71, _scope72, _scope73, _scope74, _scope75, _scope76, _scope77, _scope78, _scope79,
            _scope80, _scope81, _scope82, _scope83, _scope84, _scope85, _scope86, _scope87, _scope88, _scope89,
            _scope90, _scope91, _scope92, _scope93, _scope94, _scope95, _scope96, _scope97, _scope98, _scope99,
            _scope100, _scope101, _scope102, _scope103, _scope104, _scope105, _scope106, _scope107, _scope108, _scope109,
            _scope110, _scope111, _scope112, _scope113, _scope114, _scope115, _scope116, _scope117, _scope118, _scope119,
            _scope120, _scope121, _scope122, _scope123, _scope124, _scope125, _scope126, _scope127, _scope128, _scope129,
            _scope130, _scope131, _scope132, _scope133, _scope134, _scope135, _scope136, _scope137, _scope138, _scope139,
            _scope140, _scope141, _scope142, _scope143, _scope144, _scope145, _scope146, _scope147, _scope148, _scope149,
            _scope150, _scope151, _scope152, _scope153, _scope154;
    }
}
