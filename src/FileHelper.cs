using System.IO;
using System.Linq;

/// <summary>
/// File scanning and saving shared by the model library, the import wizard and the music browser.
/// </summary>
public static class FileHelper
{
    /// <summary>
    /// Files of rootDir matching each wildcard pattern in turn. renameStrings pairs with the patterns
    /// by index (null means no renames); a missing folder gives an empty array.
    /// </summary>
    public static string[] ScanAllowedFile(string rootDir, string[] allowedStrings, string[] renameStrings, SearchOption opt = SearchOption.AllDirectories)
    {
        if (string.IsNullOrEmpty(rootDir) || !Directory.Exists(rootDir) || allowedStrings == null)
            return new string[0];

        string[] foundFiles = new string[] { };
        for (var i = 0; i < allowedStrings.Length; i++)
        {
            var str = allowedStrings[i];
            if (string.IsNullOrEmpty(str))
            {
                continue;
            }
            string[] files = Directory.GetFiles(rootDir, str, opt);
            // renameStrings pairs with allowedStrings by index; missing or empty entries skip the
            // rename.
            if (renameStrings != null && renameStrings.Length > i && !string.IsNullOrEmpty(renameStrings[i]))
            {
                files = Rename(files, allowedStrings[i], renameStrings[i]);
            }
            foundFiles = foundFiles.Concat(files).ToArray();
        }

        return foundFiles;
    }

    /// <summary>
    /// The wildcards are stripped from both patterns. For example "*.atlas.prefab" → "*.atlas"
    /// replaces ".atlas.prefab" with ".atlas" in the file name.
    /// </summary>
    private static string[] Rename(string[] foundFiles, string TeZhen, string removedTezhen)
    {
        var target = TeZhen.Replace("*", "");
        var rename = removedTezhen.Replace("*", "");

        for (int i = 0; i < foundFiles.Length; i++)
        {
            var path = foundFiles[i];
            var name = Path.GetFileName(path).Replace(target, rename);

            var newPath = Path.Combine(Path.GetDirectoryName(path), name);
            var name0 = Path.GetFileNameWithoutExtension(newPath);
            var extension = Path.GetExtension(newPath);
            int fileIndex = 1;
            // Clashes get "_#n" appended before the extension, so no existing file is overwritten.
            while (File.Exists(newPath))
            {
                name = $"{name0}_#{fileIndex}{extension}";
                newPath = Path.Combine(Path.GetDirectoryName(path), name);
                fileIndex++;
            }

            File.Move(path, newPath);
            // The array is updated in place so later steps see the renamed paths.
            foundFiles[i] = newPath;
        }

        return foundFiles;
    }

    /// <summary>
    /// Writes UTF-8 text, replacing an existing file (FileUtil.SaveFile with the arguments the other
    /// way round).
    /// </summary>
    public static void SaveFile(string path, string text)
    {
        FileUtil.SaveFile(text, path, true);
    }
}
