/*
 * Runs an external updater end to end through three xUnit facts, each in a fresh temporary folder
 * that xUnit's per-test instance creates in the field initializer and Dispose deletes. A test
 * seeds that folder with License, VRCDirectory.txt and fake game folders made by Folder. Run then
 * starts the program there with scripted answers, and the assertions check printed lines, exit
 * code and files left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VRHustlerUpdate.Tests
{
    // Runs the updater as its user does: stubs/start in a new working folder, the answers on standard input.
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The trailing slash lets paths be built by plain concatenation, as in root + "License".
        /// </summary>
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "/";

        private string Run(string input, out int exitCode)
        {
            // Four levels up from the test output folder leads to stubs/start, so this depends on
            // the build output layout.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/start"));
            info.WorkingDirectory = root;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(input);
                // Closing input ends the scripted answers, so further reads by the program hit end
                // of stream instead of blocking.
                p.StandardInput.Close();
                // Output is read to the end before WaitForExit, since waiting first could deadlock
                // once the pipe buffer fills.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                exitCode = p.ExitCode;
                return output;
            }
        }

        private string Folder(string name, params string[] files)
        {
            string folder = Directory.CreateDirectory(root + name).FullName + "/";
            foreach (string file in files)
                File.WriteAllText(folder + file, "");
            return folder;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void WithoutLicenseOpensAccountPage()
        {
            string output = Run("", out int exitCode);

            Assert.Contains("[Updater] File license not found.", output);
            Assert.Contains("[browser] http://127.0.0.1:8765/account", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void AsksForGameFolderUntilBothFilesAreThere()
        {
            File.WriteAllText(root + "License", "licence-text");
            File.WriteAllText(root + "VRCDirectory.txt", Folder("old", "VRChat.exe"));
            string good = Folder("good", "VRChat.exe", "start_protected_game.exe");
            // The first answer's folder lacks VRChat.exe; the second gives a full folder with the
            // file name appended.
            string output = Run(Folder("other", "start_protected_game.exe") + "\n" + good + "VRChat.exe\n", out _);

            // Splitting into three pieces means the prompt was printed exactly twice.
            Assert.Equal(3, output.Split(new[] { "Move here VRChat.exe: " }, StringSplitOptions.None).Length);
            Assert.Contains("VRChat Directory: " + good, output);
            // The stored directory drops the appended VRChat.exe.
            Assert.Equal(good, File.ReadAllText(root + "VRCDirectory.txt"));
            Assert.Equal("licence-text", File.ReadAllText(good + "License"));
        }

        [Fact]
        public void UpdateIsRefusedByPortal()
        {
            File.WriteAllText(root + "License", "licence-text");
            string good = Folder("good", "VRChat.exe", "start_protected_game.exe");
            File.WriteAllText(root + "VRCDirectory.txt", good);
            string output = Run("", out _);

            Assert.DoesNotContain("Move here VRChat.exe", output);
            Assert.Contains("(403) Licence refused", output);
            // The license is copied into the game folder even though the portal refuses.
            Assert.Equal("licence-text", File.ReadAllText(good + "License"));
        }
    }
}
