// The start: loads the game's scene into the engine stand-in, runs its frames about 30 a second,
// prints the screen whenever it changes and the sounds as they play, and turns typed lines into
// clicks. The argument is the number of rounds to play (5 when left out); end of input quits.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using UnityEngine;

GameScene.RoundsToPlay = args.Length > 0 ? int.Parse(args[0]) : 5;
Console.OutputEncoding = Encoding.UTF8;
var lines = new ConcurrentQueue<string>();
bool inputEnded = false;
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
    inputEnded = true;
}) { IsBackground = true }.Start();

Engine.LoadScene(GameScene.Name, GameScene.Build);
string shown = null, seen = null;
int stableFrames = 0;
while (Engine.Frame())
{
    foreach (var sound in Engine.Sounds) Console.WriteLine($"(sound: {sound})");
    Engine.Sounds.Clear();
    var screen = TextScreen.Render();
    stableFrames = screen == seen ? stableFrames + 1 : 0;
    seen = screen;
    // A screen is shown, and a typed line taken, once the cards have settled for a few frames.
    if (stableFrames >= 5)
    {
        if (screen != shown) Console.Write(screen + "> ");
        shown = screen;
        if (lines.TryDequeue(out var line))
        {
            if (line.Trim() != "" && !TextScreen.Click(line)) Console.WriteLine($"Nothing here is called \"{line.Trim()}\".");
        }
        else if (inputEnded) Application.Quit();
    }
    Thread.Sleep(33);
}
Environment.Exit(0);
