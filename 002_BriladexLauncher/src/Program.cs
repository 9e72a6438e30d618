/*
 * Starts an executable kept in a subfolder beside this program, shows an error box on failure, and
 * exits without waiting for it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BriladexLauncher;

internal static class Program
{
    [STAThread]
    private static int Main()
    {
        // Paths come from the program's own directory, not the current directory, so launching
        // from a shortcut or another folder still finds the subfolder.
        string baseDirectory = AppContext.BaseDirectory;
        string applicationDirectory = Path.Combine(baseDirectory, "Briladex Files");
        string executablePath = Path.Combine(applicationDirectory, "ZenvaZa.exe");

        if (!File.Exists(executablePath))
        {
            MessageBox.Show(
                "ZenvaZa could not find its application files.\n\nPlease extract the complete ZIP archive again and keep ZenvaZa.exe together with the 'Briladex Files' folder.",
                "ZenvaZa — Files Missing",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            // Exit code 2 marks a missing executable, distinct from 1 for a failed start.
            return 2;
        }

        try
        {
            // The working directory is set to the subfolder so the started program resolves its
            // relative files there.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = executablePath,
                WorkingDirectory = applicationDirectory,
                UseShellExecute = false
            };

            Process.Start(startInfo);
            return 0;
        }
        catch (Exception exception)
        {
            MessageBox.Show(
                "ZenvaZa could not be started.\n\n" + exception.Message,
                "ZenvaZa — Launch Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return 1;
        }
    }
}
