/*
 * Two-value enum for question kind; MultipleChoice is 0 and is the default.
 */
namespace BrimeVik.Models;

public enum QuestionType
{
    MultipleChoice,
    TextEntry
}
