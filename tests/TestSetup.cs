using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as the start program does, with its own data folder.</summary>
public abstract class GameTest : IDisposable
{
    readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Runtime.Out = TextWriter.Null;
        Program.Setup();
        Directory.CreateDirectory(_data);
        Application.persistentDataPath = _data;
    }

    /// <summary>Loads a level by name at the end of a frame, as Application.LoadLevel does: its objects are awake; Start comes with the next frame.</summary>
    protected void Load(string level)
    {
        Application.LoadLevel(level);
        Runtime.Frame();
    }

    /// <summary>Runs typed commands of the start program, one a line.</summary>
    protected void Run(params string[] lines)
    {
        foreach (string line in lines) Program.Execute(line);
    }

    protected static GameObject Find(string path) { return Program.Find(path); }

    public void Dispose()
    {
        Runtime.Reset();
        Directory.Delete(_data, true);
    }
}
