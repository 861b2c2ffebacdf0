using System.Text.Json;
using BrimeVik.Models;

namespace BrimeVik.Services;

// Fetches the published lesson-plan catalog: a flat JSON array of downloadable listings,
// and each chosen listing's own lesson-plan .json file.
public class LessonPlanCatalogService
{
    /// <summary>
    /// File names are appended directly, so they must be relative paths under this base.
    /// BRIMEVIK_LESSON_PLANS_URL points it at another library.
    /// </summary>
    private const string DefaultBaseUrl = "https://www.lessonlibrary.example/lesson-plans/";
    private static string BaseUrl => Environment.GetEnvironmentVariable("BRIMEVIK_LESSON_PLANS_URL") ?? DefaultBaseUrl;
    // property names in the published .json files don't necessarily match the models' casing
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _httpClient;

    public LessonPlanCatalogService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<List<BrimeVikCourseListing>> GetIndexAsync(CancellationToken ct = default)
    {
        // GetStringAsync throws on a non-success status. A "null" body yields an empty list.
        var json = await _httpClient.GetStringAsync(BaseUrl + "index.json", ct);
        return JsonSerializer.Deserialize<List<BrimeVikCourseListing>>(json, JsonOptions) ?? new();
    }

    public async Task<LessonPlan> GetLessonPlanAsync(string fileName, CancellationToken ct = default)
    {
        var json = await _httpClient.GetStringAsync(BaseUrl + fileName, ct);
        // A "null" body throws, so ImportAsync stops before changing any local state.
        return JsonSerializer.Deserialize<LessonPlan>(json, JsonOptions)
            ?? throw new InvalidOperationException($"Could not parse lesson plan '{fileName}'.");
    }
}
