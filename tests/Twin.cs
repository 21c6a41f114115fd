using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The scene is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's scene on a port of its own, its frames stepped by the test; the console is kept as the log.
public abstract class Twin : IDisposable
{
    private static readonly HttpClient http = new HttpClient();
    /// <summary>
    /// Ports start at 18088 and each test takes a new one, so a port still closing never clashes.
    /// </summary>
    private static int lastPort = 18087;
    /// <summary>
    /// Kept to be restored in Dispose.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    protected readonly int port = Interlocked.Increment(ref lastPort);
    protected readonly Scene scene;

    protected Twin(string deviceAddress = null)
    {
        // Synchronized because other threads write to the log as well.
        Console.SetOut(TextWriter.Synchronized(log));
        scene = new Scene(port, deviceAddress);
    }

    protected string Log => log.ToString();

    protected Vector3 BoxPosition => scene.Box.transform.position;

    // Loads the scene on first use, then steps that many frames.
    protected void Frames(int count, float deltaTime = 0.02f)
    {
        if (!Application.isPlaying)
            Engine.Load();
        for (int i = 0; i < count; i++)
            Engine.Step(deltaTime);
    }

    // Steps frames, at most that many, until the condition holds, letting other threads work between them.
    protected void FramesUntil(Func<bool> condition, float deltaTime, int most)
    {
        for (int i = 0; i < most && !condition(); i++)
        {
            Frames(1, deltaTime);
            // The pause lets the server and post threads run between frames.
            Thread.Sleep(2);
        }
    }

    // Frames with no time passing until the task ends, so the main thread serves the requests.
    protected T Await<T>(Task<T> task)
    {
        // Zero delta time keeps the scene still while waiting; a faulted task makes Result throw
        // AggregateException.
        FramesUntil(() => task.IsCompleted, 0, 2000);
        return task.Result;
    }

    protected HttpResponseMessage Request(string path, string method = "GET")
    {
        // Zero frames only load the scene, which starts the server.
        Frames(0);
        for (int attempt = 0; ; attempt++)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), $"http://localhost:{port}{path}");
            Task<HttpResponseMessage> sending = http.SendAsync(request);
            try
            {
                return Await(sending);
            }
            catch (AggregateException) when (attempt < 50)
            {
                Thread.Sleep(20); // the listener thread is still starting
            }
        }
    }

    protected string Get(string path) => Request(path).Content.ReadAsStringAsync().Result;

    public void Dispose()
    {
        // The console goes back only after shutdown, so messages logged while shutting down stay
        // in this test's log.
        Engine.Shutdown();
        Console.SetOut(console);
    }
}
