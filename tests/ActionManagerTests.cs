using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CoreLib.Tests
{
    /// <summary>
    /// Launches the stand-in game, built beside the tests, from the tests' folder as a launcher
    /// runs from the game's folder; the stand-in logs its working folder and arguments.
    /// </summary>
    public class ActionManagerTests
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        static readonly string GameLog = Path.Combine(Folder, "game.log");

        public ActionManagerTests()
        {
            Environment.CurrentDirectory = Folder;
            File.Delete(GameLog);
            ActionManager.Init();
            ActionManager.SetArguments(new[] { "-a", "-b" });
        }

        /// <summary>
        /// Waits for the stand-in's log line and returns its working folder and arguments.
        /// </summary>
        static string[] GameLogLine()
        {
            for (int wait = 0; wait < 300 && !(File.Exists(GameLog) && File.ReadAllText(GameLog).EndsWith(Environment.NewLine)); wait++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(GameLog).TrimEnd().Split('\t');
        }

        [Fact]
        public void GameLaunchPassesLauncherArgumentsAndLanguage()
        {
            // The test host's folder is Application.StartupPath here, so the example, built
            // beside the tests, is the launcher whose folder holds the game.
            ProcessStartInfo launcher = new ProcessStartInfo(Path.Combine(Folder, "example.exe"), "-a -b");
            launcher.UseShellExecute = false;
            launcher.WorkingDirectory = Folder;
            Process.Start(launcher).WaitForExit();

            Assert.Equal(new[] { Folder, "-a", "-b", "--language", "english" }, GameLogLine());
        }

        [Fact]
        public void GameLaunchWithModsShowsTheListThenStartsTheSelectedMod()
        {
            bool listShown = false;
            ActionManager.ModsPresent = true;
            ActionManager.ModListVisible = false;
            ActionManager.ModTrigger = delegate { listShown = true; };
            ActionManager.SelectedMod = new ModEntry("Mod", "Mod", "1", "", "", "mods/mine", "mine.cfg", "english", Path.Combine(Folder, "medieval2.exe"));
            ActionManager.RegisterControl("play", "launchExecutable", "Application=gameExe; Arguments=launcherArgs; PostLaunch=exitLauncher");

            // From a folder without the game, a start of it would throw.
            Environment.CurrentDirectory = TempFolder.New();
            ActionManager.Trigger("play");
            Assert.True(listShown);

            ActionManager.ModListVisible = true;
            ActionManager.Trigger("play");
            Assert.Equal(new[] { Application.StartupPath, "@mods/mine/mine.cfg", "-a", "-b", "--features.mod=mods/mine" }, GameLogLine());
        }

        [Fact]
        public void UnknownControlsAndApplicationsStartNothing()
        {
            ActionManager.RegisterControl("other", "launchExecutable", "Application=elsewhere.exe");
            // From a folder without the program, a start of it would throw.
            Environment.CurrentDirectory = TempFolder.New();
            ActionManager.Trigger("other");
            ActionManager.Trigger("missing");
        }
    }
}
