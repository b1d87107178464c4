/*
 * Console updater that reads a license key from a local file, finds the VRChat folder (from a
 * saved text file or by asking the user), copies the key into that folder, then asks the portal
 * for an update list and downloads each listed file into place. License and VRCDirectory cache
 * their values in static fields. Errors pause for a keypress so the output stays readable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace VRHustlerUpdate
{
    public class Updater
    {
        private static string __license;
        private static string __VRCDirectory;
        /// <summary>
        /// The UPDATES_PORTAL environment variable, when set, replaces the default base URL.
        /// </summary>
        private static string __portal = Environment.GetEnvironmentVariable("UPDATES_PORTAL") ?? "https://www.updates-portal.example";

        private static void Main()
        {
            if (string.IsNullOrEmpty(License))
            {
                Print("[Updater]", "File license not found.");
                Process.Start(__portal + "/account");
                Console.ReadKey();
            }
            else
            {
                // The getter prompts the user on each pass while validation clears the folder, so
                // this loop repeats until a folder holding both executables is given.
                while (string.IsNullOrEmpty(VRCDirectory))
                { }
                Print("[Updater]", "VRChat Directory: " + VRCDirectory);
                File.WriteAllText(VRCDirectory + "License", License);

                using (WebClient c = new WebClient())
                {
                    c.BaseAddress = __portal;
                    try
                    {
                        bool downloadFailed = false;
                        // The reply holds one entry per line, "fileId targetPath"; a line that
                        // does not split into exactly two space-separated parts is skipped.
                        string[] updateUrls = c.DownloadString("/api/" + License + "/update").Split('\n');
                        foreach (string updateUrl in updateUrls)
                        {
                            string[] updateShit = updateUrl.Split(' ');
                            if (updateShit.Length != 2)
                            { continue; }

                            try
                            {
                                using (WebClient cs = new WebClient())
                                {
                                    cs.BaseAddress = __portal;
                                    // The %VRChat%/ prefix becomes the install folder, e.g.
                                    // "%VRChat%/Mods/a.dll" turns into VRCDirectory +
                                    // "Mods/a.dll", so the folder string must end with a
                                    // separator.
                                    cs.DownloadFile("/api/" + License + "/file/" + updateShit[0], updateShit[1].Replace("%VRChat%/", VRCDirectory));
                                    Print("[Update]", "Args: " + updateShit[0] + " " + updateShit[1]);
                                }
                            }
                            catch (Exception f)
                            {
                                Print("[Update]", $"Args: {updateShit[0]} {updateShit[1]}\nException: {f}");
                                // A failed file does not stop the remaining downloads; the flag
                                // only adds a pause at the end.
                                downloadFailed = true;
                            }
                        }

                        if (downloadFailed)
                            Console.ReadKey();
                    }
                    catch (Exception ex)
                    {
                        Print("[Update]", $"Exception: {ex}");
                        Console.ReadKey();
                    }
                }
            }
        }

        internal static string License
        {
            get
            {
                // An empty cache triggers a fresh read each call, and an unreadable file leaves
                // null, which Main treats as no license.
                if (string.IsNullOrEmpty(__license))
                {
                    try
                    {
                        __license = File.ReadAllText("License");
                    }
                    catch
                    { }
                }
                return __license;
            }
        }

        internal static string VRCDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(__VRCDirectory))
                {
                    try
                    {
                        __VRCDirectory = File.ReadAllText("VRCDirectory.txt");
                    }
                    catch { __VRCDirectory = null; }
                }
                if (string.IsNullOrEmpty(__VRCDirectory))
                {
                    Console.Write("Move here VRChat.exe: ");
                    __VRCDirectory = Console.ReadLine();
                    // A dragged-in VRChat.exe arrives as a quoted full path; stripping the file
                    // name and quotes leaves the folder with its trailing separator.
                    __VRCDirectory = __VRCDirectory.Replace("VRChat.exe", "").Trim('\"');
                    File.WriteAllText("VRCDirectory.txt", __VRCDirectory);
                }

                // A folder missing either executable is discarded and the saved file deleted, so
                // the next call prompts again.
                if (!File.Exists(__VRCDirectory + "VRChat.exe"))
                    __VRCDirectory = null;
                if (!File.Exists(__VRCDirectory + "start_protected_game.exe"))
                    __VRCDirectory = null;
                if (__VRCDirectory == null)
                    File.Delete("VRCDirectory.txt");

                return __VRCDirectory;
            }
        }

        private static void Print(string prefix, string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Write(prefix + ' ');
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine(message);
        }
    }
}
