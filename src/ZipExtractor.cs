/*
 * Extracts a ZIP file into a folder. Any entry that is itself a .zip is written out, extracted
 * into the folder it landed in and then deleted, so nested archives are unpacked at any depth.
 * Entries whose resolved path falls outside the output folder are skipped.
 */
using System.IO;
using System.IO.Compression;

public class ZipExtractor
{
    /// <summary>
    /// Creates the output folder first, because the recursive pass writes files under it.
    /// </summary>
    public static void ExtractAllZipsFromZip(string zipFilePath, string outputDirectory, string password)
    {
        Directory.CreateDirectory(outputDirectory);

        // 顺序解压ZIP文件
        ExtractZipsRecursively(zipFilePath, outputDirectory, password);
    }

    // 递归解压ZIP文件
    static void ExtractZipsRecursively(string zipFilePath, string outputDirectory, string password = "")
    {
        // Opens the archive for reading only; each nested archive is fully handled in a deeper
        // call before the next entry of this one.
        using (FileStream zipFS = new FileStream(zipFilePath, FileMode.Open))
        using (ZipArchive archive = new ZipArchive(zipFS, ZipArchiveMode.Read))
        {
            // 遍历ZIP文件中的所有条目
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Resolving the combined path and requiring the output folder as its prefix skips
                // entries such as ../x that would land outside it.
                if (!IsInsideDirectory(Path.Combine(outputDirectory, entry.FullName), outputDirectory))
                {
                    continue;
                }

                // 如果条目是ZIP文件，解压它并继续解压
                if (entry.FullName.EndsWith(".zip", System.StringComparison.OrdinalIgnoreCase))
                {
                    // 临时存储嵌套的ZIP文件
                    string nestedZipPath = Path.Combine(outputDirectory, entry.FullName);
                    // The nested archive is unpacked beside itself, e.g. a/b.zip under out
                    // extracts into out/a rather than into a folder named after the archive.
                    string nestedZipDir = Path.GetDirectoryName(nestedZipPath);
                    Directory.CreateDirectory(nestedZipDir);

                    using (FileStream extractedFS = new FileStream(nestedZipPath, FileMode.Create))
                    {
                        entry.Open().CopyTo(extractedFS);
                    }
                    if (!string.IsNullOrEmpty(password))
                    {
                        ExtractZipWithPassword(nestedZipPath, nestedZipDir, password);
                    }

                    // 递归解压嵌套的ZIP文件
                    ExtractZipsRecursively(nestedZipPath, nestedZipDir, password);

                    // 删除临时ZIP文件
                    File.Delete(nestedZipPath);
                }
                else
                {
                    // 如果条目不是ZIP文件，解压缩它
                    string extractedFilePath = Path.Combine(outputDirectory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(extractedFilePath));
                    // Directory entries have an empty Name; their folder was created above, so no
                    // file is written.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        continue;
                    }
                    using (FileStream extractedFS = File.Create(extractedFilePath))
                    {
                        entry.Open().CopyTo(extractedFS);
                    }
                }
            }
        }
    }

    static bool IsInsideDirectory(string path, string directory)
    {
        // The trailing separator keeps a sibling folder such as out2 from matching out, and the
        // comparison ignores case.
        string fullDirectory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullDirectory, System.StringComparison.OrdinalIgnoreCase);
    }

    static void ExtractZipWithPassword(string zipFilePath, string outputDirectory, string password)
    {
        // ZipArchive不支持密码，必须使用第三方库如SharpCompress
        // 见: https://github.com/adamhathcock/sharpcompress
    }
}
