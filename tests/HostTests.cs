/*
 * Drives the console host with typed commands, as a person at a terminal would, and checks its
 * printed log. The menu click loads the maze, and look prints the map rows and each object with
 * its letter. A one-second hold of d moves the player and plays footsteps, and quit stops the
 * host.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Drateto.Example;
using Xunit;

namespace Drateto.Tests
{
    public class HostTests
    {
        [Fact]
        public void TheConsoleHostPlaysFromTheMenuIntoTheMazeAndShowsIt()
        {
            var output = new StringWriter();
            var host = new ConsoleHost(output, Path.Combine(Path.GetTempPath(), "drateto-tests", Guid.NewGuid() + ".prefs"));

            foreach (string command in new[] { "click PlayButton", "wait 0.2", "look", "hold d 1", "look", "quit" })
            {
                host.Execute(command);
            }

            string printed = output.ToString();
            // The bracketed time is padded to a fixed width, and 0.1x seconds here means the scene
            // loaded within the 0.1 to 0.2 s after the click.
            Assert.Matches(@"\[   0\.1\d\] scene SampleScene loaded", printed);
            Assert.Contains("#P..........#...#....R#", printed);
            foreach (string shown in new[] { "R Relic_1", "A Altar_4", "L LootCrate_5", "S Shadow_2", "E Exit (47.5, 11.5)", "text RelicCounter: РЕЛИКВИИ: 0/4" })
            {
                Assert.Contains(shown, printed);
            }

            // Index 1 picks the second look, the one printed after hold d 1; only its x coordinate
            // is checked.
            Assert.Matches(@"P Player \((5\.[89]|6\.0),", Regex.Matches(printed, @"P Player \(\S+")[1].Value);
            Assert.Contains("sound footstep", printed);
            Assert.EndsWith("] quit" + output.NewLine, printed);
            Assert.False(host.IsRunning);
        }
    }
}
