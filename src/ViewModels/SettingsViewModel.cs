/*
 * Backs the Settings page. It saves or clears the Canvas feed URL, lists every catalog model with
 * its download and support state, and reports the inference tier. Model actions go through the
 * shared model status service, and the rows are rebuilt after each one, so live downloads, partial
 * files and the active model stay current. Deleting waits for the page's confirmation event.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Services;

namespace BrimeVik.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private readonly SettingsService _settingsService;
    private readonly ModelProvisioningService _provisioning;
    private readonly ModelStatusService _modelStatus;

    [ObservableProperty]
    private string? canvasIcalUrl;

    [ObservableProperty]
    private string? statusMessage;

    public SettingsViewModel(
        SettingsService settingsService,
        ModelProvisioningService provisioning,
        ModelStatusService modelStatus)
    {
        _settingsService = settingsService;
        _provisioning = provisioning;
        _modelStatus = modelStatus;
        // Assigns the backing field, so the constructor raises no change notice for the starting
        // value.
        canvasIcalUrl = settingsService.CanvasIcalUrl;
        RefreshModelRows();
    }

    public ObservableCollection<ModelRow> Models { get; } = new();

    /// <summary>Answered by the page with its alert; true means Delete was chosen.</summary>
    public event Func<string, Task<bool>>? DeleteModelConfirmationRequested;

    public event Action? StatsRequested;

    /// <summary>
    /// Optimal when the last load offloaded to the GPU, Moderate on a CPU with 8 or more logical
    /// cores, Slow otherwise.
    /// </summary>
    public InferenceTier InferenceTier =>
        NativeBackendSelector.LastLoadUsedGpu ? InferenceTier.Optimal
        : Environment.ProcessorCount >= 8 ? InferenceTier.Moderate
        : InferenceTier.Slow;

    /// <summary>
    /// Example tier: with no GPU load, 6 logical cores give Slow and 12 give Moderate.
    /// </summary>
    public bool IsInferenceOptimal => InferenceTier == InferenceTier.Optimal;
    public bool IsInferenceModerate => InferenceTier == InferenceTier.Moderate;
    public bool IsInferenceSlow => InferenceTier == InferenceTier.Slow;

    public string InferenceTierLabel => InferenceTier switch
    {
        InferenceTier.Optimal => "Optimal: running on the GPU",
        InferenceTier.Moderate => "Moderate: running on the CPU",
        _ => "Slow: running on a small CPU",
    };

    public string InferenceTierDetail => InferenceTier switch
    {
        InferenceTier.Optimal => "Answers should arrive in a few seconds.",
        InferenceTier.Moderate => $"{Environment.ProcessorCount} CPU cores; answers may take a little while.",
        _ => $"Only {Environment.ProcessorCount} CPU cores; answers may take a minute or more.",
    };

    /// <summary>Stores the feed URL; an empty field clears it.</summary>
    [RelayCommand]
    private void Save()
    {
        var url = CanvasIcalUrl?.Trim();
        // Input of only whitespace trims to empty and is stored as null, which the Dashboard
        // treats as no feed set.
        _settingsService.CanvasIcalUrl = string.IsNullOrEmpty(url) ? null : url;
        StatusMessage = string.IsNullOrEmpty(url) ? "Canvas feed URL cleared." : "Canvas feed URL saved.";
    }

    [RelayCommand]
    private void Stats() => StatsRequested?.Invoke();

    /// <summary>
    /// Rebuilds the rows from the catalog, the files on disk and the downloads in progress.
    /// </summary>
    public void RefreshModelRows()
    {
        var activeId = _provisioning.GetActiveModel().Id;
        var rows = ModelProvisioningService.AllModels.Select(spec =>
        {
            bool downloaded = _provisioning.IsModelDownloaded(spec);
            double? progress = _modelStatus.GetDownloadProgress(spec.Id);
            // The partial percent is looked up only when the model is neither downloading now nor
            // fully downloaded, so a row shows at most one of live progress and a leftover partial
            // file.
            double? partial = progress == null && !downloaded ? _provisioning.GetPartialDownloadPercent(spec) : null;
            bool isActive = spec.Id == activeId;
            // Live progress arrives in percent and is stored as a fraction, so 40 becomes 0.4,
            // while the partial figure stays in percent for its label. Status holds the model
            // state's name and is set only on the active row.
            return new ModelRow(
                spec,
                isActive,
                _provisioning.IsSupportedOnThisMachine(spec),
                downloaded,
                progress / 100.0,
                partial,
                isActive ? _modelStatus.State.ToString() : string.Empty);
        }).ToList();

        // Rows compare member by member as records, so an unchanged list is left alone and the
        // view is not rebuilt; the tier properties are renotified only when something changed.
        if (rows.SequenceEqual(Models))
            return;
        Models.Clear();
        foreach (var row in rows)
            Models.Add(row);
        OnPropertyChanged(nameof(InferenceTier));
        OnPropertyChanged(nameof(IsInferenceOptimal));
        OnPropertyChanged(nameof(IsInferenceModerate));
        OnPropertyChanged(nameof(IsInferenceSlow));
        OnPropertyChanged(nameof(InferenceTierLabel));
        OnPropertyChanged(nameof(InferenceTierDetail));
    }

    [RelayCommand]
    private async Task SelectModelAsync(ModelRow row)
    {
        await _modelStatus.SelectModelAsync(row.Spec);
        StatusMessage = $"{row.Name} selected.";
        RefreshModelRows();
    }

    /// <summary>
    /// Warns when little disk would remain after the download, then downloads.
    /// </summary>
    [RelayCommand]
    private async Task DownloadModelAsync(ModelRow row)
    {
        // A null result means no warning, and a negative one means the model would not fit;
        // otherwise it is the space left. Example: 2,500,000,000 bytes left shows as 2.5 GB.
        var remaining = _provisioning.GetLowDiskWarningRemainingBytes(row.Spec);
        StatusMessage = remaining is { } bytes
            ? bytes < 0
                ? $"Not enough disk space for {row.Name}."
                : $"Low disk space: only {bytes / 1_000_000_000.0:0.0} GB would remain after downloading {row.Name}."
            : $"Downloading {row.Name}…";
        // The download is started before the rows refresh, so the new row already shows it as
        // downloading; the task is awaited afterwards.
        var download = _modelStatus.DownloadAsync(row.Spec);
        RefreshModelRows();
        await download;
        // A download that failed, or returned because one was already running, leaves the model
        // missing, so the shared status message is shown instead.
        StatusMessage = _provisioning.IsModelDownloaded(row.Spec) ? $"{row.Name} downloaded." : _modelStatus.StatusMessage;
        RefreshModelRows();
    }

    [RelayCommand]
    private async Task DeleteModelAsync(ModelRow row)
    {
        // Without a handler on the page, nothing is deleted.
        if (DeleteModelConfirmationRequested == null || !await DeleteModelConfirmationRequested(row.Name))
            return;
        await _modelStatus.DeleteModelAsync(row.Spec);
        StatusMessage = $"{row.Name} deleted.";
        RefreshModelRows();
    }
}

/// <summary>One catalog model as the Settings list shows it.</summary>
public record ModelRow(
    ModelSpec Spec,
    bool IsActive,
    bool IsSupported,
    bool IsDownloaded,
    double? DownloadProgress,
    double? PartialPercent,
    string Status)
{
    public string Name => Spec.DisplayName;
    public string SubjectsDisplay => string.Join(", ", Spec.Subjects);
    /// <summary>
    /// RAM uses binary gigabytes and disk uses decimal ones: 8,589,934,592 bytes of RAM reads as 8
    /// GB, and 4,200,000,000 bytes of disk as 4.2 GB.
    /// </summary>
    public string RequirementDisplay =>
        $"Needs {Spec.MinRamBytes / (1024.0 * 1024 * 1024):0} GB RAM and {Spec.ApproxSizeBytes / 1_000_000_000.0:0.0} GB disk";
    public bool IsDownloading => DownloadProgress != null;
    public bool HasPartialDownload => PartialPercent != null;
    public string? PartialPercentDisplay => PartialPercent is { } p ? $"{p:0}% downloaded" : null;
    /// <summary>
    /// A leftover partial file also makes the row deletable, not only a finished download.
    /// </summary>
    public bool CanDelete => IsDownloaded || HasPartialDownload;
}
