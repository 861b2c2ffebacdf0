/*
 * Page whose XAML bindings resolve against the view model passed to its constructor.
 */
using BrimeVik.ViewModels;

namespace BrimeVik.Views;

public partial class PerformanceStatsPage : ContentPage
{
	public PerformanceStatsPage(PerformanceStatsViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
