// Stand-in for Microcharts.Maui's ChartView and SkiaSharp.Views.Maui's UseSkiaSharp (neither is
// served here): a view with a bindable Chart that renders nothing.
using Microcharts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microcharts.Maui
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart? Chart
        {
            get => (Chart?)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>Registers nothing: the stand-in chart view needs no drawing handler.</summary>
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
