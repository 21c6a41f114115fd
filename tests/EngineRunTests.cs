/*
 * Runs the real frame loop instead of stepping it: each test sets Application.Quit on a timer so
 * that Engine.Run returns, then checks what the loop left behind.
 */
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class EngineRunTests : Twin
{
    private static void QuitAfter(int milliseconds) => Task.Delay(milliseconds).ContinueWith(_ => Application.Quit());

    [Fact]
    public void FpsLimiterSetsTheRateAndTheLoopKeepsIt()
    {
        Engine.Load();
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
        scene.FPSLimiter.SetTargetFPS(30, true);
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(1, QualitySettings.vSyncCount);

        scene.FPSLimiter.SetTargetFPS(20, false);
        Assert.Equal(0, QualitySettings.vSyncCount);
        QuitAfter(500);
        Engine.Run();
        // A 20 FPS target with vSync off means frames of about 0.05 s; the range allows for timer
        // slack.
        Assert.InRange(Time.deltaTime, 0.045f, 0.1f);
    }

    [Fact]
    public void QuittingFreesTheServerPort()
    {
        Assert.Equal("PONG", Get("/ping"));
        QuitAfter(200);
        Engine.Run();

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        // Start throws if the prefix is still held, so this passes only once quitting has closed
        // the twin's listener.
        listener.Start();
        listener.Close();
        Assert.Contains("[PythonInterfaceServer] Servidor parado.", Log);
    }
}
