/*
 * Drives the chat page end to end against the tiny model served over loopback, so every reply
 * compared is TinyModel.Reply. The tests cover sending with Enter, a long follow-up, the
 * send-on-Enter toggle, an apology when the model file is gone, session switching and deletion
 * surviving a reload, and compaction into a handoff summary. OpenChat taps into the chat, takes
 * the ChatViewModel from the page's binding context on the UI thread, and returns only once
 * IsReviewingHistory is false.
 */
using BrimeVik.Models;
using BrimeVik.Services;
using BrimeVik.StubServer;
using BrimeVik.ViewModels;

namespace BrimeVik.Tests;

public class ChatTests
{
    private static ChatViewModel OpenChat(TestApp app)
    {
        app.Do("tap Ask Owl");
        var vm = app.OnUi(() => (ChatViewModel)app.Host.CurrentPage!.BindingContext);
        app.WaitFor(() => !vm.IsReviewingHistory, "history reviewed");
        return vm;
    }

    [Fact]
    public void EnterSendsAndOwlAnswersWithTimeAndModel()
    {
        var app = TestApp.Ready();
        var vm = OpenChat(app);

        // The escaped \n reaches the harness as a backslash and an n, which it types as Enter.
        // With send-on-Enter off, the same input leaves a real newline in InputText.
        app.Do("type Ask What is due next?\\n");
        var reply = app.WaitFor(() => vm.CurrentSession.Messages.FirstOrDefault(m => m.Author == "Owl"), "reply");

        Assert.Equal("What is due next?", vm.CurrentSession.Messages[0].Text);
        Assert.Equal(TinyModel.Reply, reply.Text);
        Assert.NotNull(reply.ElapsedSeconds);
        // The reply carries the active model's display name, even though the bytes loaded are the
        // tiny model.
        Assert.Equal("Phi 3.5 mini instruct GGUF", reply.ModelId);
        Assert.Contains("CPU", app.Screen.Render());
        // The session takes its title from its first question.
        Assert.Equal("What is due next?", vm.CurrentSession.DisplayTitle);
    }

    [Fact]
    public void ALaterQuestionOverFiveHundredTwelveTokensIsStillAnswered()
    {
        var app = TestApp.Ready();
        var vm = OpenChat(app);
        app.Do("type Ask What is due next?\\n");
        app.WaitFor(() => vm.CurrentSession.Messages.Count == 2, "first reply");

        // The tiny model spells ordinary text a byte a token.
        app.OnUi(() => { vm.InputText = new string('b', 600); return vm.SendCommand.ExecuteAsync(null); });
        // Skip(1) passes over the first reply, so this waits for the answer to the 600-character
        // question.
        var reply = app.WaitFor(() => vm.CurrentSession.Messages.Where(m => m.Author == "Owl").Skip(1).FirstOrDefault(), "second reply");
        Assert.Equal(TinyModel.Reply, reply.Text);
    }

    [Fact]
    public void WithSendOnEnterOffEnterIsANewlineAndWhitespaceSendsNothing()
    {
        var app = TestApp.Ready();
        var vm = OpenChat(app);
        // Tapping the toggle turns send-on-Enter off, so Enter only adds a newline and nothing is
        // sent.
        app.Do("tap Send on Enter", "type Ask line one\\n");
        Assert.Equal("line one\n", vm.InputText);
        Assert.Empty(vm.CurrentSession.Messages);

        // Four spaces and then Send still add no message.
        app.Do("type Ask    ", "tap Send");
        Assert.Empty(vm.CurrentSession.Messages);
    }

    [Fact]
    public void AFailingTutorAnswersWithAnApology()
    {
        var app = TestApp.Ready();
        var vm = OpenChat(app);
        var provisioning = app.Get<ModelProvisioningService>();
        // The tutor is unloaded first and the model file deleted, so the next question must load a
        // model that is no longer there.
        app.OnUi(() => app.Get<LocalTutorService>().UnloadAsync());
        File.Delete(provisioning.GetModelPath(provisioning.GetActiveModel()));

        app.Do("type Ask Hello?\\n");
        var reply = app.WaitFor(() => vm.CurrentSession.Messages.FirstOrDefault(m => m.Author == "Owl"), "reply");
        Assert.Equal("Sorry, I couldn't answer that: Model has not been downloaded yet.", reply.Text);
        // IsBusy is back to false after the failed answer.
        Assert.False(vm.IsBusy);
    }

    [Fact]
    public void NewChatSelectAndDeleteKeepTheHistoryAndSurviveARestart()
    {
        var app = TestApp.Ready();
        var vm = OpenChat(app);
        app.Do("type Ask First question\\n");
        app.WaitFor(() => vm.CurrentSession.Messages.Count == 2, "reply");
        var first = vm.CurrentSession;

        app.Do("tap History", "tap New Chat");
        Assert.NotSame(first, vm.CurrentSession);
        // A fresh chat has no messages, and the reopened history says so.
        Assert.Contains("No messages yet", app.Do("tap History"));

        app.Do("tap First question");
        Assert.Same(first, vm.CurrentSession);

        // "✕ 2" removes the second row, which the next assertion shows is the earlier chat. The
        // current chat is then the first remaining session.
        app.Do("tap History", "tap ✕ 2");
        Assert.DoesNotContain(first, vm.Sessions);
        Assert.Same(vm.Sessions[0], vm.CurrentSession);

        // The tutor moves to the chat left open: a long question there is compacted there.
        app.WaitFor(() => !vm.IsReviewingHistory, "history reviewed");
        app.OnUi(() => { vm.InputText = new string('a', 2000); return vm.SendCommand.ExecuteAsync(null); });
        app.WaitFor(() => vm.CurrentSession.HandoffSummary != null, "handoff in the open chat");

        // A new ChatHistoryService reads what was saved to disk, so the session ids and the active
        // session must match.
        var reloaded = new ChatHistoryService();
        Assert.Equal(vm.Sessions.Select(s => s.Id), reloaded.Sessions.Select(s => s.Id));
        Assert.Equal(vm.CurrentSession.Id, reloaded.ActiveSessionId);
    }

    [Fact]
    public void ALongChatIsCompactedIntoAHandoffSummary()
    {
        var app = TestApp.Ready();
        var vm = OpenChat(app);
        // The tiny model spells ordinary text a byte a token, so with the guardrail's thousand
        // this passes the 3072-token threshold and still fits the context.
        app.OnUi(() => { vm.InputText = new string('a', 2000); return vm.SendCommand.ExecuteAsync(null); });
        // Waits until the current session has a summary, then returns that session.
        var session = app.WaitFor(() => vm.CurrentSession.HandoffSummary != null ? vm.CurrentSession : null, "handoff");

        Assert.Equal(TinyModel.Reply, session.HandoffSummary);
        // The tutor compacts before the view model adds the reply, so the divider follows the question.
        Assert.Equal(1, session.HandoffThroughMessageCount);
        // The question stays at index 0 and the divider sits at index 1.
        Assert.True(session.Messages[1].IsHandoffDivider);
        Assert.Contains("Conversation summarized to stay within the model's memory limit.", app.Screen.Render());

        app.Do("type Ask And now?\\n");
        // Five messages: the first question, the divider, its reply, the new question and the new
        // reply.
        app.WaitFor(() => session.Messages.Count == 5, "reply after the handoff");
        Assert.Equal(TinyModel.Reply, session.Messages[^1].Text);
    }
}
