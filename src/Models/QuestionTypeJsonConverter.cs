using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrimeVik.Models;

/// <summary>
/// Serializes QuestionType as "multiple_choice" / "text_entry" in JSON, matching
/// the lesson-plan and course schemas, instead of the C# enum name or its int.
/// </summary>
public class QuestionTypeJsonConverter : JsonConverter<QuestionType>
{
    public override QuestionType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        string? value = reader.GetString();
        // Underscores are stripped before matching, so "multiple_choice" and "multiplechoice" both
        // read; casing must match exactly. A null or other string throws JsonException.
        return value?.Replace("_", "") switch
        {
            "multiplechoice" => QuestionType.MultipleChoice,
            "textentry" => QuestionType.TextEntry,
            _ => throw new JsonException($"Unrecognized question type '{value}'.")
        };
    }

    /// <summary>
    /// Any value other than MultipleChoice is written as "text_entry".
    /// </summary>
    public override void Write(Utf8JsonWriter writer, QuestionType value, JsonSerializerOptions options) => 
        writer.WriteStringValue(value == QuestionType.MultipleChoice ? "multiple_choice" : "text_entry");
}
