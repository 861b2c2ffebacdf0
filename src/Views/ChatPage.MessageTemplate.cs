/*
 * Builds, in code, the view shown for each chat message. Every item is a grid whose single cell
 * holds two overlapping children: a message stack (header with author, elapsed time and device,
 * then a markdown body) and a centred divider label. Both children's visibility is bound to
 * IsHandoffDivider, the stack through a converter and the divider directly, so the flag decides
 * which one appears. Bindings carry no source, so they resolve against each item's ChatMessage.
 */
using BrimeVik.Controls;
using BrimeVik.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace BrimeVik.Views;

/// <summary>
/// Native MAUI chat page.
/// </summary>
public partial class ChatPage : ContentPage
{
    /// <summary>
    /// Passing a factory method means each realized item gets its own freshly built view rather
    /// than sharing one instance.
    /// </summary>
    private DataTemplate CreateMessageTemplate() => new DataTemplate(CreateMessageView);

    private View CreateMessageView()
    {
        var messageStack = new VerticalStackLayout { Padding = new Thickness(8) };
        // This binding pairs with the divider's visibility binding below, since both read the same
        // flag.
        messageStack.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ChatMessage.IsHandoffDivider), converter: FindConverter("InverseBoolConverter")));

        var header = new HorizontalStackLayout { Spacing = 8 };

        var authorLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 12 };
        authorLabel.SetBinding(Label.TextProperty, new Binding(nameof(ChatMessage.Author)));
        authorLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        header.Children.Add(authorLabel);

        var elapsedLabel = new Label { FontSize = 12 };
        elapsedLabel.SetBinding(Label.TextProperty,
            new Binding(nameof(ChatMessage.ElapsedSeconds), converter: FindConverter("SecondsToStringConverter")));
        elapsedLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        // Hidden or shown according to a converter on ElapsedSeconds; the device label uses the
        // same pattern on UsedGpu.
        elapsedLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ChatMessage.ElapsedSeconds), converter: FindConverter("ObjectNotNullConverter")));
        // Hovering the elapsed time shows the message's ModelId as a tooltip.
        elapsedLabel.SetBinding(ToolTipProperties.TextProperty, new Binding(nameof(ChatMessage.ModelId)));
        header.Children.Add(elapsedLabel);

        var deviceLabel = new Label { FontSize = 11, Opacity = 0.7 };
        deviceLabel.SetBinding(Label.TextProperty,
            new Binding(nameof(ChatMessage.UsedGpu), converter: FindConverter("BoolToGpuCpuConverter")));
        deviceLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        deviceLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(ChatMessage.UsedGpu), converter: FindConverter("ObjectNotNullConverter")));
        header.Children.Add(deviceLabel);

        messageStack.Children.Add(header);

        var markdownView = new MarkdownView();
        markdownView.SetBinding(MarkdownView.TextProperty, new Binding(nameof(ChatMessage.DisplayText)));
        messageStack.Children.Add(markdownView);

        var dividerLabel = new Label
        {
            Padding = new Thickness(8, 4),
            FontSize = 11,
            FontAttributes = FontAttributes.Italic,
            Opacity = 0.6,
            HorizontalTextAlignment = TextAlignment.Center
        };
        // The divider reuses DisplayText as its caption, so the same message text feeds both
        // children.
        dividerLabel.SetBinding(Label.TextProperty, new Binding(nameof(ChatMessage.DisplayText)));
        dividerLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
        dividerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ChatMessage.IsHandoffDivider)));

        // With no row or column definitions, both children share one cell and overlap, leaving
        // visibility to choose what is seen.
        var grid = new Grid();
        grid.Children.Add(messageStack);
        grid.Children.Add(dividerLabel);
        return grid;
    }
}
