/*
 * Runs one quiz over a list of flashcard questions. LoadAsync fills it from the tutor service for
 * an assignment, and LoadFromSet fills it from a stored set. Both go through Start, which resets
 * the index, score and ribbon and then shows the first question. Submit grades the current answer
 * once, and Next moves on only after an answer. Past the last question, Next turns the percent
 * right into a ribbon image and message and, when a course and set were given, stores the attempt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Helpers;
using BrimeVik.Models;
using BrimeVik.Services;

namespace BrimeVik.ViewModels;

/// <summary>
/// One quiz: flashcards generated for an assignment, or a stored set of a course. Each load
/// starts afresh; a set's finished quiz is recorded as an attempt.
/// </summary>
public partial class StudySessionViewModel : ObservableObject
{
    private readonly LocalTutorService _tutorService;
    private readonly FlashcardSetStorageService _flashcardStorage;

    /// <summary>
    /// The questions in play and the position of the current one; once the quiz is over _index
    /// equals the question count.
    /// </summary>
    private List<FlashcardQuestion> _questions = new();
    private int _index;
    /// <summary>
    /// Both stay null for an assignment quiz, so Next records no attempt for it.
    /// </summary>
    private BrimeVikCourse? _course;
    private FlashcardSet? _set;

    [ObservableProperty]
    private string headerTitle = "Study Session";

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string? loadError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMultipleChoice))]
    [NotifyPropertyChangedFor(nameof(IsTextEntry))]
    private FlashcardQuestion? currentQuestion;

    [ObservableProperty]
    private int questionNumber;

    [ObservableProperty]
    private int totalQuestions;

    [ObservableProperty]
    private string? selectedOrTypedAnswer;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCorrect))]
    [NotifyPropertyChangedFor(nameof(ShowIncorrect))]
    private bool hasAnswered;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCorrect))]
    [NotifyPropertyChangedFor(nameof(ShowIncorrect))]
    private bool lastAnswerCorrect;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PercentCorrect))]
    private int score;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PercentCorrect))]
    private int incorrect;

    [ObservableProperty]
    private bool isFinished;

    [ObservableProperty]
    private string? ribbonMessage;

    [ObservableProperty]
    private string? ribbonImageSource;

    public StudySessionViewModel(LocalTutorService tutorService, FlashcardSetStorageService flashcardStorage)
    {
        _tutorService = tutorService;
        _flashcardStorage = flashcardStorage;
    }

    public bool IsMultipleChoice => CurrentQuestion?.Type == QuestionType.MultipleChoice;
    public bool IsTextEntry => CurrentQuestion?.Type == QuestionType.TextEntry;
    public bool ShowCorrect => HasAnswered && LastAnswerCorrect;
    public bool ShowIncorrect => HasAnswered && !LastAnswerCorrect;

    /// <summary>Share of answered questions that were right, rounded; 0 before any answer.</summary>
    public int PercentCorrect => Score + Incorrect == 0 ? 0 : (int)Math.Round(Score * 100.0 / (Score + Incorrect));

    /// <summary>Asks the tutor for flashcards about the assignment; a failure fills LoadError.</summary>
    public async Task LoadAsync(Assignment assignment)
    {
        // Clears the previous quiz before the await, so its question and score are not shown while
        // the tutor works; with the empty list CurrentQuestion is null, QuestionNumber 1 and
        // TotalQuestions 0.
        Start(assignment.Title, null, null, new List<FlashcardQuestion>());
        IsLoading = true;
        try
        {
            var questions = await _tutorService.GenerateFlashcardsAsync(assignment);
            // On an empty result the empty quiz from the first Start stays in place, so only
            // LoadError changes.
            if (questions.Count == 0)
                LoadError = "Owl did not write any flashcards for this assignment.";
            else
                Start(assignment.Title, null, null, questions);
        }
        catch (Exception ex)
        {
            LoadError = "Could not generate flashcards: " + ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    public void LoadFromSet(BrimeVikCourse course, FlashcardSet set) =>
        Start(set.Name, course, set, set.Questions);

    private void Start(string title, BrimeVikCourse? course, FlashcardSet? set, List<FlashcardQuestion> questions)
    {
        HeaderTitle = title;
        _course = course;
        _set = set;
        // The list itself is kept, so a set's quiz walks the set's own Questions list.
        _questions = questions;
        _index = 0;
        LoadError = null;
        Score = 0;
        Incorrect = 0;
        IsFinished = false;
        RibbonMessage = null;
        RibbonImageSource = null;
        TotalQuestions = questions.Count;
        ShowQuestion();
    }

    private void ShowQuestion()
    {
        // Past the end CurrentQuestion becomes null, which turns both IsMultipleChoice and
        // IsTextEntry false.
        CurrentQuestion = _index < _questions.Count ? _questions[_index] : null;
        // One-based for display: index 0 shows as question 1.
        QuestionNumber = _index + 1;
        SelectedOrTypedAnswer = null;
        HasAnswered = false;
    }

    /// <summary>
    /// A choice must match the answer exactly; a typed answer matches ignoring case and the
    /// spaces around it. With no answer nothing happens.
    /// </summary>
    [RelayCommand]
    private void Submit()
    {
        // HasAnswered blocks a second grading of the same question, so Score plus Incorrect rises
        // by exactly one per question.
        if (CurrentQuestion == null || HasAnswered || string.IsNullOrWhiteSpace(SelectedOrTypedAnswer))
            return;
        // For example, a typed " Paris " matches the answer "paris", while a chosen "paris" does
        // not match "Paris".
        LastAnswerCorrect = IsMultipleChoice
            ? SelectedOrTypedAnswer == CurrentQuestion.Answer
            : string.Equals(SelectedOrTypedAnswer.Trim(), CurrentQuestion.Answer.Trim(), StringComparison.OrdinalIgnoreCase);
        if (LastAnswerCorrect)
            Score++;
        else
            Incorrect++;
        HasAnswered = true;
    }

    [RelayCommand]
    private void Next()
    {
        // Until the current question is graded Next does nothing, so no question is passed
        // unscored.
        if (!HasAnswered)
            return;
        _index++;
        if (_index < _questions.Count)
        {
            ShowQuestion();
            return;
        }
        CurrentQuestion = null;
        HasAnswered = false;
        IsFinished = true;
        // For example, 7 right and 2 wrong give 700 / 9 = 77.8, rounded to 78, which falls in the
        // bronze arm below.
        RibbonImageSource = RibbonHelper.GetImageSource(PercentCorrect);
        // Arms are tested from the highest down, so 85 matches only the silver arm.
        RibbonMessage = PercentCorrect switch
        {
            >= 90 => "Gold ribbon! Outstanding work.",
            >= 80 => "Silver ribbon! Great job.",
            >= 70 => "Bronze ribbon! Nicely done.",
            _ => "Keep practicing and try again!",
        };
        // Only a quiz started from a set is recorded, with the count right out of all its
        // questions.
        if (_course != null && _set != null)
            _flashcardStorage.RecordAttempt(_course, _set, Score, TotalQuestions);
    }
}
