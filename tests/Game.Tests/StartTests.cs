/*
 * Sets ten frames, runs the program with no arguments, then checks that its log has a new-session
 * header and ends with a closing line.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWritesSessionHeaderAndClosingLine()
        {
            Program.FramesToRun = 10;
            Program.Run(new string[0]);
            var log = File.ReadAllText(LogCreator.LogPath);
            Assert.Contains("--NEW PLAY SESSION--", log);
            // TrimEnd removes any trailing whitespace or newline after the last line, so EndsWith
            // can match.
            Assert.EndsWith("--CLOSED--", log.TrimEnd());
        }
    }
}
