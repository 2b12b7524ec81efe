using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Shared set-up for the tests: one run folder for the whole test run (FileUtils keeps the paths
/// it first sees), the built output as the data path (it holds Modular/ and Resources/), and a
/// fresh engine for each test.
/// </summary>
static class TestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "gameclient-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

    static TestEnv()
    {
        Directory.CreateDirectory(Root + "/persistent");
        Directory.CreateDirectory(Root + "/StreamingAssets");
        Application.persistentDataPath = Root + "/persistent";
        Application.streamingAssetsPath = Root + "/StreamingAssets";
        Application.dataPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    }

    /// <summary>A fresh engine: every object destroyed, frames run back to back.</summary>
    public static void Fresh()
    {
        EngineLoop.Reset();
        EngineLoop.Paced = false;
    }

    /// <summary>Steps frames until the condition holds; fails the test when it never does.</summary>
    public static void RunUntil(Func<bool> until, int maxFrames = 600)
    {
        if (!EngineLoop.Run(until, maxFrames)) throw new TimeoutException("condition not reached in " + maxFrames + " frames");
    }
}
