using System.Net;
using UnityEngine;
using Xunit;

// The twin started with --device 127.0.0.1: each action is posted to 127.0.0.1:80/skills.
public class HttpPostTests : Twin
{
    public HttpPostTests() : base("127.0.0.1") { }

    [Fact]
    public void ConveyorActionsArePostedToTheStation()
    {
        HttpListener station = new HttpListener();
        station.Prefixes.Add("http://127.0.0.1:80/");
        station.Start();
        try
        {
            Get("/set_actuator?name=Q1_6&value=1");
            Assert.Equal("POST /skills?skill=right", Posted(station));
            Get("/set_actuator?name=Q1_6&value=0");
            Assert.Equal("POST /skills?skill=stop_conveyor", Posted(station));
        }
        finally
        {
            station.Close();
        }
    }

    /// <summary>
    /// Steps zero-length frames until a post arrives, answers it and returns its method with path
    /// and query.
    /// </summary>
    private string Posted(HttpListener station)
    {
        HttpListenerContext context = Await(station.GetContextAsync());
        context.Response.Close();
        return context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery;
    }

    [Fact]
    public void UnreachableStationIsLoggedAndTheTwinGoesOn()
    {
        Frames(1);
        scene.PortManager.SetActuatorValue("Q1_6", true);
        // With nothing listening, up to 500 frames run until the failed post is logged, and the
        // box must still have moved right meanwhile.
        FramesUntil(() => Log.Contains("[Error] Erro: "), 0.02f, 500);
        Assert.Contains("[Error] Erro: ", Log);
        Assert.True(BoxPosition.x > 0);
    }
}
