using LLama.Native;
using Microsoft.Extensions.Logging;

namespace BrimeVik.Services;

/// <summary>
/// Decides how much of a model goes to the GPU and remembers what the last load did, so replies
/// and the Settings tier card can say GPU or CPU.
/// </summary>
public static class NativeBackendSelector
{
    public static bool LastLoadUsedGpu { get; private set; }

    /// <summary>
    /// Routes llama.cpp's native log to the app's logger. It must run before the first LLamaSharp
    /// call, since the callback is fixed once the native library is loaded.
    /// </summary>
    public static void Configure(ILogger logger)
    {
        if (!NativeLibraryConfig.LLama.LibraryHasLoaded)
            NativeLibraryConfig.All.WithLogCallback(logger);
    }

    /// <summary>
    /// Every layer is offloaded when the loaded native backend can offload at all; a CPU-only
    /// backend gets 0. The model size does not change the answer.
    /// </summary>
    public static int GetGpuLayerCount(long approxSizeBytes) =>
        NativeApi.llama_supports_gpu_offload() ? int.MaxValue : 0;

    public static void RecordOffloadDecision(string modelId, int gpuLayerCount) =>
        LastLoadUsedGpu = gpuLayerCount > 0;
}
