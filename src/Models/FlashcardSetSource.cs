/*
 * Two-value enum for where a flashcard set comes from; Bundled is 0 and Generated is 1.
 */
namespace BrimeVik.Models;

public enum FlashcardSetSource
{
    Bundled,
    Generated
}
