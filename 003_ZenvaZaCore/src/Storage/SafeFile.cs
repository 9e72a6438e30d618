/*
 * Writes files through a sibling temporary file that is then moved over the target, so the target
 * holds either its old or its new full content, and checks chosen paths before use.
 * TryValidatePath applies its checks in order and returns the first failure as a readable message.
 */
namespace ZenvaZa.Core.Storage;

public static class SafeFile
{
    public static void WriteAllTextAtomic(string path, string content)
    {
        string fullPath = Path.GetFullPath(path);
        // Creates the parent folder if absent, so a first save into a new directory works.
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

        // The temp file sits beside the target, so the move stays on one volume.
        string temp = fullPath + ".tmp";
        // UTF8Encoding(false) writes no byte-order mark.
        File.WriteAllText(temp, content, new System.Text.UTF8Encoding(false));
        File.Move(temp, fullPath, overwrite: true);
    }

    public static void WriteAllBytesAtomic(string path, byte[] content, bool overwrite = true)
    {
        string fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);

        string temp = fullPath + ".tmp";
        File.WriteAllBytes(temp, content);
        try
        {
            // With overwrite false, an existing target makes Move throw, and the temp file is
            // removed before rethrowing.
            File.Move(temp, fullPath, overwrite);
        }
        catch
        {
            try
            {
                File.Delete(temp);
            }
            catch (IOException)
            {
            }

            // Rethrows the original move failure; an IOException from deleting the temp file is
            // swallowed.
            throw;
        }
    }

    public static bool TryValidatePath(string path, string[] allowedExtensions, bool mustExist,
        out string fullPath, out string error)
    {
        fullPath = string.Empty;
        error = string.Empty;

        if (string.IsNullOrWhiteSpace(path))
        {
            error = "No file was chosen.";
            return false;
        }

        try
        {
            // Relative paths are refused, so the result never depends on the current directory.
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathFullyQualified(path))
            {
                error = "The path is not valid.";
                return false;
            }

            string candidate = Path.GetFullPath(path);
            string? name = Path.GetFileName(candidate);
            // A path ending in a separator has an empty file name and is rejected here.
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                error = "The file name is not valid.";
                return false;
            }

            string extension = Path.GetExtension(candidate);
            // Path.GetExtension keeps the leading dot, so allowed entries need it too; for a file
            // named shot.PNG the extension ".PNG" matches ".png".
            if (!allowedExtensions.Any(a => string.Equals(a, extension, StringComparison.OrdinalIgnoreCase)))
            {
                error = "Only " + string.Join(" / ", allowedExtensions) + " files are supported.";
                return false;
            }

            string? directory = Path.GetDirectoryName(candidate);
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                error = "The folder does not exist.";
                return false;
            }

            // The folder must exist in every case; the file itself only when mustExist is set.
            if (mustExist && !File.Exists(candidate))
            {
                error = "The file does not exist.";
                return false;
            }

            fullPath = candidate;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            error = "The path is not valid.";
            return false;
        }
    }
}
