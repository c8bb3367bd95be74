/*
 * Each test calls Run, which starts the program with a scripted command sequence and returns the
 * rows of the semafor.csv file it leaves behind, while the captured console text is kept in the
 * static field screen. Assertions on screen are only valid after Run has returned, and because the
 * redirection is process-wide, the tests assume they do not run in parallel.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DranoTra.Tests
{
    // Runs the program's own Main with the menu commands on standard input, in an empty folder.
    public class ProgramTests
    {
        private static string screen;

        private static string[] Run(string commands)
        {
            // A fresh temporary folder for each run keeps a semafor.csv from an earlier test from
            // being read.
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
            var output = new StringWriter();
            Console.SetIn(new StringReader(commands));
            Console.SetOut(output);
            Assembly.Load("DranoTra").EntryPoint.Invoke(null, new object[] { new string[0] });
            screen = output.ToString();
            // Main returns once the scripted input runs out, because ReadLine then gives null and
            // the menu exits.
            return File.ReadAllLines("semafor.csv");
        }

        [Fact]
        public void RunWritesEveryChangeUntilTheEndingTime()
        {
            string[] rows = Run("run\nexit\n");
            Assert.Equal(new[] { "Time [s], Stanje semafora", "0,CRVENO", "15,CRVENO_ZUTO", "20,ZELENO", "35,ZUTO", "40,CRVENO" }, rows[..6]);
            // 101 rows are the header plus 100 state changes, all before the ending time.
            Assert.Equal(101, rows.Length);
            Assert.Equal("995,ZUTO", rows[^1]);
        }

        [Fact]
        public void StepTakesOneTransitionAndUnknownCommandsAreReported()
        {
            string[] rows = Run("step\nstpe\nstep\nstep\n");
            Assert.Contains("Stanje semafora: CRVENO\n", screen.Replace("\r", ""));
            Assert.Contains("Stanje semafora: CRVENO_ZUTO", screen);
            Assert.Contains("stpe", screen);
            Assert.Equal(new[] { "Time [s], Stanje semafora", "0,CRVENO" }, rows);
        }

        [Fact]
        public void PressInGreenShortensOnlyThatGreen()
        {
            string[] rows = Run("step\nstep\nstep\nstep\nstep\nstep\nstep\nstep\ni\n\nrun\n");
            // In the first test this green lasts from 20 to 35. Here the press ends it at 25, and
            // the next green runs its full 15 seconds, from 50 to 65.
            Assert.Equal(new[] { "20,ZELENO", "25,ZUTO", "30,CRVENO", "45,CRVENO_ZUTO", "50,ZELENO", "65,ZUTO" }, rows[3..9]);
        }

        [Fact]
        public void PressesInRedOrAtTheStartOfGreenDoNotCount()
        {
            string[] rows = Run("step\nstep\ni\n\nstep\nstep\nstep\nstep\ni\n\nrun\n");
            // Despite both presses, green still lasts its full 15 seconds, from 20 to 35.
            Assert.Equal(new[] { "20,ZELENO", "35,ZUTO" }, rows[3..5]);
        }
    }
}
