// Stand-in for the physical punching station (not the device): its /skills endpoint on 127.0.0.1:80,
// where HTTPPostManager posts each action. It keeps the punch's and the conveyor's state that the
// skills set and prints each skill with that state; anything else gets 404.
using System;
using System.Net;

string punch = "stopped";
string conveyor = "stopped";
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:80/");
listener.Start();
Console.WriteLine("Station stand-in listening on http://127.0.0.1:80/skills");
while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerRequest request = context.Request;
    string skill = request.QueryString["skill"];
    bool known = request.HttpMethod == "POST" && request.Url.AbsolutePath == "/skills";
    switch (known ? skill : null)
    {
        case "down":
        case "up":
            punch = "moving " + skill;
            break;
        case "stop_punch":
            punch = "stopped";
            break;
        case "left":
        case "right":
            conveyor = "moving " + skill;
            break;
        case "stop_conveyor":
            conveyor = "stopped";
            break;
        default:
            known = false;
            break;
    }
    if (known)
        Console.WriteLine($"skill={skill}  punch: {punch}  conveyor: {conveyor}");
    try
    {
        context.Response.StatusCode = known ? 200 : 404;
        context.Response.Close();
    }
    catch (ObjectDisposedException)
    {
        // HttpListener itself has already answered (a POST without Content-Length gets 411).
    }
}
