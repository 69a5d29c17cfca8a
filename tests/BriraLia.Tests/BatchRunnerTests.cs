/*
 * Tests BatchRunner by writing small shell scripts into a temp folder, running them, and checking
 * what they print or write. They cover constructor checks on the target path, passing arguments,
 * reading output line by line in a debugging run, the process id, and wrapping start failures. One
 * test instead runs a launcher executable under mono and polls until the script's output file
 * appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BriraLia;
using Xunit;

namespace BriraLia.Tests
{
    public class BatchRunnerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder name;
        /// WriteScript creates the folder on first use.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Writes a shell script standing in for a batch file; it gets the run bit unless told not to.
        /// </summary>
        private string WriteScript(string name, string body, bool executable = true)
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            if (executable)
            {
                // The permission bit is what lets the script start; the start-failure test skips
                // it on purpose.
                Process.Start("chmod", "755 \"" + path + "\"").WaitForExit();
            }
            return path;
        }

        private static string[] ReadAllOutput(BatchRunner runner)
        {
            var lines = new List<string>();
            // ReadOutput returns null once output is exhausted, which ends the loop.
            for (string line = runner.ReadOutput(); line != null; line = runner.ReadOutput())
            {
                lines.Add(line);
            }
            return lines.ToArray();
        }

        [Fact]
        public void LauncherForwardsOneValueToTheBatchFile()
        {
            // The script writes its argument count and each argument to a .tmp file, then renames
            // it to .out, so the poll below never sees a half-written file.
            string script = WriteScript("copyfiles.bat", "printf '%s\\n' \"$#\" \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.out\"");
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CopyObleDexFilesLauncher.exe");

            // The single argument has outer spaces and escaped inner quotes; the test expects the
            // script to receive exactly one argument, "say x now".
            Process.Start("mono", "\"" + launcher + "\" \"" + script + "\" \" say \\\"x\\\" now \"").WaitForExit(30000);
            // Polls at most 300 times at 100 ms, so about 30 seconds.
            for (int i = 0; i < 300 && !File.Exists(script + ".out"); i++)
            {
                Thread.Sleep(100);
            }

            Assert.Equal(new[] { "1", "say x now" }, File.ReadAllLines(script + ".out"));
        }

        [Fact]
        public void RunWithDebuggingReadsOutputLineByLine()
        {
            var runner = new BatchRunner(WriteScript("pid.bat", "echo $$\necho done"));

            runner.Run(true);

            // $$ is the shell's own pid, so the first line must equal ProcessID.
            Assert.Equal(new[] { runner.ProcessID.ToString(), "done" }, ReadAllOutput(runner));
            Assert.Null(runner.ReadOutput());
        }

        [Fact]
        public void ArgumentsReachTheScriptOneByOneAndNullIsSkipped()
        {
            var runner = new BatchRunner(WriteScript("args.bat", "printf '%s\\n' \"$#\" \"$@\""));
            runner.AddArgument("first one");
            // The null entry is skipped, so the script sees $# as 2.
            runner.AddArguments(new[] { null, "second" });

            runner.Run(true);
            Assert.Equal(new[] { "2", "first one", "second" }, ReadAllOutput(runner));

            // ClearArguments is expected to return 3, one more than the arguments the script
            // received.
            Assert.Equal(3, runner.ClearArguments());
            runner.Run(true);
            Assert.Equal(new[] { "0" }, ReadAllOutput(runner));
        }

        [Fact]
        public void TargetRejectsNullBlankMissingAndNonExecutableFiles()
        {
            Assert.Throws<ArgumentNullException>(() => new BatchRunner(null));
            Assert.Throws<ArgumentException>(() => new BatchRunner("  "));
            Assert.Throws<ArgumentException>(() => new BatchRunner(Path.Combine(_folder, "missing.bat")));
            // The .txt extension is rejected even though the file is executable.
            Assert.Throws<CannotRunFileException>(() => new BatchRunner(WriteScript("notes.txt", "")));

            // The extension check ignores case, so this constructs without throwing.
            new BatchRunner(WriteScript("UPPER.BAT", ""));
        }

        [Fact]
        public void OutputAndProcessIdNeedASuccessfulDebuggingRun()
        {
            var runner = new BatchRunner(WriteScript("quiet.bat", "true"));
            Assert.Throws<InvalidOperationException>(() => runner.ReadOutput());
            Assert.Throws<InvalidOperationException>(() => runner.ProcessID);

            // A run without debugging gives no readable output.
            runner.Run();
            Assert.Throws<InvalidOperationException>(() => runner.ReadOutput());
        }

        [Fact]
        public void RunWrapsAStartFailureInCannotRunFileException()
        {
            // Without the run bit, starting fails; Run must wrap the Win32Exception as the inner
            // exception.
            var runner = new BatchRunner(WriteScript("norun.bat", "true", executable: false));

            var ex = Assert.Throws<CannotRunFileException>(() => runner.Run());

            Assert.IsType<Win32Exception>(ex.InnerException);
        }
    }
}
