/*
 * Shows the settings view model's model rows, refreshing them immediately and then once a second
 * while visible; it answers the view model's delete-confirmation request with an alert and its
 * stats request by navigating.
 */
using BrimeVik.ViewModels;
using Microsoft.Maui.Dispatching;

namespace BrimeVik.Views;

public partial class SettingsPage : ContentPage
{
	private readonly SettingsViewModel _viewModel;
	/// <summary>
	/// Created on each appearance and stopped and cleared on disappearance, so polling runs only
	/// while the page is shown.
	/// </summary>
	private IDispatcherTimer? _statusTimer;

	public SettingsPage(SettingsViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = _viewModel = viewModel;
		_viewModel.DeleteModelConfirmationRequested += OnDeleteModelConfirmationRequested;
		_viewModel.StatsRequested += OnStatsRequested;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Refreshes now so rows are current before the first tick a second later.
		_viewModel.RefreshModelRows();
		_statusTimer = Dispatcher.CreateTimer();
		_statusTimer.Interval = TimeSpan.FromSeconds(1);
		_statusTimer.Tick += (_, _) => _viewModel.RefreshModelRows();
		_statusTimer.Start();
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		_statusTimer?.Stop();
		_statusTimer = null;
	}

	private async void OnStatsRequested()
	{
		await Shell.Current.GoToAsync("PerformanceStatsPage");
	}

	/// <summary>
	/// Resolves true when the user taps Delete and false on Cancel.
	/// </summary>
	private Task<bool> OnDeleteModelConfirmationRequested(string modelName) =>
		DisplayAlert(
			$"Delete {modelName}?",
			"You'll need to download it again to use offline studying and chat.",
			"Delete",
			"Cancel");
}
