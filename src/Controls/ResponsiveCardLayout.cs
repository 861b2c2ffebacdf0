using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace BrimeVik.Controls;

/// <summary>
/// Lays children out in a responsive wrapping grid: as many equal-width
/// columns as fit at <see cref="MinItemWidth"/> (capped at
/// <see cref="MaxItemWidth"/>, so a desktop window gets more columns side by
/// side) while shrinking back to a single column on a phone. Rows are
/// top-aligned and sized to their tallest cell.
/// </summary>
public class ResponsiveCardLayout : Microsoft.Maui.Controls.Layout
{
    /// <summary>
    /// Defaults are in device-independent units; MinItemWidth should stay at or below MaxItemWidth.
    /// </summary>
    public static readonly BindableProperty MinItemWidthProperty =
        BindableProperty.Create(nameof(MinItemWidth), typeof(double), typeof(ResponsiveCardLayout), 340d);

    public static readonly BindableProperty MaxItemWidthProperty =
        BindableProperty.Create(nameof(MaxItemWidth), typeof(double), typeof(ResponsiveCardLayout), 550d);

    public static readonly BindableProperty SpacingProperty =
        BindableProperty.Create(nameof(Spacing), typeof(double), typeof(ResponsiveCardLayout), 8d);

    public double MinItemWidth
    {
        get => (double)GetValue(MinItemWidthProperty);
        set => SetValue(MinItemWidthProperty, value);
    }

    public double MaxItemWidth
    {
        get => (double)GetValue(MaxItemWidthProperty);
        set => SetValue(MaxItemWidthProperty, value);
    }

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    /// <summary>
    /// Measure and arrange are handled by the manager below.
    /// </summary>
    protected override ILayoutManager CreateLayoutManager() => new ResponsiveCardLayoutManager(this);
}

/// <summary>
/// Measure and ArrangeChildren must use the same column rule and per-row logic, or arranged heights
/// won't match the measured size.
/// </summary>
internal class ResponsiveCardLayoutManager : ILayoutManager
{
    private readonly ResponsiveCardLayout _layout;

    public ResponsiveCardLayoutManager(ResponsiveCardLayout layout) => _layout = layout;

    public Size Measure(double widthConstraint, double heightConstraint)
    {
        (int columns, double itemWidth) = ComputeColumns(widthConstraint);
        double spacing = _layout.Spacing;
        double total = 0;
        double rowHeight = 0;
        int col = 0;

        foreach (var child in _layout)
        {
            // Children get the column width and unlimited height so each reports its natural
            // height.
            Size childSize = child.Measure(itemWidth, double.PositiveInfinity);
            rowHeight = Math.Max(rowHeight, childSize.Height);
            col++;

            // A full row adds its tallest cell plus one spacing gap.
            if (col == columns)
            {
                total += rowHeight + spacing;
                rowHeight = 0;
                col = 0;
            }
        }

        // An empty layout has total 0 and col 0 and measures zero height.
        if (col > 0)
            total += rowHeight; // partial final row
        else if (total > 0)
            total -= spacing;   // remove the trailing spacing after a full final row

        // A finite width constraint is answered with that width as given; only an
        // infinite constraint (free horizontal space) produces the grid's full
        // natural width.
        return new Size(
            double.IsPositiveInfinity(widthConstraint) ? columns * itemWidth + (columns - 1) * spacing : widthConstraint,
            Math.Max(0, total));
    }

    public Size ArrangeChildren(Rect bounds)
    {
        (int columns, double itemWidth) = ComputeColumns(bounds.Width);
        double spacing = _layout.Spacing;
        // All children are measured first so each row's sizes are known before arranging.
        var childSizes = new List<Size>();

        foreach (var child in _layout)
            childSizes.Add(child.Measure(itemWidth, double.PositiveInfinity));

        double x = 0, y = 0, rowHeight = 0;
        int col = 0;
        int index = 0;

        foreach (var child in _layout)
        {
            double h = childSizes[index].Height;
            // Each child keeps its own measured height; shorter cells stay top-aligned within the
            // row.
            child.Arrange(new Rect(bounds.X + x, bounds.Y + y, itemWidth, h));
            rowHeight = Math.Max(rowHeight, h);
            // When a cap at MaxItemWidth leaves spare width, it collects at the right edge; rows
            // are not centered.
            x += itemWidth + spacing;
            col++;
            index++;

            if (col == columns)
            {
                x = 0;
                y += rowHeight + spacing;
                rowHeight = 0;
                col = 0;
            }
        }

        // After a full last row, the extra trailing spacing is removed; Math.Max keeps an empty
        // layout at 0.
        double totalHeight = y + (col > 0 ? rowHeight : -spacing);
        return new Size(bounds.Width, Math.Max(0, totalHeight));
    }

    /// <summary>
    /// Picks the most columns that still leave each item at least
    /// <see cref="ResponsiveCardLayout.MinItemWidth"/> wide, then spreads the
    /// available width across those columns, capping each item at
    /// <see cref="ResponsiveCardLayout.MaxItemWidth"/>. Unbounded/degenerate
    /// availability (no real width yet) falls back to a single column at the
    /// minimum width.
    /// </summary>
    private (int Columns, double ItemWidth) ComputeColumns(double availableWidth)
    {
        double minItemWidth = _layout.MinItemWidth;
        double maxItemWidth = _layout.MaxItemWidth;
        double spacing = _layout.Spacing;

        if (double.IsPositiveInfinity(availableWidth) || availableWidth <= 0)
            return (1, minItemWidth);

        // The count includes spacing on both sides: n items need n*min + (n-1)*spacing. E.g. width
        // 1000, min 340, spacing 8 gives floor(1008/348) = 2 columns.
        int columns = (int)Math.Floor((availableWidth + spacing) / (minItemWidth + spacing));
        // A width narrower than one item still gets one column, which may be below the minimum.
        columns = Math.Max(1, columns);

        // Continuing the example: (1000 - 8) / 2 = 496 each, under the 550 cap.
        double itemWidth = (availableWidth - (columns - 1) * spacing) / columns;
        if (itemWidth > maxItemWidth)
            itemWidth = maxItemWidth;

        return (columns, itemWidth);
    }
}
