/*
 * Runs automatically at startup through RuntimeInitializeOnLoadMethod. It empties the shared log
 * if the log is too large, then appends a session header with the version, memory and CPU details.
 * It also subscribes a footer writer to Application.quitting.
 */
using System;
using System.IO;
using UnityEngine;

internal class LogInitializer
{
    [RuntimeInitializeOnLoadMethod]
    private static void InitializeLogData()
    {
        // Clearing runs before the header is written, so a truncation never erases the new
        // session's header.
        LogCreator.ClearLogIfNecessary();

        LogSystemInfo();

        Application.quitting += LogCloseInfo;
    }

    private static void LogSystemInfo()
    {
        var writer = new StreamWriter(LogCreator.LogPath, true);
        writer.WriteLine("--NEW PLAY SESSION--");
        writer.WriteLine("Version: " + Application.version);
        writer.WriteLine("Total Memory: " + SystemInfo.systemMemorySize.ToString());
        // The managed heap size is floored to whole megabytes by integer division.
        writer.WriteLine("GC Memory: " + (GC.GetTotalMemory(false) / 1024 / 1024).ToString());
        writer.WriteLine("CPU: " + SystemInfo.processorType + "\nThreads: " + SystemInfo.processorCount.ToString() + "\nFreq: " + SystemInfo.processorFrequency.ToString());
        writer.Close();
    }

    private static void LogCloseInfo()
    {
        var writer = new StreamWriter(LogCreator.LogPath, true);
        writer.WriteLine("GC Memory: " + (GC.GetTotalMemory(false) / 1024 / 1024).ToString());
        writer.WriteLine("--CLOSED--");
        writer.Close();
    }
}
