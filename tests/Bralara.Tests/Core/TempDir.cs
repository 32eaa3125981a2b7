/*
 * Gives each test its own uniquely named folder under the system temp path. The folder is made on
 * construction, Write fills it with text files, and Dispose deletes the whole tree.
 */
using System;
using System.IO;

namespace Bralara.Tests.Core
{
    /// <summary>A fresh folder under the temp path, deleted on dispose.</summary>
    sealed class TempDir : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "bralara-" + Guid.NewGuid().ToString("N"));

        public TempDir() => Directory.CreateDirectory(Root);

        public string Write(string relative, string text)
        {
            string path = Path.Combine(Root, relative);
            // Makes any missing parent folders first, so a nested relative path can be written in
            // one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
