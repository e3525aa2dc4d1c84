using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the start command (the example host) in its own process, fed the given commands.</summary>
public static class Game
{
    public static string Run(params string[] commands)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(info);
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        process.BeginErrorReadLine();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>The lines printed after the last command that starts with the given text.</summary>
    public static string After(string output, string command)
    {
        int start = output.LastIndexOf("> " + command, StringComparison.Ordinal);
        Assert.True(start >= 0, "no output for " + command + ":\n" + output);
        int end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
        return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
    }
}

/// <summary>A fresh engine for each library test.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        PlayerLoop.Reset();
        UnityEngine.Random.InitState(1);
    }

    protected static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++) PlayerLoop.Frame(deltaTime);
    }

    public void Dispose() => PlayerLoop.Reset();
}
