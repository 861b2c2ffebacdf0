using LLama;
using LLama.Common;
using LLama.Native;
using LLama.Sampling;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrimeVik.Services;

/// <summary>Which model tier to use.</summary>
public enum ModelTier { High, Low }
