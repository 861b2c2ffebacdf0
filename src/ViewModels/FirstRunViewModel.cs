using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Services;

namespace BrimeVik.ViewModels;

/// <summary>
/// The first start: offers the model recommended for this machine. Either choice makes it the
/// active model, which is what marks the first run as done.
/// </summary>
public partial class FirstRunViewModel : ObservableObject
{
    private readonly ModelProvisioningService _provisioning;
    private readonly ModelStatusService _modelStatus;

    public FirstRunViewModel(ModelProvisioningService provisioning, ModelStatusService modelStatus)
    {
        _provisioning = provisioning;
        _modelStatus = modelStatus;
        Recommended = provisioning.SelectModelForThisMachine();
    }

    public ModelSpec Recommended { get; }

    public string ModelName => Recommended.DisplayName;

    public string ModelDescription => Recommended.Blurb;

    public string ModelSizeDisplay => $"{Recommended.ApproxSizeBytes / 1_000_000_000.0:0.0} GB download";

    /// <summary>Starts the download and returns; the Dashboard's Owl card follows it.</summary>
    [RelayCommand]
    private async Task DownloadAsync()
    {
        _provisioning.SetActiveModel(Recommended.Id);
        _ = _modelStatus.DownloadAsync(Recommended);
        await Shell.Current.GoToAsync("//dashboard");
    }

    [RelayCommand]
    private async Task SkipAsync()
    {
        _provisioning.SetActiveModel(Recommended.Id);
        await Shell.Current.GoToAsync("//dashboard");
    }
}
