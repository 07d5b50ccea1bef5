// The tests' world: one per test process (the mod patches and registers global state), started in a fresh folder.
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RunasDeYggdrasil.Tests
{
    public sealed class WorldFixture : IDisposable
    {
        public WorldFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "rdy-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            World = World.Start();
            World.TakeOutput(allLog: true); // what the start printed
        }

        public string Folder { get; }
        public World World { get; }

        /// <summary>The game program in a process of its own, in the folder, with the argument; its input and output are the caller's.</summary>
        public static Process StartProgram(string folder, string argument)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(typeof(World).Assembly.Location);
            start.ArgumentList.Add(argument);
            return Process.Start(start);
        }

        /// <summary>The folder goes when the tests are done.</summary>
        public void Dispose()
        {
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try { Directory.Delete(Folder, true); }
            catch (IOException) { }
        }
    }

    [CollectionDefinition("World")]
    public sealed class WorldCollection : ICollectionFixture<WorldFixture>
    {
    }
}
