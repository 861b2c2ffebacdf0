using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrimeVik.Models;

/// <summary>
/// One flashcard, as the model writes it and as the lesson-plan files ship it. Choices is null
/// for text entry.
/// </summary>
public class FlashcardQuestion
{
    [JsonConverter(typeof(QuestionTypeJsonConverter))]
    public QuestionType Type { get; set; }
    public string Question { get; set; } = string.Empty;
    public List<string>? Choices { get; set; }
    public string Answer { get; set; } = string.Empty;
}
