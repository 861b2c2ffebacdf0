/*
 * Covers model provisioning and status: the first-start download, Skip, choosing, downloading and
 * deleting another model in Settings, resuming a partial download, and a failed download. The
 * model hub is the loopback server, which answers every .gguf path with the same TinyModel bytes.
 * That is why any model in the list downloads and loads.
 */
using BrimeVik.Services;
using BrimeVik.StubServer;
using BrimeVik.ViewModels;

namespace BrimeVik.Tests;

public class ModelTests
{
    [Fact]
    public void FirstStartDownloadsTheRecommendedModelAndALaterStartLoadsItWithoutDownloading()
    {
        var app = TestApp.Start();
        Assert.Contains("== Welcome to BrimeVik ==", app.Screen.Render());

        // Download returns straight to the dashboard. Readiness is announced later, once the model
        // is fetched and loaded.
        var dashboard = app.Do("tap Download");
        Assert.Contains("== Dashboard ==", dashboard);
        app.WaitForScreen("is ready.");
        Assert.DoesNotContain("[Ask Owl] (disabled)", app.Screen.Render());

        int requests = TestApp.Server.RequestCount;
        var again = TestApp.Restart();
        again.WaitForScreen("is ready.");
        Assert.Equal(ModelState.Ready, again.Get<ModelStatusService>().State);
        // The restart is allowed at most one request, the update check, so the saved model is
        // loaded without being fetched again.
        Assert.True(TestApp.Server.RequestCount - requests <= 1, "only the update feed may be asked");
    }

    [Fact]
    public void SkipLeavesTheNotDownloadedBanner()
    {
        var app = TestApp.Start();
        var screen = app.Do("tap Skip");
        Assert.Contains("Study model not downloaded", screen);
        Assert.DoesNotContain("Ask Owl", screen);
    }

    [Fact]
    public void SettingsSelectsDownloadsAndDeletesAnotherModelAfterConfirmation()
    {
        var app = TestApp.Ready();
        var provisioning = app.Get<ModelProvisioningService>();
        var other = ModelProvisioningService.AllModels.Single(m => m.Id == "llama-3.2-1b");

        var settings = app.Do("tap Settings");
        // All six models are listed, and a ✓ marks the active one.
        Assert.Equal(6, ModelProvisioningService.AllModels.Count(m => settings.Contains(m.DisplayName)));
        Assert.Contains("✓", settings);

        // Choosing a model that is not on disk makes it active and sets the state to
        // NotDownloaded.
        app.Do($"tap {other.DisplayName}");
        Assert.Equal(other.Id, provisioning.GetActiveModel().Id);
        Assert.Equal(ModelState.NotDownloaded, app.Get<ModelStatusService>().State);

        var vm = (SettingsViewModel)app.OnUi(() => app.Host.CurrentPage!.BindingContext);
        var row = app.OnUi(() => vm.Models.Single(r => r.Spec.Id == other.Id));
        app.OnUi(() => vm.DownloadModelCommand.ExecuteAsync(row));
        Assert.True(provisioning.IsModelDownloaded(other));
        app.WaitFor(() => app.Get<ModelStatusService>().CanUseModel, "model loaded");
        // Lets pending UI work finish before checking that the download flag was cleared.
        app.Host.Settle(TimeSpan.FromSeconds(1));
        Assert.False(app.Get<ModelStatusService>().IsDownloading(other.Id));

        row = app.OnUi(() => vm.Models.Single(r => r.Spec.Id == other.Id));
        // The delete is started without being awaited, because it waits on the confirmation alert
        // answered next.
        _ = app.OnUi(() => { _ = vm.DeleteModelCommand.ExecuteAsync(row); return true; });
        app.Answer("Cancel");
        Assert.True(provisioning.IsModelDownloaded(other));

        _ = app.OnUi(() => { _ = vm.DeleteModelCommand.ExecuteAsync(row); return true; });
        app.Answer("Delete");
        Assert.False(provisioning.IsModelDownloaded(other));
        Assert.Equal(ModelState.NotDownloaded, app.Get<ModelStatusService>().State);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ADownloadResumesAPartialFileOrRestartsWhenTheServerIgnoresRange(bool ignoreRange)
    {
        var app = TestApp.Start();
        var provisioning = app.Get<ModelProvisioningService>();
        var spec = ModelProvisioningService.AllModels[0];
        var model = TinyModel.Build();
        Directory.CreateDirectory(provisioning.ModelFolder);
        // A resumed download appends only the rest; a restart overwrites these bytes.
        File.WriteAllBytes(provisioning.GetModelPath(spec) + ".part", ignoreRange ? new byte[1000] : model[..1000]);

        TestApp.Server.IgnoreRange = ignoreRange;
        try
        {
            var progress = new List<double>();
            await provisioning.EnsureModelExistsAsync(spec, progress.Add);
            // The last progress report is 100, compared to three decimal places.
            Assert.Equal(100, progress[^1], 3);
        }
        finally
        {
            // The server is shared by all tests, so Range handling is switched back on even if the
            // download throws.
            TestApp.Server.IgnoreRange = false;
        }
        Assert.Equal(model, File.ReadAllBytes(provisioning.GetModelPath(spec)));
        // A finished download leaves no .part file behind.
        Assert.False(File.Exists(provisioning.GetModelPath(spec) + ".part"));
    }

    [Fact]
    public void AFailedDownloadShowsItsMessage()
    {
        var app = TestApp.Start();
        var hub = Environment.GetEnvironmentVariable("BRIMEVIK_MODEL_HUB_URL");
        // A hub address on port 1 of loopback, which the download fails to reach. The variable is
        // restored afterwards because it is process-wide.
        Environment.SetEnvironmentVariable("BRIMEVIK_MODEL_HUB_URL", "http://127.0.0.1:1");
        try
        {
            app.Do("tap Download");
            app.WaitFor(() => app.Get<ModelStatusService>().State == ModelState.Failed, "failed state");
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIMEVIK_MODEL_HUB_URL", hub);
        }
        Assert.Contains("Download failed:", app.Screen.Render());
    }
}
