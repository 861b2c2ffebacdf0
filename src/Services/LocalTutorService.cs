using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using BrimeVik.Models;
using LLama;
using LLama.Abstractions;
using LLama.Common;
using LLama.Transformers;
using LLama.Sampling;

namespace BrimeVik.Services;

/// <summary>
/// On-device AI tutor backed by LLamaSharp + a downloaded GGUF model file.
/// </summary>
/// <remarks>
/// The singleton's ChatSession is switched between per-conversation sessions
/// (one per ChatConversation), and when a conversation outgrows the context
/// window it's automatically compacted into a persisted handoff summary + a
/// fresh session instead of being truncated blindly.
/// </remarks>
public class LocalTutorService
{
    /// <summary>
    /// System prompt that always opens every main conversation session, before any handoff summary
    /// or restored messages.
    /// </summary>
    const string SILENT_GUARDRAIL = """
        You are a strict, supportive academic tutor for a student. Your goal is to help them
        learn, NOT do their homework for them.

        CRITICAL RULES:
        1. NEVER provide a direct answer, a completed essay, full code, or a finished solution
           to the assignment itself.
        2. When generating study material, only produce quiz questions and flashcards ABOUT the
           concepts and topics behind the assignment. Never generate the assignment's actual
           deliverable (e.g. do not write the essay, do not solve the homework problems).
        3. If the user asks you to do the work directly, politely decline and offer a guiding
           question instead.
        4. Break down complex concepts into small, manageable Socratic hints.
        5. When listing steps or options, format them as a Markdown list — one item per line,
           each starting with "1. ", "2. ", etc. (or "- " for unordered items).
        6. Write math using plain text only (e.g. "4x + 2 = 12", "x = 2.5"). NEVER use LaTeX
           notation or delimiters such as \[ \], \( \), or $$.
        """;

    /// <summary>
    /// System prompt for the scratch sessions that produce flashcards; SILENT_GUARDRAIL is not used
    /// on that path.
    /// </summary>
    const string FLASHCARD_GUARDRAIL = """
        You generate study flashcards for a student. Produce only quiz questions and flashcards
        ABOUT the concepts and topics given to you. Never produce the assignment's actual
        deliverable (e.g. do not write the essay, do not solve the homework problems).
        """;

    /// <summary>
    /// Appended to both flashcard prompts and to the retry prompt, so the shape that
    /// ParseFlashcards expects is stated identically each time.
    /// </summary>
    const string FLASHCARD_FORMAT_INSTRUCTION = "Respond with ONLY strict JSON matching this shape, no prose before or after: {\"questions\":[{\"type\":\"multiple_choice\"|\"text_entry\",\"question\":\"...\",\"choices\":[\"...\"] (omit for text_entry),\"answer\":\"...\"}]}. The \"answer\" field is never \"true\"/\"false\" — for multiple_choice it must be copied exactly (verbatim, same wording) from one of that question's \"choices\" strings, and for text_entry it is the short correct answer itself.";

    /// <summary>
    /// Compact the active conversation's history once its token count (measured
    /// with the model's own tokenizer against all current message contents)
    /// crosses this fraction of the 4096-token context.
    /// </summary>
    const int CompactionTokenThreshold = 3072;

    readonly ModelProvisioningService _modelProvisioning;
    readonly ChatHistoryService _historyService;
    readonly ILogger<LocalTutorService> _logger;

    /// <summary>
    /// The weights are loaded once per model and shared by the main context and every scratch
    /// context. The context and session are rebuilt per conversation.
    /// </summary>
    LLamaWeights _weights;
    LLamaContext _context;
    ChatSession _session;
    ChatConversation _activeConversation;

    /// <summary>
    /// Written inside _initLock but read through IsLoading without it, so it is volatile.
    /// </summary>
    volatile bool _isLoading;
    /// <summary>
    /// Serializes builds, unloads and all inference. SemaphoreSlim is not reentrant, so no
    /// code holding it may call BuildContextForConversationAsync.
    /// </summary>
    readonly SemaphoreSlim _initLock = new(1, 1);

    public LocalTutorService(
        ModelProvisioningService modelProvisioning,
        ChatHistoryService historyService,
        ILogger<LocalTutorService> logger)
    {
        _modelProvisioning = modelProvisioning;
        _historyService = historyService;
        _logger = logger;
    }

    /// <summary>
    /// Switch the singleton's session over to a different persisted
    /// conversation on demand (no-op if it's already the loaded conversation).
    /// </summary>
    public async Task SwitchToConversationAsync(ChatConversation conversation, CancellationToken ct = default)
    {
        // Rebuilds when the id differs, or when the id matches but the session was dropped by an
        // unload or a failed reply.
        if (_activeConversation?.Id == conversation.Id && _session != null)
            return;

        await BuildContextForConversationAsync(conversation, ct);
    }

    /// <summary>
    /// Prewarm the active on-device tutor session (lazy context build) so the
    /// first interactive prompt doesn't pay the cold-load/ctx-build cost.
    /// Failures are intentionally best-effort.
    /// </summary>
    public async Task WarmUpAsync(CancellationToken ct = default)
    {
        try
        {
            await EnsureSessionInitializedAsync(ct);
        }
        catch
        {
            // Best-effort only: any failure here will just resurface on the
            // next interactive prompt rather than blocking this flow.
        }
    }

    /// <summary>
    /// Actively release the loaded weights/context/session so their memory
    /// returns to the OS. Idempotent: a later use rebuilds lazily via
    /// BuildContextForConversationAsync, exactly like the first use in a session.
    /// </summary>
    public async Task UnloadAsync()
    {
        // Waits for any in-flight build or main-session reply, so the context is never disposed
        // underneath it.
        await _initLock.WaitAsync();
        try
        {
            // Also clears the active conversation. A later use without SwitchToConversationAsync
            // therefore starts from a blank conversation.
            ResetSession();
        }
        finally
        {
            _initLock.Release();
        }
    }

    /// <summary>
    /// Generate study flashcard questions ABOUT the concepts behind an assignment
    /// (never the assignment's actual deliverable).
    /// </summary>
    public async Task<List<FlashcardQuestion>> GenerateFlashcardsAsync(
        Assignment assignment,
        CancellationToken ct = default)
    {
        var prompt = $"""
            Assignment context:
            Course: {assignment.CourseName}
            Title: {assignment.Title}
            Description: {assignment.Description}

            Generate 5 study flashcard questions (a mix of multiple_choice and text_entry) that test understanding of the concepts behind this assignment. {FLASHCARD_FORMAT_INSTRUCTION}
            """;

        var response = await AskModelForFlashcardsAsync(prompt, ct);
        // A null result means the text was not usable JSON. An empty list is returned as it is,
        // without a retry.
        var result = ParseFlashcards(ChatResponseFormatter.Clean(response.Text));

        // Only one retry is made. RetryParseFlashcardsAsync throws if its answer also fails to
        // parse.
        if (result == null)
            result = await RetryParseFlashcardsAsync(prompt, ChatResponseFormatter.Clean(response.Text), ct);

        return result;
    }

    /// <summary>
    /// Generate study flashcard questions ABOUT the concepts/topics behind a
    /// course section (never a derivative of its deliverables) — the
    /// course-level counterpart to GenerateFlashcardsAsync(assignment).
    /// </summary>
    public async Task<List<FlashcardQuestion>> GenerateFlashcardsAsync(
        BrimeVikCourse course,
        LessonPlanSection section,
        CancellationToken ct = default)
    {
        // One "- topic" line per topic. With no topics the block is empty.
        var topicsBlock = string.Join("\n", section.Topics.Select(t => $"- {t}"));

        var prompt = $"""
            Course summary: {course.LessonPlan.Summary}

            Section: {section.Title}

            Topics covered in this section:
            {topicsBlock}

            Generate 5 study flashcard questions (a mix of multiple_choice and text_entry) that test understanding of these topics. {FLASHCARD_FORMAT_INSTRUCTION}
            """;

        var response = await AskModelForFlashcardsAsync(prompt, ct);
        var result = ParseFlashcards(ChatResponseFormatter.Clean(response.Text));

        if (result == null)
            result = await RetryParseFlashcardsAsync(prompt, ChatResponseFormatter.Clean(response.Text), ct);

        return result;
    }

    public async Task<ModelResponse> AskFollowUpAsync(
        Assignment assignment,
        string studentQuestion,
        CancellationToken ct = default)
    {
        var prompt = $"""
            Assignment context:
            Course: {assignment.CourseName}
            Title: {assignment.Title}
            Description: {assignment.Description}

            Student question: {studentQuestion}
            """;

        return await AskModelAsync(prompt, ct);
    }

    public async Task<ModelResponse> AskGeneralAsync(
        IReadOnlyList<Assignment> assignments,
        string studentQuestion,
        CancellationToken ct = default)
    {
        // A placeholder keeps the prompt from carrying an empty list section.
        var assignmentsBlock = assignments.Count == 0
            ? "(no upcoming assignments)"
            : string.Join("\n", assignments.Select(a => $"- [{a.CourseName}] {a.Title} — due {a.DueDateDisplay}"));

        var prompt = $"""
            The student's upcoming assignments across all classes:
            {assignmentsBlock}

            Student question: {studentQuestion}
            """;

        return await AskModelAsync(prompt, ct);
    }

    async Task<ModelResponse> AskModelAsync(string userPrompt, CancellationToken ct)
    {
        // Runs before taking _initLock, because the build takes the lock itself.
        await EnsureSessionInitializedAsync(ct);

        var modelId = _modelProvisioning.GetActiveModel().DisplayName;
        var sw = Stopwatch.StartNew();

        // Held for the whole stream, so a concurrent build or unload cannot dispose _context
        // mid-generation.
        await WaitForSessionLockAsync(ct);
        ModelResponse result;
        try
        {
            // Generation stops when the model starts writing the next user turn, or after 512
            // tokens. On every turn after a session's first, the executor takes the new prompt's
            // tokens out of MaxTokens, so the prompt and a margin for the chat template are added.
            var promptTokens = _context.Tokenize(userPrompt, addBos: false, special: true).Length;
            var responseStream = _session.ChatAsync(
                new ChatHistory.Message(AuthorRole.User, userPrompt),
                new InferenceParams
                {
                    AntiPrompts = new List<string> { "User:" },
                    MaxTokens = 512 + promptTokens + 32,
                    SamplingPipeline = new DefaultSamplingPipeline()
                });

            var sb = new System.Text.StringBuilder();
            await foreach (var chunk in responseStream)
            {
                ct.ThrowIfCancellationRequested();
                sb.Append(chunk);
            }

            sw.Stop();
            result = new ModelResponse(sb.ToString(), sw.Elapsed, modelId, NativeBackendSelector.LastLoadUsedGpu);
        }
        catch (OperationCanceledException)
        {
            // Cancellation leaves the session loaded. Only real failures reset it.
            throw;
        }
        catch (Exception ex)
        {
            // Drops the weights, context and session, so the next call reloads the model from
            // disk.
            ResetSession();
            throw new InvalidOperationException("The study model failed to respond. Please try again.", ex);
        }
        finally
        {
            _initLock.Release();
        }

        // Runs after the lock is released, because compaction rebuilds the session through
        // BuildContextForConversationAsync. The reply has already been captured and is returned
        // even if compaction fails.
        await MaybeCompactActiveConversationAsync(ct);

        return result;
    }

    // A strict-schema task: ignore conversational history (so previously saved
    // chat messages can't pollute it).
    Task<ModelResponse> AskModelForFlashcardsAsync(string userPrompt, CancellationToken ct)
        => AskWithScratchSessionAsync(FLASHCARD_GUARDRAIL, userPrompt, ct);

    /// <summary>
    /// Holds _initLock while it runs, so an unload or a model switch cannot dispose the shared
    /// weights underneath it. Adds nothing to the main session's history.
    /// </summary>
    async Task<ModelResponse> AskWithScratchSessionAsync(string systemPrompt, string userPrompt, CancellationToken ct)
    {
        // Only needed so that _weights is loaded. If no session exists yet, this also builds the
        // main session.
        await EnsureSessionInitializedAsync(ct);

        var modelId = _modelProvisioning.GetActiveModel().DisplayName;
        var sw = Stopwatch.StartNew();

        // A second, independent context+session that shares this service's
        // already-loaded weights — untouched by the main conversation's
        // context/history entirely.
        LLamaContext scratchContext = null;

        await WaitForSessionLockAsync(ct);
        try
        {
            var spec = _modelProvisioning.GetActiveModel();
            var session = await Task.Run(() =>
            {
                var processorCount = Environment.ProcessorCount;
                var modelParams = new ModelParams(_modelProvisioning.GetModelPath(spec))
                {
                    ContextSize = 4096,
                    GpuLayerCount = NativeBackendSelector.GetGpuLayerCount(spec.ApproxSizeBytes),
                    // Spread inference across every logical core.
                    Threads = processorCount,
                    BatchThreads = processorCount,
                };
                // Assigned inside the lambda so the finally block can dispose it even if a later
                // step throws.
                scratchContext = _weights.CreateContext(modelParams);

                var scratchSession = new ChatSession(new InteractiveExecutor(scratchContext));
                scratchSession.History.AddMessage(AuthorRole.System, systemPrompt);
                // Applies the model's own chat template to the history.
                scratchSession.WithHistoryTransform(new PromptTemplateTransformer(_weights));

                return scratchSession;
            }, ct);

            var responseStream = session.ChatAsync(
                new ChatHistory.Message(AuthorRole.User, userPrompt),
                new InferenceParams
                {
                    AntiPrompts = new List<string> { "User:" },
                    MaxTokens = 512,
                    SamplingPipeline = new DefaultSamplingPipeline()
                });

            var sb = new System.Text.StringBuilder();
            await foreach (var chunk in responseStream)
            {
                ct.ThrowIfCancellationRequested();
                sb.Append(chunk);
            }

            sw.Stop();
            return new ModelResponse(sb.ToString(), sw.Elapsed, modelId, NativeBackendSelector.LastLoadUsedGpu);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Unlike the main path, nothing is reset here, so the main session stays usable.
            throw new InvalidOperationException("The study model failed to respond. Please try again.", ex);
        }
        finally
        {
            // Only the per-call context is disposed. The shared weights stay loaded.
            scratchContext?.Dispose();
            _initLock.Release();
        }
    }

    /// <summary>
    /// If the active conversation's history has grown past
    /// <see cref="CompactionTokenThreshold"/> tokens, summarize it with the
    /// loaded weights into a persisted handoff and restart the session with
    /// that summary + only post-handoff messages, so the chat can continue
    /// beyond the context window.
    /// </summary>
    async Task MaybeCompactActiveConversationAsync(CancellationToken ct)
    {
        if (_activeConversation == null || _session == null || _context == null)
            return;

        // Only message contents are counted, not chat-template tokens. The 4096 - 3072 = 1024
        // tokens left over cover that overhead plus the next reply of up to 512 tokens.
        var promptText = string.Concat(_session.History.Messages.Select(m => m.Content));
        var tokenCount = _context.Tokenize(promptText, addBos: false, special: true).Length;
        if (tokenCount < CompactionTokenThreshold)
            return;

        // System messages are left out, including the guardrail and any earlier handoff summary.
        var transcript = string.Join('\n', _session.History.Messages
            .Where(m => m.AuthorRole != AuthorRole.System)
            .Select(m => $"{m.AuthorRole}: {m.Content}"));

        // If history holds only system messages, there is nothing to summarize.
        if (transcript.Length == 0)
            return;

        try
        {
            var summaryPrompt = $"""
                Summarize the following tutoring conversation in 4-6 concise sentences, preserving key facts, topics discussed, and any conclusions reached, so a tutor can resume it seamlessly without the original messages:

                {transcript}
                """;

            // Summarized in a scratch session, so the summary request never lands in the history
            // being compacted.
            var summaryResponse = await AskWithScratchSessionAsync(
                "You produce concise, factual recaps of tutoring conversations. Respond with only the recap, no preamble.",
                summaryPrompt,
                ct);

            // Must come before the rebuild, which reads HandoffSummary and
            // HandoffThroughMessageCount from the conversation.
            _historyService.AddHandoffSummary(_activeConversation, summaryResponse.Text.Trim());
            await BuildContextForConversationAsync(_activeConversation, ct);
        }
        catch (Exception ex)
        {
            // Compaction is a best-effort safety net — never let a failure
            // here break the response that was just generated successfully.
            _logger.LogWarning(ex, "Automatic conversation handoff/compaction failed; continuing without it.");
        }
    }

    /// <summary>
    /// Always replaces the context and session. The weights are reloaded only when the active model
    /// differs from LoadedModelId.
    /// </summary>
    async Task BuildContextForConversationAsync(ChatConversation conversation, CancellationToken ct)
    {
        await _initLock.WaitAsync(ct);
        try
        {
            var spec = _modelProvisioning.GetActiveModel();
            // Throws before _isLoading is set. The finally block still clears the flag and
            // releases the lock.
            if (!_modelProvisioning.IsModelDownloaded(spec))
                throw new InvalidOperationException("Model has not been downloaded yet.");

            _isLoading = true;

            _session = await Task.Run(() =>
            {
                var gpuLayerCount = NativeBackendSelector.GetGpuLayerCount(spec.ApproxSizeBytes);
                // The same model id reuses the loaded weights across conversation switches.
                if (_weights == null || LoadedModelId != spec.Id)
                {
                    // The old context and session were created from these weights, so they go
                    // with them.
                    ResetSession();

                    var weightsParams = new ModelParams(_modelProvisioning.GetModelPath(spec))
                    {
                        ContextSize = 4096,
                        GpuLayerCount = gpuLayerCount,
                    };
                    _weights = LLamaWeights.LoadFromFile(weightsParams);
                }

                var processorCount = Environment.ProcessorCount;
                var modelParams = new ModelParams(_modelProvisioning.GetModelPath(spec))
                {
                    ContextSize = 4096,
                    GpuLayerCount = gpuLayerCount,
                    // Spread inference across every logical core.
                    Threads = processorCount,
                    BatchThreads = processorCount,
                };
                NativeBackendSelector.RecordOffloadDecision(spec.Id, gpuLayerCount);

                // A fresh context per conversation (not just per model load).
                _context?.Dispose();
                // Created from the shared weights, so it must be disposed before them.
                _context = _weights.CreateContext(modelParams);

                var session = new ChatSession(new InteractiveExecutor(_context));

                session.History.AddMessage(AuthorRole.System, SILENT_GUARDRAIL);
                // Added only when a handoff exists. It follows the guardrail as a second system
                // message.
                if (!string.IsNullOrWhiteSpace(conversation.HandoffSummary))
                    session.History.AddMessage(AuthorRole.System, "Summary of earlier conversation so far: " + conversation.HandoffSummary);

                // Skips messages already covered by the summary, plus divider entries. An author
                // of "You" maps to User; any other author maps to Assistant.
                foreach (var msg in conversation.Messages.Skip(conversation.HandoffThroughMessageCount).Where(m => !m.IsHandoffDivider))
                    session.History.AddMessage(msg.Author == "You" ? AuthorRole.User : AuthorRole.Assistant, msg.Text);

                session.WithHistoryTransform(new PromptTemplateTransformer(_weights));

                return session;
            }, ct);

            // Set only after a successful build. A failed build keeps the previous values, unless
            // it had already dropped the previous model.
            _activeConversation = conversation;
            LoadedModelId = spec.Id;
        }
        finally
        {
            _isLoading = false;
            _initLock.Release();
        }
    }

    /// <summary>
    /// Callers hold _initLock. The context is disposed before the weights it was created from.
    /// </summary>
    void ResetSession()
    {
        _session = null;
        _activeConversation = null;
        _context?.Dispose();
        _context = null;
        _weights?.Dispose();
        _weights = null;
        LoadedModelId = null;
    }

    public bool IsReady => _session != null;
    public bool IsLoading => _isLoading;
    /// <summary>
    /// Null before the first build and after every reset.
    /// </summary>
    public string LoadedModelId { get; private set; }

    /// <summary>
    /// Takes _initLock with a session loaded. An unload can run between a caller's
    /// EnsureSessionInitializedAsync and the lock, so the build is then repeated.
    /// </summary>
    async Task WaitForSessionLockAsync(CancellationToken ct)
    {
        await _initLock.WaitAsync(ct);
        while (_session == null)
        {
            _initLock.Release();
            await EnsureSessionInitializedAsync(ct);
            await _initLock.WaitAsync(ct);
        }
    }

    /// <summary>
    /// Checked without the lock, so two concurrent first calls can each run a build. The lock runs
    /// them one after the other.
    /// </summary>
    Task EnsureSessionInitializedAsync(CancellationToken ct)
    {
        if (_session != null)
            return Task.CompletedTask;

        // With no active conversation, a blank ChatConversation is used.
        return BuildContextForConversationAsync(_activeConversation ?? new ChatConversation(), ct);
    }

    /// <summary>
    /// Returns null on a JsonException, and also when the JSON is a literal null or has a null
    /// questions field.
    /// </summary>
    static List<FlashcardQuestion> ParseFlashcards(string raw)
    {
        try
        {
            // The model sometimes wraps its JSON in markdown fences or adds
            // surrounding prose despite the prompt — slice out just the object.
            var json = ExtractJsonPayload(raw);
            // Lets a lowercase "questions" key bind to Questions.
            var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var parsed = System.Text.Json.JsonSerializer.Deserialize<FlashcardResponse>(json, options);
            var questions = parsed?.Questions;

            // Text-entry questions never carry choices, so drop any that leak through.
            if (questions != null)
            {
                foreach (var q in questions.Where(q => q.Type == QuestionType.TextEntry))
                    q.Choices = null;
            }

            return questions;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Example: "```json\n{\"questions\":[...]}\n```" becomes the text from the first '{' to the
    /// last '}'. "[{...}] thanks" becomes {"questions":[{...}]}.
    /// </summary>
    static string ExtractJsonPayload(string raw)
    {
        var trimmed = raw.Trim();
        if (trimmed.Length == 0)
            return trimmed;

        // Direct top-level array (e.g. `[{...}, {...}]`) — normalize to the
        // object shape that deserializes as FlashcardResponse.
        if (trimmed[0] == '[')
        {
            var lastBracket = trimmed.LastIndexOf(']');
            // If no ']' exists, the whole text is wrapped and left for the deserializer to reject.
            if (lastBracket > 0)
                trimmed = trimmed[..(lastBracket + 1)];
            return "{\"questions\":" + trimmed + "}";
        }

        var firstBrace = trimmed.IndexOf('{');
        var lastBrace = trimmed.LastIndexOf('}');
        if (firstBrace >= 0 && lastBrace > firstBrace)
            return trimmed[firstBrace..(lastBrace + 1)];

        // Fallback when no object is found: wrap an array embedded in prose.
        var firstArray = trimmed.IndexOf('[');
        var lastArray = trimmed.LastIndexOf(']');
        if (firstArray >= 0 && lastArray > firstArray)
            return "{\"questions\":" + trimmed[firstArray..(lastArray + 1)] + "}";

        // The text is returned unchanged, so the deserializer throws JsonException and
        // ParseFlashcards returns null.
        return trimmed;
    }

    sealed class FlashcardResponse
    {
        /// <summary>
        /// A JSON null for questions overrides this default.
        /// </summary>
        public List<FlashcardQuestion> Questions { get; set; } = new();
    }

    /// <summary>
    /// The first attempt's text is only logged. The retry runs in a fresh scratch session that has
    /// no history, so the first prompt is asked again ahead of the retry's own words.
    /// </summary>
    async Task<List<FlashcardQuestion>> RetryParseFlashcardsAsync(string prompt, string firstAttemptRaw, CancellationToken ct)
    {
        _logger.LogWarning("Flashcard generation: first response was not parseable JSON. Raw response:\n{Raw}", firstAttemptRaw);

        var retryPrompt = $"""
            {prompt}

            Your previous response was not valid JSON. Respond again with ONLY the JSON object described below — no prose, no markdown fences. {FLASHCARD_FORMAT_INSTRUCTION}
            """;

        var retryResponse = await AskModelForFlashcardsAsync(retryPrompt, ct);
        var result = ParseFlashcards(ChatResponseFormatter.Clean(retryResponse.Text));

        if (result == null)
            _logger.LogWarning("Flashcard generation: retry response was also not parseable JSON. Raw response:\n{Raw}", ChatResponseFormatter.Clean(retryResponse.Text));

        // Makes exactly one retry, then throws.
        return result ?? throw new InvalidOperationException("Model did not return parseable flashcard JSON after retry.");
    }
}
