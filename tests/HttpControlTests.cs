/*
 * Drives the twin through its HTTP server as an outside controller would, with the base class
 * stepping frames while each request waits for its answer.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

public class HttpControlTests : Twin
{
    [Fact]
    public void PingAnswersPong() => Assert.Equal("PONG", Get("/ping"));

    [Fact]
    public void SetActuatorThenReadIt()
    {
        // The reply echoes the parsed value as True, while get_actuator reports 1 or 0; the later
        // set with 0 shows both spellings are taken.
        Assert.Equal("OK: Atuador Q1_4 setado para True", Get("/set_actuator?name=Q1_4&value=true"));
        Assert.Equal("VALUE:1", Get("/get_actuator?name=Q1_4"));
        Get("/set_actuator?name=Q1_4&value=0");
        Assert.Equal("VALUE:0", Get("/get_actuator?name=Q1_4"));
    }

    [Fact]
    public void SensorReadsOneOnceTheBoxReachesIt()
    {
        Assert.Equal("VALUE:0", Get("/get_sensor?name=I0_3"));
        Get("/set_actuator?name=Q1_6&value=1");
        // At one unit per second, as MechanismTests expects, 1.5 s of frames bring the box's right
        // edge from 0.25 to 1.75, into I0_3's trigger from 1.5 to 1.7.
        Frames(75);
        Assert.Equal("VALUE:1", Get("/get_sensor?name=I0_3"));
    }

    [Fact]
    public void MissingNameOrBadValueAnswers400AndUnknownRoute404()
    {
        Assert.Equal(HttpStatusCode.BadRequest, Request("/get_sensor").StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, Request("/set_actuator?name=Q1_4").StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, Request("/set_actuator?name=Q1_4&value=2").StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, Request("/move?name=Q1_4").StatusCode);
        // The rejected sets above left Q1_4 off.
        Assert.Equal("VALUE:0", Get("/get_actuator?name=Q1_4"));
    }

    [Fact]
    public void OptionsAnswers204WithCorsHeaders()
    {
        HttpResponseMessage response = Request("/set_actuator", "OPTIONS");
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("GET, POST, OPTIONS", response.Headers.GetValues("Access-Control-Allow-Methods").Single());
        Assert.Equal("Content-Type", response.Headers.GetValues("Access-Control-Allow-Headers").Single());
    }
}
