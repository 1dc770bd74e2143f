using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The stand-in is one global world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh world per test, with the logs that the scripts write.</summary>
public abstract class WorldTest : IDisposable
{
    protected readonly List<string> Logs = new List<string>();

    protected WorldTest()
    {
        Host.Reset();
        Application.logMessageReceived += Record;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Record;
        Host.Reset();
    }

    void Record(string message, string stackTrace, LogType type) => Logs.Add(message);
}
