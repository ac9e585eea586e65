/*
 * Appends timestamped lines to Log.txt under Application.persistentDataPath. Every call opens and
 * closes its own StreamWriter, so each line is written out to the file before the call returns.
 * The Unity variants also forward the text to the matching Debug log method. ClearLogIfNecessary
 * empties the file once it grows past the size limit.
 */
using System;
using System.IO;
using UnityEngine;

public static class LogCreator
{
    private const uint MAX_SIZE = 5; //В MB 
    public static readonly string LogPath = Application.persistentDataPath + "/Log.txt"; //Где сохраняются логи

    public static void Log(string value)
    {
        StreamWriter writer = new StreamWriter(LogPath, true);
        writer.Write("[" + DateTime.Now.ToString() + "]  " + value + "\n");
        writer.Close();
    }

    public static void UnityLog(string value)
    {
        StreamWriter writer = new StreamWriter(LogPath, true);
        writer.Write("[" + DateTime.Now.ToString() + "]  " + value + "\n");
        writer.Close();
        Debug.Log(value);
    }
    public static void UnityLogError(string value)
    {
        StreamWriter writer = new StreamWriter(LogPath, true);
        writer.Write("[" + DateTime.Now.ToString() + "]  " + value + "\n");
        writer.Close();
        Debug.LogError(value);
    }
    public static void UnityLogWarning(string value)
    {
        StreamWriter writer = new StreamWriter(LogPath, true);
        writer.Write("[" + DateTime.Now.ToString() + "]  " + value + "\n");
        writer.Close();
        Debug.LogWarning(value);
    }

    public static void ClearLogIfNecessary()
    {
       
       FileInfo fileInfo = new FileInfo(LogPath);
        // Integer division floors the size to whole megabytes, so truncation starts at 6 MB: a 5.9
        // MB file floors to 5, which is not greater than 5.
        if (fileInfo.Exists && fileInfo.Length / 1024 / 1024 > MAX_SIZE)
        {
            // Opening with append set to false overwrites the file, leaving it empty.
            StreamWriter writer = new StreamWriter(LogPath, false);
            writer.Write(string.Empty);
            writer.Close();
        }
    }
}
