/*
 * Builds the chat page's element tree in code: a chat column plus a history panel shown by
 * IsHistoryVisible, with controls bound to view-model properties and commands by name.
 */
using System.Diagnostics.CodeAnalysis;
using BrimeVik.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace BrimeVik.Views
{
    public partial class ChatPage : ContentPage
    {
        /// <summary>
        /// Tells nullable analysis that every listed field is set once this method returns.
        /// </summary>
        [MemberNotNull("Root")]
        [MemberNotNull("MessagesList")]
        [MemberNotNull("StatusStack")]
        [MemberNotNull("InputRow")]
        [MemberNotNull("MessageEditor")]
        [MemberNotNull("SendOptionsStack")]
        [MemberNotNull("SendButton")]
        private void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            var timeAgoConverter = new TimeAgoConverter();
            var secondsToStringConverter = new SecondsToStringConverter();
            var objectNotNullConverter = new ObjectNotNullConverter();
            var boolToCheckGlyphConverter = new BoolToCheckGlyphConverter();
            var boolToGpuCpuConverter = new BoolToGpuCpuConverter();

            var historyItem = new ToolbarItem();
            var layoutGrid = new Grid();
            var chatGrid = new Grid();
            var modelStatusStack = new HorizontalStackLayout();
            var modelIndicator = new ActivityIndicator();
            var modelStatusLabel = new Label();
            var messagesList = new CollectionView();
            var statusStack = new HorizontalStackLayout();
            var busyIndicator = new ActivityIndicator();
            var busyPhaseLabel = new Label();
            var thinkingLabel = new Label();
            var inputRow = new Grid();
            var messageEditor = new Editor();
            var sendOptionsStack = new HorizontalStackLayout();
            var sendOnEnterTap = new TapGestureRecognizer();
            var sendOnEnterGlyph = new Label();
            var sendOnEnterLabel = new Label();
            var sendButton = new Button();
            var historyGrid = new Grid();
            var newChatButton = new Button();
            var sessionsList = new CollectionView();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Root", this);
            if (StyleId == null)
                StyleId = "Root";
            nameScope.RegisterName("MessagesList", messagesList);
            if (messagesList.StyleId == null)
                messagesList.StyleId = "MessagesList";
            nameScope.RegisterName("StatusStack", statusStack);
            if (statusStack.StyleId == null)
                statusStack.StyleId = "StatusStack";
            nameScope.RegisterName("InputRow", inputRow);
            if (inputRow.StyleId == null)
                inputRow.StyleId = "InputRow";
            nameScope.RegisterName("MessageEditor", messageEditor);
            if (messageEditor.StyleId == null)
                messageEditor.StyleId = "MessageEditor";
            nameScope.RegisterName("SendOptionsStack", sendOptionsStack);
            if (sendOptionsStack.StyleId == null)
                sendOptionsStack.StyleId = "SendOptionsStack";
            nameScope.RegisterName("SendButton", sendButton);
            if (sendButton.StyleId == null)
                sendButton.StyleId = "SendButton";

            Root = this;
            MessagesList = messagesList;
            StatusStack = statusStack;
            InputRow = inputRow;
            MessageEditor = messageEditor;
            SendOptionsStack = sendOptionsStack;
            SendButton = sendButton;

            Title = "Chat";
            Resources.Add("InverseBoolConverter", inverseBoolConverter);
            Resources.Add("TimeAgoConverter", timeAgoConverter);
            Resources.Add("SecondsToStringConverter", secondsToStringConverter);
            Resources.Add("ObjectNotNullConverter", objectNotNullConverter);
            Resources.Add("BoolToCheckGlyphConverter", boolToCheckGlyphConverter);
            Resources.Add("BoolToGpuCpuConverter", boolToGpuCpuConverter);

            historyItem.Text = "History";
            historyItem.SetBinding(MenuItem.CommandProperty, new Binding("ToggleHistoryCommand"));
            ToolbarItems.Add(historyItem);

            layoutGrid.ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto));

            Grid.SetColumn(chatGrid, 0);
            chatGrid.RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(28)),
                new RowDefinition(GridLength.Auto));
            chatGrid.Padding = new Thickness(16);
            chatGrid.RowSpacing = 12;

            Grid.SetRow(modelStatusStack, 0);
            modelStatusStack.Spacing = 8;
            modelStatusStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ModelStatus.CanUseModel", converter: inverseBoolConverter));
            modelIndicator.IsRunning = true;
            modelStatusStack.Children.Add(modelIndicator);
            modelStatusLabel.SetBinding(Label.TextProperty, new Binding("ModelStatus.StatusMessage"));
            modelStatusLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            modelStatusLabel.VerticalOptions = LayoutOptions.Center;
            modelStatusStack.Children.Add(modelStatusLabel);
            chatGrid.Children.Add(modelStatusStack);

            Grid.SetRow(messagesList, 1);
            messagesList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CurrentSession.Messages"));
            var messageTemplateLoader = new MessageTemplateLoader();
            var messageTemplate = new DataTemplate(messageTemplateLoader.LoadDataTemplate);
            messageTemplateLoader.root = this;
            messagesList.ItemTemplate = messageTemplate;
            chatGrid.Children.Add(messagesList);

            Grid.SetRow(statusStack, 2);
            statusStack.Spacing = 6;
            statusStack.VerticalOptions = LayoutOptions.Center;
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsWorking"));
            busyIndicator.HeightRequest = 14;
            busyIndicator.WidthRequest = 14;
            busyIndicator.Scale = 0.7;
            statusStack.Children.Add(busyIndicator);
            busyPhaseLabel.SetBinding(Label.TextProperty, new Binding("BusyPhaseText"));
            busyPhaseLabel.FontSize = 11;
            busyPhaseLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            busyPhaseLabel.VerticalOptions = LayoutOptions.Center;
            busyPhaseLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorking"));
            statusStack.Children.Add(busyPhaseLabel);
            thinkingLabel.SetBinding(Label.TextProperty, new Binding("ThinkingSeconds", stringFormat: "{0:0}s"));
            thinkingLabel.FontSize = 11;
            thinkingLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            thinkingLabel.VerticalOptions = LayoutOptions.Center;
            thinkingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            statusStack.Children.Add(thinkingLabel);
            chatGrid.Children.Add(statusStack);

            Grid.SetRow(inputRow, 3);
            inputRow.ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto));
            inputRow.RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto));
            inputRow.ColumnSpacing = 8;
            inputRow.RowSpacing = 8;
            inputRow.SizeChanged += OnInputRowSizeChanged;

            Grid.SetRow(messageEditor, 0);
            Grid.SetColumn(messageEditor, 0);
            messageEditor.Placeholder = "Ask about your assignments...";
            messageEditor.SetBinding(Editor.TextProperty, new Binding("InputText"));
            messageEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            messageEditor.MinimumHeightRequest = 80;
            messageEditor.MaxLength = 4000;
            messageEditor.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanInteract"));
            inputRow.Children.Add(messageEditor);

            Grid.SetRow(sendOptionsStack, 0);
            Grid.SetColumn(sendOptionsStack, 1);
            sendOptionsStack.Spacing = 6;
            sendOptionsStack.VerticalOptions = LayoutOptions.End;
            sendOptionsStack.HorizontalOptions = LayoutOptions.Start;
            sendOnEnterTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleSendOnEnterCommand"));
            sendOptionsStack.GestureRecognizers.Add(sendOnEnterTap);
            sendOnEnterGlyph.SetBinding(Label.TextProperty, new Binding("SendOnEnter", converter: boolToCheckGlyphConverter));
            sendOnEnterGlyph.FontSize = 18;
            sendOnEnterGlyph.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            sendOnEnterGlyph.VerticalOptions = LayoutOptions.Center;
            sendOptionsStack.Children.Add(sendOnEnterGlyph);
            sendOnEnterLabel.Text = "Send on Enter";
            sendOnEnterLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            sendOnEnterLabel.FontSize = 12;
            sendOnEnterLabel.VerticalOptions = LayoutOptions.Center;
            sendOnEnterLabel.HorizontalOptions = LayoutOptions.Start;
            sendOptionsStack.Children.Add(sendOnEnterLabel);
            inputRow.Children.Add(sendOptionsStack);

            Grid.SetRow(sendButton, 0);
            Grid.SetColumn(sendButton, 2);
            sendButton.Text = "Send";
            sendButton.SetBinding(Button.CommandProperty, new Binding("SendCommand"));
            sendButton.VerticalOptions = LayoutOptions.End;
            inputRow.Children.Add(sendButton);
            chatGrid.Children.Add(inputRow);
            layoutGrid.Children.Add(chatGrid);

            Grid.SetColumn(historyGrid, 1);
            historyGrid.WidthRequest = 260;
            historyGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "HistoryPanelBackground");
            historyGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHistoryVisible"));
            historyGrid.RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star));
            historyGrid.Padding = new Thickness(8);
            historyGrid.RowSpacing = 8;

            Grid.SetRow(newChatButton, 0);
            newChatButton.Text = "+ New Chat";
            newChatButton.SetBinding(Button.CommandProperty, new Binding("NewChatCommand"));
            historyGrid.Children.Add(newChatButton);

            Grid.SetRow(sessionsList, 1);
            sessionsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Sessions"));
            var sessionTemplateLoader = new SessionTemplateLoader();
            var sessionTemplate = new DataTemplate(sessionTemplateLoader.LoadDataTemplate);
            sessionTemplateLoader.root = this;
            sessionsList.ItemTemplate = sessionTemplate;
            historyGrid.Children.Add(sessionsList);
            layoutGrid.Children.Add(historyGrid);

            Content = layoutGrid;
        }
    }
}
