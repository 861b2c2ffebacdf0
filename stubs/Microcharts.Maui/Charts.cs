// Stand-in for the Microcharts chart types (Microcharts.Maui is not served here). It holds the
// data the app hands it and draws nothing; the host's text screen prints it.
using SkiaSharp;

namespace Microcharts;

/// <summary>Base of every chart: only the data, no drawing.</summary>
public abstract class Chart
{
}

/// <summary>A chart of one or more series over shared labels.</summary>
public abstract class AxisBasedChart : Chart
{
    public IEnumerable<ChartSerie> Series { get; set; } = Array.Empty<ChartSerie>();
}

public class BarChart : AxisBasedChart
{
}

public class LineChart : AxisBasedChart
{
}

/// <summary>One named series with its colour and values.</summary>
public class ChartSerie
{
    public string? Name { get; set; }
    public SKColor Color { get; set; }
    public IEnumerable<ChartEntry> Entries { get; set; } = Array.Empty<ChartEntry>();
}

/// <summary>One value of a series, with the label of its slot and its own text.</summary>
public class ChartEntry
{
    public ChartEntry(float? value) => Value = value;

    public float? Value { get; }
    public string? Label { get; set; }
    public string? ValueLabel { get; set; }
    public SKColor Color { get; set; }
}
