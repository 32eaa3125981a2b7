// The player's console, a stand-in for the Unity engine's host: `Bralara.Player SCENE`, then one command a line on standard input.
using System;
using System.IO;
using Bralara.Player;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: Bralara.Player SCENE   (commands on standard input: wait S, press KEY, hold KEY S, click TEXT, where NAME, screen, quit)");
    return 2;
}
string dataPath = Environment.GetEnvironmentVariable("BRALARA_DATA_PATH")
    ?? Path.Combine(Directory.GetCurrentDirectory(), "src", "Bralara");
string savePath = Environment.GetEnvironmentVariable("BRALARA_PERSISTENT_DATA_PATH")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bralara");
Directory.CreateDirectory(savePath);

var player = new Player(Console.Out, dataPath, savePath);
player.Start(args[0]);
string line;
while ((line = Console.ReadLine()) != null)
    if (!player.Run(line)) return 0;
player.Run("quit");
return 0;
