using System;

namespace BrimeVik.Services;

/// <summary>What a model hands back — the reply and how it got there.</summary>
public record ModelResponse(string Text, TimeSpan Elapsed, string ModelId, bool UsedGpu);
