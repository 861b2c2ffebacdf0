using System.Collections.Generic;

namespace BrimeVik.Services;

/// <summary>
/// Immutable catalog entry for a downloadable GGUF model.
/// </summary>
public record ModelSpec(
    string Id,
    string HfRepo,
    string FileName,
    long ApproxSizeBytes,
    long MinRamBytes,
    IReadOnlyList<string> Subjects,
    string Blurb)
{
    /// <summary>
    /// HuggingFace file URL for this model. BRIMEVIK_MODEL_HUB_URL points it at another host.
    /// </summary>
    public string DownloadUrl =>
        $"{(Environment.GetEnvironmentVariable("BRIMEVIK_MODEL_HUB_URL") ?? "https://huggingface.co").TrimEnd('/')}/{HfRepo}/resolve/main/{FileName}";

    /// <summary>
    /// Human-readable name derived from this model's HuggingFace repo path
    /// (last path segment, dashes replaced with spaces).
    /// </summary>
    public string DisplayName
    {
        get
        {
            // Splits only at the first slash. Example: "org/My-Model-GGUF" gives "My Model GGUF",
            // and "a/b/c" gives "b/c".
            var indexOfSlash = HfRepo.IndexOf('/');
            var name = indexOfSlash >= 0 ? HfRepo[(indexOfSlash + 1)..] : HfRepo;
            return name.Replace('-', ' ');
        }
    }
}
