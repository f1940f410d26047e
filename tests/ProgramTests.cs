/*
 * Runs the built Program.dll end to end, each test in a fresh temporary folder: it optionally
 * copies the sample config in, starts the program, waits for text in the captured output, types
 * keys and reads the config back as XML to check three settings. Some tests first launch the
 * AC_GUIMain executable from stubs so the program finds that software running, and kill it partway
 * or at the end. Dispose kills any program left running and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace HideTaskBar.Tests
{
    // Runs the built Program.dll as a user does, under a pseudo-terminal (util-linux's script), since
    // Console.ReadKey needs one. Every test stays in this class, so none runs beside another while the
    // stand-in process is up.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Backspace is sent as DEL (0x7f), the byte a terminal sends for that key.
        /// </summary>
        const string Backspace = "\x7f", Enter = "\r", Prompt = "before installing!";
        static readonly string Root = FindRoot();
        static readonly string Sample = Path.Combine(Root, "stubs", "AC_GUIMain.exe.config");
        // The Windows path in Program.cs, which .NET on Linux takes as one file name.
        static readonly string ConfigName = Regex.Match(File.ReadAllText(Path.Combine(Root, "src", "Program.cs")), @"C:\\[^""]*").Value;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly StringBuilder output = new StringBuilder();
        Process program;

        string ConfigPath => Path.Combine(folder, ConfigName);

        /// <summary>
        /// Walks up from the output folder to the first ancestor holding stubs; with none, dir
        /// reaches null and Path.Combine throws.
        /// </summary>
        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        void Start(bool withConfig = true)
        {
            if (withConfig)
            {
                File.Copy(Sample, ConfigPath);
            }
            // script -q stays quiet, -e passes on the child's exit code and -c runs the command;
            // /dev/null discards the typescript. The working directory makes ConfigName resolve
            // inside folder.
            var info = new ProcessStartInfo("script", new[] { "-qec", $"dotnet '{Path.Combine(AppContext.BaseDirectory, "Program.dll")}'", "/dev/null" })
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            program = Process.Start(info);
            // Output lines arrive on another thread while Output() reads, hence the lock.
            program.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            program.BeginOutputReadLine();
        }

        static Process StartStandIn() => Process.Start(Path.Combine(Root, "stubs", "AC_GUIMain"));

        static void End(Process standIn)
        {
            standIn.Kill();
            standIn.WaitForExit();
        }

        void WaitFor(string text, int times = 1)
        {
            var clock = Stopwatch.StartNew();
            string seen;
            // Counts non-overlapping matches, so times 2 waits for the text to appear twice; gives
            // up after 30 seconds, showing what was seen.
            while (Regex.Matches(seen = Output(), Regex.Escape(text)).Count < times)
            {
                Assert.True(clock.Elapsed.TotalSeconds < 30, $"no \"{text}\" x{times} in:\n{seen}");
                Thread.Sleep(50);
            }
            // Lets ReadKey take the terminal out of line mode, where a Backspace would only erase.
            Thread.Sleep(300);
        }

        string Output()
        {
            lock (output) return output.ToString();
        }

        void Press(string key)
        {
            // Checking for exit first makes a dead program fail with its output, not a broken
            // pipe.
            Assert.False(program.HasExited, Output());
            program.StandardInput.Write(key);
            program.StandardInput.Flush();
        }

        void AssertEnded() => Assert.True(program.WaitForExit(30000), Output());

        string Setting(string name)
        {
            var doc = new XmlDocument();
            doc.Load(ConfigPath);
            // A missing setting gives a null node and a NullReferenceException.
            return doc.SelectSingleNode($"//setting[@name='{name}']/value").InnerText;
        }

        void AssertSwitched()
        {
            Assert.Equal("False", Setting("PreventResize"));
            Assert.Equal("False", Setting("HideTaskBar"));
            Assert.Equal("True", Setting("ShowStatusBar"));
        }

        public void Dispose()
        {
            if (program != null && !program.HasExited)
            {
                // Kill(true) takes the whole tree, including dotnet started by script.
                program.Kill(true);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NoSoftwareRunning_SwitchesSettingsAndEndsOnBackspace()
        {
            Start();
            WaitFor("Installation completed.");
            AssertSwitched();
            Press(Backspace);
            WaitFor("Exiting installation...");
            AssertEnded();
        }

        [Fact]
        public void CommentInSettingsSection_SettingsStillSwitched()
        {
            // Puts a comment before every setting element.
            File.WriteAllText(ConfigPath, File.ReadAllText(Sample).Replace("<setting ", "<!-- a comment -->\n<setting "));
            Start(withConfig: false);
            WaitFor("Installation completed.");
            AssertSwitched();
        }

        [Fact]
        public void SoftwareRunning_BackspaceQuitsAndLeavesConfigUnchanged()
        {
            Process standIn = StartStandIn();
            try
            {
                Start();
                WaitFor(Prompt);
                Press(Backspace);
                WaitFor("Exiting installation...");
                AssertEnded();
            }
            finally
            {
                End(standIn);
            }
            // A byte comparison shows the file was not even rewritten.
            Assert.Equal(File.ReadAllBytes(Sample), File.ReadAllBytes(ConfigPath));
        }

        [Fact]
        public void SoftwareRunning_EnterRetriesUntilItIsEnded()
        {
            Process standIn = StartStandIn();
            try
            {
                Start();
                WaitFor(Prompt);
                Press(Enter);
                // Enter retries, and the prompt returns while the software still runs.
                WaitFor(Prompt, 2);
            }
            finally
            {
                End(standIn);
            }
            // With the software ended, the next Enter lets installation go on.
            Press(Enter);
            WaitFor("Installation completed.");
            AssertSwitched();
        }

        [Fact]
        public void NoConfigFile_PrintsErrorAndEndsOnKey()
        {
            Start(withConfig: false);
            // The start of .NET's message for a missing file.
            WaitFor("Could not find file");
            Press(Enter);
            AssertEnded();
        }
    }
}
