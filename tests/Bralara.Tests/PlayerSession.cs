using System;
using System.IO;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bralara.Tests
{
    /// <summary>
    /// The player on a temporary folder: Application.dataPath is Root (the test writes its own data
    /// under _Project/Data) and saves go to SaveDir.
    /// </summary>
    public sealed class PlayerSession : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "bralara-test-" + Guid.NewGuid().ToString("N"));
        public StringWriter Output { get; } = new StringWriter();
        public Player.Player Player { get; }
        public string SaveDir => Path.Combine(Root, "save");

        public PlayerSession()
        {
            Directory.CreateDirectory(SaveDir);
            Player = new Player.Player(Output, Root, SaveDir);
        }

        /// <summary>Writes a data file under _Project/Data, e.g. WriteData("Items/items.json", json).</summary>
        public void WriteData(string path, string json)
        {
            var full = Path.Combine(Root, "_Project", "Data", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, json);
        }

        public void Dispose()
        {
            UnityEngine.Engine.Reset();
            Directory.Delete(Root, true);
        }
    }
}
