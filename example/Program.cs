// The host's part, as Unity plays it on a device: sets the application's paths, gives the device
// stand-in its answers, adds the start to the first scene's object and plays frames.
// Arguments: [streaming assets folder] [persistent data folder] [device answers file] [seconds to play]
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;

Application.streamingAssetsPath = Path.GetFullPath(args.Length > 0 ? args[0] : "src/StreamingAssets");
Application.persistentDataPath = Path.GetFullPath(args.Length > 1 ? args[1] : "example/persistent");
foreach (var answer in JObject.Parse(File.ReadAllText(args.Length > 2 ? args[2] : "example/device.json")))
    AndroidJavaClass.answers[answer.Key] = answer.Value.ToObject<object>();
var seconds = args.Length > 3 ? float.Parse(args[3], CultureInfo.InvariantCulture) : 5f;

new GameObject("Main").AddComponent<Bootstrap>();
Play(seconds);
Console.WriteLine("-- pause");
Host.SendMessageToAll("OnApplicationPause", true);
if (!Host.QuitRequested)
{
    Console.WriteLine("-- resume");
    Host.SendMessageToAll("OnApplicationPause", false);
    Play(1f);
}
Console.WriteLine("-- quit");
Host.SendMessageToAll("OnApplicationQuit");

Console.WriteLine("Native calls:");
foreach (var call in AndroidJavaClass.calls)
    Console.WriteLine("  " + call);

static void Play(float seconds)
{
    for (var frame = 0; frame < Math.Round(seconds * 10); frame++)
    {
        Host.PlayFrame(0.1f);
        Thread.Sleep(100);
    }
}
