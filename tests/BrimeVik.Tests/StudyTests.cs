/*
 * Drives the study-session view model in an app already past model download. One test answers two
 * questions, one wrong choice and one typed answer with odd case and spaces, and checks the 50%
 * try-again result. The other removes the tutor model and expects a load error.
 */
using BrimeVik.Models;
using BrimeVik.Services;
using BrimeVik.ViewModels;

namespace BrimeVik.Tests;

public class StudyTests
{
    private static readonly Assignment Essay = new() { Title = "Essay", CourseName = "Biology 101", Description = "Leaves" };

    [Fact]
    public void ChoicesMustMatchTypedAnswersIgnoreCaseAndSpacesAndTheEndShowsTheRibbon()
    {
        var app = TestApp.Ready();
        var vm = app.Get<StudySessionViewModel>();
        app.OnUi(() => vm.LoadAsync(Essay));
        Assert.Equal(2, vm.TotalQuestions);
        Assert.True(vm.IsMultipleChoice);

        // An empty submit must leave the question unanswered.
        app.OnUi(() => { vm.SubmitCommand.Execute(null); return vm.HasAnswered; });
        Assert.False(vm.HasAnswered);

        // This choice scores as wrong, so Incorrect reaches 1 before the text-entry question.
        app.OnUi(() => { vm.SelectedOrTypedAnswer = "carbon dioxide"; vm.SubmitCommand.Execute(null); vm.NextCommand.Execute(null); return true; });
        Assert.Equal(1, vm.Incorrect);
        Assert.True(vm.IsTextEntry);

        // Padding and upper case must still count as correct.
        app.OnUi(() => { vm.SelectedOrTypedAnswer = "  CHLOROPHYLL "; vm.SubmitCommand.Execute(null); return true; });
        Assert.True(vm.ShowCorrect);
        app.OnUi(() => { vm.NextCommand.Execute(null); return true; });

        Assert.True(vm.IsFinished);
        // One right of two gives 50, which selects the try-again ribbon.
        Assert.Equal(50, vm.PercentCorrect);
        Assert.Equal("ribbon_try_again.png", vm.RibbonImageSource);
        Assert.Equal("Keep practicing and try again!", vm.RibbonMessage);
    }

    [Fact]
    public void ATutorFailureFillsLoadError()
    {
        var app = TestApp.Ready();
        var provisioning = app.Get<ModelProvisioningService>();
        // The tutor is unloaded before its model file is deleted, so the load below fails.
        app.OnUi(() => app.Get<LocalTutorService>().UnloadAsync());
        File.Delete(provisioning.GetModelPath(provisioning.GetActiveModel()));
        var vm = app.Get<StudySessionViewModel>();

        app.OnUi(() => vm.LoadAsync(Essay));
        Assert.Equal("Could not generate flashcards: Model has not been downloaded yet.", vm.LoadError);
        Assert.False(vm.IsLoading);
        Assert.Null(vm.CurrentQuestion);
    }
}
