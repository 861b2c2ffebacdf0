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
        /// Fields listed in MemberNotNull must all be assigned before this method returns; the
        /// named elements are registered in the page's name scope.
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
            messageTemplateLoader._scope0 = nameScope;
            messageTemplateLoader._scope1 = nameScope;
            messageTemplateLoader._scope2 = nameScope;
            messageTemplateLoader._scope3 = nameScope;
            messageTemplateLoader._scope4 = nameScope;
            messageTemplateLoader._scope5 = nameScope;
            messageTemplateLoader._scope6 = nameScope;
            messageTemplateLoader._scope7 = nameScope;
            messageTemplateLoader._scope8 = nameScope;
            messageTemplateLoader._scope9 = nameScope;
            messageTemplateLoader._scope10 = nameScope;
            messageTemplateLoader._scope11 = nameScope;
            messageTemplateLoader._scope12 = nameScope;
            messageTemplateLoader._scope13 = nameScope;
            messageTemplateLoader._scope14 = nameScope;
            messageTemplateLoader._scope15 = nameScope;
            messageTemplateLoader._scope16 = nameScope;
            messageTemplateLoader._scope17 = nameScope;
            messageTemplateLoader._scope18 = nameScope;
            messageTemplateLoader._scope19 = nameScope;
            messageTemplateLoader._scope20 = nameScope;
            messageTemplateLoader._scope21 = nameScope;
            messageTemplateLoader._scope22 = nameScope;
            messageTemplateLoader._scope23 = nameScope;
            messageTemplateLoader._scope24 = nameScope;
            messageTemplateLoader._scope25 = nameScope;
            messageTemplateLoader._scope26 = nameScope;
            messageTemplateLoader._scope27 = nameScope;
            messageTemplateLoader._scope28 = nameScope;
            messageTemplateLoader._scope29 = nameScope;
            messageTemplateLoader._scope30 = nameScope;
            messageTemplateLoader._scope31 = nameScope;
            messageTemplateLoader._scope32 = nameScope;
            messageTemplateLoader._scope33 = nameScope;
            messageTemplateLoader._scope34 = nameScope;
            messageTemplateLoader._scope35 = nameScope;
            messageTemplateLoader._scope36 = nameScope;
            messageTemplateLoader._scope37 = nameScope;
            messageTemplateLoader._scope38 = nameScope;
            messageTemplateLoader._scope39 = nameScope;
            messageTemplateLoader._scope40 = nameScope;
            messageTemplateLoader._scope41 = nameScope;
            messageTemplateLoader._scope42 = nameScope;
            messageTemplateLoader._scope43 = nameScope;
            messageTemplateLoader._scope44 = nameScope;
            messageTemplateLoader._scope45 = nameScope;
            messageTemplateLoader._scope46 = nameScope;
            messageTemplateLoader._scope47 = nameScope;
            messageTemplateLoader._scope48 = nameScope;
            messageTemplateLoader._scope49 = nameScope;
            messageTemplateLoader._scope50 = nameScope;
            messageTemplateLoader._scope51 = nameScope;
            messageTemplateLoader._scope52 = nameScope;
            messageTemplateLoader._scope53 = nameScope;
            messageTemplateLoader._scope54 = nameScope;
            messageTemplateLoader._scope55 = nameScope;
            messageTemplateLoader._scope56 = nameScope;
            messageTemplateLoader._scope57 = nameScope;
            messageTemplateLoader._scope58 = nameScope;
            messageTemplateLoader._scope59 = nameScope;
            messageTemplateLoader._scope60 = nameScope;
            messageTemplateLoader._scope61 = nameScope;
            messageTemplateLoader._scope62 = nameScope;
            messageTemplateLoader._scope63 = nameScope;
            messageTemplateLoader._scope64 = nameScope;
            messageTemplateLoader._scope65 = nameScope;
            messageTemplateLoader._scope66 = nameScope;
            messageTemplateLoader._scope67 = nameScope;
            messageTemplateLoader._scope68 = nameScope;
            messageTemplateLoader._scope69 = nameScope;
            messageTemplateLoader._scope70 = nameScope;
            messageTemplateLoader._scope71 = nameScope;
            messageTemplateLoader._scope72 = nameScope;
            messageTemplateLoader._scope73 = nameScope;
            messageTemplateLoader._scope74 = nameScope;
            messageTemplateLoader._scope75 = nameScope;
            messageTemplateLoader._scope76 = nameScope;
            messageTemplateLoader._scope77 = nameScope;
            messageTemplateLoader._scope78 = nameScope;
            messageTemplateLoader._scope79 = nameScope;
            messageTemplateLoader._scope80 = nameScope;
            messageTemplateLoader._scope81 = nameScope;
            messageTemplateLoader._scope82 = nameScope;
            messageTemplateLoader._scope83 = nameScope;
            messageTemplateLoader._scope84 = nameScope;
            messageTemplateLoader._scope85 = nameScope;
            messageTemplateLoader._scope86 = nameScope;
            messageTemplateLoader._scope87 = nameScope;
            messageTemplateLoader._scope88 = nameScope;
            messageTemplateLoader._scope89 = nameScope;
            messageTemplateLoader._scope90 = nameScope;
            messageTemplateLoader._scope91 = nameScope;
            messageTemplateLoader._scope92 = nameScope;
            messageTemplateLoader._scope93 = nameScope;
            messageTemplateLoader._scope94 = nameScope;
            messageTemplateLoader._scope95 = nameScope;
            messageTemplateLoader._scope96 = nameScope;
            messageTemplateLoader._scope97 = nameScope;
            messageTemplateLoader._scope98 = nameScope;
            messageTemplateLoader._scope99 = nameScope;
            messageTemplateLoader._scope100 = nameScope;
            messageTemplateLoader._scope101 = nameScope;
            messageTemplateLoader._scope102 = nameScope;
            messageTemplateLoader._scope103 = nameScope;
            messageTemplateLoader._scope104 = nameScope;
            messageTemplateLoader._scope105 = nameScope;
            messageTemplateLoader._scope106 = nameScope;
            messageTemplateLoader._scope107 = nameScope;
            messageTemplateLoader._scope108 = nameScope;
            messageTemplateLoader._scope109 = nameScope;
            messageTemplateLoader._scope110 = nameScope;
            messageTemplateLoader._scope111 = nameScope;
            messageTemplateLoader._scope112 = nameScope;
            messageTemplateLoader._scope113 = nameScope;
            messageTemplateLoader._scope114 = nameScope;
            messageTemplateLoader._scope115 = nameScope;
            messageTemplateLoader._scope116 = nameScope;
            messageTemplateLoader._scope117 = nameScope;
            messageTemplateLoader._scope118 = nameScope;
            messageTemplateLoader._scope119 = nameScope;
            messageTemplateLoader._scope120 = nameScope;
            messageTemplateLoader._scope121 = nameScope;
            messageTemplateLoader._scope122 = nameScope;
            messageTemplateLoader._scope123 = nameScope;
            messageTemplateLoader._scope124 = nameScope;
            messageTemplateLoader._scope125 = nameScope;
            messageTemplateLoader._scope126 = nameScope;
            messageTemplateLoader._scope127 = nameScope;
            messageTemplateLoader._scope128 = nameScope;
            messageTemplateLoader._scope129 = nameScope;
            messageTemplateLoader._scope130 = nameScope;
            messageTemplateLoader._scope131 = nameScope;
            messageTemplateLoader._scope132 = nameScope;
            messageTemplateLoader._scope133 = nameScope;
            messageTemplateLoader._scope134 = nameScope;
            messageTemplateLoader._scope135 = nameScope;
            messageTemplateLoader._scope136 = nameScope;
            messageTemplateLoader._scope137 = nameScope;
            messageTemplateLoader._scope138 = nameScope;
            messageTemplateLoader._scope139 = nameScope;
            messageTemplateLoader._scope140 = nameScope;
            messageTemplateLoader._scope141 = nameScope;
            messageTemplateLoader._scope142 = nameScope;
            messageTemplateLoader._scope143 = nameScope;
            messageTemplateLoader._scope144 = nameScope;
            messageTemplateLoader._scope145 = nameScope;
            messageTemplateLoader._scope146 = nameScope;
            messageTemplateLoader._scope147 = nameScope;
            messageTemplateLoader._scope148 = nameScope;
            messageTemplateLoader._scope149 = nameScope;
            messageTemplateLoader._scope150 = nameScope;
            messageTemplateLoader._scope151 = nameScope;
            messageTemplateLoader._scope152 = nameScope;
            messageTemplateLoader._scope153 = nameScope;
            messageTemplateLoader._scope154 = nameScope;
            var messageTemplate = new DataTemplate(messageTemplateLoader.LoadDataTemplate);
            messageTemplateLoader.parentValues = new object[] { messageTemplate, messagesList, chatGrid, layoutGrid, this };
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
            sessionTemplateLoader._scope0 = nameScope;
            sessionTemplateLoader._scope1 = nameScope;
            sessionTemplateLoader._scope2 = nameScope;
            sessionTemplateLoader._scope3 = nameScope;
            sessionTemplateLoader._scope4 = nameScope;
            sessionTemplateLoader._scope5 = nameScope;
            sessionTemplateLoader._scope6 = nameScope;
            sessionTemplateLoader._scope7 = nameScope;
            sessionTemplateLoader._scope8 = nameScope;
            sessionTemplateLoader._scope9 = nameScope;
            sessionTemplateLoader._scope10 = nameScope;
            sessionTemplateLoader._scope11 = nameScope;
            sessionTemplateLoader._scope12 = nameScope;
            sessionTemplateLoader._scope13 = nameScope;
            sessionTemplateLoader._scope14 = nameScope;
            sessionTemplateLoader._scope15 = nameScope;
            sessionTemplateLoader._scope16 = nameScope;
            sessionTemplateLoader._scope17 = nameScope;
            sessionTemplateLoader._scope18 = nameScope;
            sessionTemplateLoader._scope19 = nameScope;
            sessionTemplateLoader._scope20 = nameScope;
            sessionTemplateLoader._scope21 = nameScope;
            sessionTemplateLoader._scope22 = nameScope;
            sessionTemplateLoader._scope23 = nameScope;
            sessionTemplateLoader._scope24 = nameScope;
            sessionTemplateLoader._scope25 = nameScope;
            sessionTemplateLoader._scope26 = nameScope;
            sessionTemplateLoader._scope27 = nameScope;
            sessionTemplateLoader._scope28 = nameScope;
            sessionTemplateLoader._scope29 = nameScope;
            sessionTemplateLoader._scope30 = nameScope;
            sessionTemplateLoader._scope31 = nameScope;
            sessionTemplateLoader._scope32 = nameScope;
            sessionTemplateLoader._scope33 = nameScope;
            sessionTemplateLoader._scope34 = nameScope;
            sessionTemplateLoader._scope35 = nameScope;
            sessionTemplateLoader._scope36 = nameScope;
            sessionTemplateLoader._scope37 = nameScope;
            sessionTemplateLoader._scope38 = nameScope;
            sessionTemplateLoader._scope39 = nameScope;
            sessionTemplateLoader._scope40 = nameScope;
            sessionTemplateLoader._scope41 = nameScope;
            sessionTemplateLoader._scope42 = nameScope;
            sessionTemplateLoader._scope43 = nameScope;
            sessionTemplateLoader._scope44 = nameScope;
            sessionTemplateLoader._scope45 = nameScope;
            sessionTemplateLoader._scope46 = nameScope;
            sessionTemplateLoader._scope47 = nameScope;
            sessionTemplateLoader._scope48 = nameScope;
            sessionTemplateLoader._scope49 = nameScope;
            sessionTemplateLoader._scope50 = nameScope;
            sessionTemplateLoader._scope51 = nameScope;
            sessionTemplateLoader._scope52 = nameScope;
            sessionTemplateLoader._scope53 = nameScope;
            sessionTemplateLoader._scope54 = nameScope;
            sessionTemplateLoader._scope55 = nameScope;
            sessionTemplateLoader._scope56 = nameScope;
            sessionTemplateLoader._scope57 = nameScope;
            sessionTemplateLoader._scope58 = nameScope;
            sessionTemplateLoader._scope59 = nameScope;
            sessionTemplateLoader._scope60 = nameScope;
            sessionTemplateLoader._scope61 = nameScope;
            sessionTemplateLoader._scope62 = nameScope;
            sessionTemplateLoader._scope63 = nameScope;
            sessionTemplateLoader._scope64 = nameScope;
            sessionTemplateLoader._scope65 = nameScope;
            sessionTemplateLoader._scope66 = nameScope;
            sessionTemplateLoader._scope67 = nameScope;
            sessionTemplateLoader._scope68 = nameScope;
            sessionTemplateLoader._scope69 = nameScope;
            sessionTemplateLoader._scope70 = nameScope;
            sessionTemplateLoader._scope71 = nameScope;
            sessionTemplateLoader._scope72 = nameScope;
            sessionTemplateLoader._scope73 = nameScope;
            sessionTemplateLoader._scope74 = nameScope;
            sessionTemplateLoader._scope75 = nameScope;
            sessionTemplateLoader._scope76 = nameScope;
            sessionTemplateLoader._scope77 = nameScope;
            sessionTemplateLoader._scope78 = nameScope;
            sessionTemplateLoader._scope79 = nameScope;
            sessionTemplateLoader._scope80 = nameScope;
            sessionTemplateLoader._scope81 = nameScope;
            sessionTemplateLoader._scope82 = nameScope;
            sessionTemplateLoader._scope83 = nameScope;
            sessionTemplateLoader._scope84 = nameScope;
            sessionTemplateLoader._scope85 = nameScope;
            sessionTemplateLoader._scope86 = nameScope;
            sessionTemplateLoader._scope87 = nameScope;
            sessionTemplateLoader._scope88 = nameScope;
            sessionTemplateLoader._scope89 = nameScope;
            sessionTemplateLoader._scope90 = nameScope;
            sessionTemplateLoader._scope91 = nameScope;
            sessionTemplateLoader._scope92 = nameScope;
            sessionTemplateLoader._scope93 = nameScope;
            sessionTemplateLoader._scope94 = nameScope;
            sessionTemplateLoader._scope95 = nameScope;
            sessionTemplateLoader._scope96 = nameScope;
            sessionTemplateLoader._scope97 = nameScope;
            sessionTemplateLoader._scope98 = nameScope;
            sessionTemplateLoader._scope99 = nameScope;
            sessionTemplateLoader._scope100 = nameScope;
            sessionTemplateLoader._scope101 = nameScope;
            sessionTemplateLoader._scope102 = nameScope;
            sessionTemplateLoader._scope103 = nameScope;
            sessionTemplateLoader._scope104 = nameScope;
            sessionTemplateLoader._scope105 = nameScope;
            sessionTemplateLoader._scope106 = nameScope;
            sessionTemplateLoader._scope107 = nameScope;
            sessionTemplateLoader._scope108 = nameScope;
            sessionTemplateLoader._scope109 = nameScope;
            sessionTemplateLoader._scope110 = nameScope;
            sessionTemplateLoader._scope111 = nameScope;
            sessionTemplateLoader._scope112 = nameScope;
            sessionTemplateLoader._scope113 = nameScope;
            sessionTemplateLoader._scope114 = nameScope;
            sessionTemplateLoader._scope115 = nameScope;
            sessionTemplateLoader._scope116 = nameScope;
            sessionTemplateLoader._scope117 = nameScope;
            sessionTemplateLoader._scope118 = nameScope;
            sessionTemplateLoader._scope119 = nameScope;
            sessionTemplateLoader._scope120 = nameScope;
            sessionTemplateLoader._scope121 = nameScope;
            sessionTemplateLoader._scope122 = nameScope;
            sessionTemplateLoader._scope123 = nameScope;
            sessionTemplateLoader._scope124 = nameScope;
            sessionTemplateLoader._scope125 = nameScope;
            sessionTemplateLoader._scope126 = nameScope;
            sessionTemplateLoader._scope127 = nameScope;
            sessionTemplateLoader._scope128 = nameScope;
            sessionTemplateLoader._scope129 = nameScope;
            sessionTemplateLoader._scope130 = nameScope;
            sessionTemplateLoader._scope131 = nameScope;
            sessionTemplateLoader._scope132 = nameScope;
            sessionTemplateLoader._scope133 = nameScope;
            sessionTemplateLoader._scope134 = nameScope;
            sessionTemplateLoader._scope135 = nameScope;
            sessionTemplateLoader._scope136 = nameScope;
            sessionTemplateLoader._scope137 = nameScope;
            sessionTemplateLoader._scope138 = nameScope;
            sessionTemplateLoader._scope139 = nameScope;
            sessionTemplateLoader._scope140 = nameScope;
            sessionTemplateLoader._scope141 = nameScope;
            sessionTemplateLoader._scope142 = nameScope;
            sessionTemplateLoader._scope143 = nameScope;
            sessionTemplateLoader._scope144 = nameScope;
            sessionTemplateLoader._scope145 = nameScope;
            sessionTemplateLoader._scope146 = nameScope;
            sessionTemplateLoader._scope147 = nameScope;
            sessionTemplateLoader._scope148 = nameScope;
            sessionTemplateLoader._scope149 = nameScope;
            sessionTemplateLoader._scope150 = nameScope;
            sessionTemplateLoader._scope151 = nameScope;
            sessionTemplateLoader._scope152 = nameScope;
            sessionTemplateLoader._scope153 = nameScope;
            sessionTemplateLoader._scope154 = nameScope;
            var sessionTemplate = new DataTemplate(sessionTemplateLoader.LoadDataTemplate);
            sessionTemplateLoader.parentValues = new object[] { sessionTemplate, sessionsList, historyGrid, layoutGrid, this };
            sessionTemplateLoader.root = this;
            sessionsList.ItemTemplate = sessionTemplate;
            historyGrid.Children.Add(sessionsList);
            layoutGrid.Children.Add(historyGrid);

            Content = layoutGrid;
        }
    }
}
