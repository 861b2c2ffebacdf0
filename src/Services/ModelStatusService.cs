using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BrimeVik.Services;

/// <summary>
/// One shared view of the study model: downloads (with progress per model), loading the active
/// model into the tutor, and a status line for every stage and failure.
/// </summary>
public partial class ModelStatusService : ObservableObject
{
    private readonly ModelProvisioningService _provisioning;
    private readonly LocalTutorService _tutor;

    /// <summary>Percent done for each model id being downloaded.</summary>
    private readonly ConcurrentDictionary<string, double> _downloads = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStarted))]
    [NotifyPropertyChangedFor(nameof(CanUseModel))]
    private ModelState state = ModelState.NotDownloaded;

    [ObservableProperty]
    private string statusMessage = "Study model not downloaded.";

    public ModelStatusService(ModelProvisioningService provisioning, LocalTutorService tutor)
    {
        _provisioning = provisioning;
        _tutor = tutor;
    }

    /// <summary>False only while the active model is not downloaded.</summary>
    public bool HasStarted => State != ModelState.NotDownloaded;

    public bool CanUseModel => State == ModelState.Ready;

    public bool IsDownloading(string modelId) => _downloads.ContainsKey(modelId);

    public double? GetDownloadProgress(string modelId) => _downloads.TryGetValue(modelId, out var p) ? p : null;

    /// <summary>
    /// Brings the state in line with the active model: loads it when it is downloaded and not yet
    /// loaded, and does nothing while it is downloading, loading or ready.
    /// </summary>
    public async Task StartAsync()
    {
        var spec = _provisioning.GetActiveModel();
        if (IsDownloading(spec.Id) || State is ModelState.Loading || (State == ModelState.Ready && _tutor.IsReady))
            return;
        if (_provisioning.IsModelDownloaded(spec))
            await LoadActiveModelAsync();
        else
            SetState(ModelState.NotDownloaded, "Study model not downloaded.");
    }

    /// <summary>
    /// Downloads a model (resuming a partial file); when it is the active one, the status follows
    /// and the model is loaded afterwards. Failures end in the Failed state with their message.
    /// </summary>
    public async Task DownloadAsync(ModelSpec spec)
    {
        if (!_downloads.TryAdd(spec.Id, 0))
            return;
        bool IsActive() => _provisioning.GetActiveModel().Id == spec.Id;
        if (IsActive())
            SetState(ModelState.Downloading, DownloadingMessage(spec, 0));
        var progress = new Progress<double>(p =>
        {
            // A report can arrive after the download ended; it must not mark it running again.
            if (!_downloads.TryGetValue(spec.Id, out var last) || !_downloads.TryUpdate(spec.Id, p, last))
                return;
            if (IsActive() && State == ModelState.Downloading)
                StatusMessage = DownloadingMessage(spec, p);
        });
        try
        {
            await _provisioning.EnsureModelExistsAsync(spec, p => ((IProgress<double>)progress).Report(p));
        }
        catch (Exception ex)
        {
            if (IsActive())
                SetState(ModelState.Failed, $"Download failed: {ex.Message}");
            return;
        }
        finally
        {
            _downloads.TryRemove(spec.Id, out _);
        }

        if (IsActive())
        {
            SetState(ModelState.Downloaded, $"{spec.DisplayName} downloaded.");
            await LoadActiveModelAsync();
        }
    }

    /// <summary>
    /// Makes another model active: the loaded one is unloaded and the new one loaded when it is
    /// already downloaded.
    /// </summary>
    public async Task SelectModelAsync(ModelSpec spec)
    {
        _provisioning.SetActiveModel(spec.Id);
        await _tutor.UnloadAsync();
        if (IsDownloading(spec.Id))
            SetState(ModelState.Downloading, DownloadingMessage(spec, GetDownloadProgress(spec.Id) ?? 0));
        else if (_provisioning.IsModelDownloaded(spec))
            await LoadActiveModelAsync();
        else
            SetState(ModelState.NotDownloaded, "Study model not downloaded.");
    }

    /// <summary>
    /// Removes a model's files, unloading it first when it is the loaded one.
    /// </summary>
    public async Task DeleteModelAsync(ModelSpec spec)
    {
        if (_tutor.LoadedModelId == spec.Id)
            await _tutor.UnloadAsync();
        _provisioning.DeleteModel(spec);
        if (_provisioning.GetActiveModel().Id == spec.Id)
            SetState(ModelState.NotDownloaded, "Study model not downloaded.");
    }

    private async Task LoadActiveModelAsync()
    {
        var spec = _provisioning.GetActiveModel();
        SetState(ModelState.Loading, $"Loading {spec.DisplayName}…");
        await _tutor.WarmUpAsync();
        if (_tutor.IsReady)
            SetState(ModelState.Ready, $"{spec.DisplayName} is ready.");
        else
            SetState(ModelState.Failed, $"Could not load {spec.DisplayName}.");
    }

    private static string DownloadingMessage(ModelSpec spec, double percent) =>
        $"Downloading {spec.DisplayName}… {percent:0}%";

    private void SetState(ModelState newState, string message)
    {
        StatusMessage = message;
        State = newState;
    }
}
