/*
 * Wraps a read-only ZipArchive, opened from a file path or taken as an existing archive. It can
 * list entry names, read an entry into a byte array, extract one entry to disk and open an entry
 * as another archive. Dispose releases the archive and the file stream it opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.IO.Compression;
using System.Linq;

public class ZipReader : IDisposable
{
    private FileStream _fileStream;
    public ZipArchive _zipArchive;
    private List<string> fileList = new List<string>();

    /// <summary>
    /// A non-empty path takes priority and the zip argument is then ignored; FileShare.Read lets
    /// other readers open the same file meanwhile.
    /// </summary>
    public ZipReader(string filePath,ZipArchive zip = null)
    {
        if (!string.IsNullOrEmpty(filePath))
        {
            _fileStream = new FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
            _zipArchive = new ZipArchive(_fileStream, ZipArchiveMode.Read);
        }
        else
        {
            if(zip != null)
            {
                _zipArchive = zip;
            }
        }
    }

    // 加载内部的ZIP文件
    public ZipArchive GetInnerZip(string innerZipFileName)
    {
        var entry = _zipArchive.GetEntry(innerZipFileName);
        if (entry != null)
        {
            using (Stream stream = entry.Open())
            {
                return new ZipArchive(stream, ZipArchiveMode.Read);

            }

        }
        else
        {
            Debug.Log("文件未找到: " + innerZipFileName);
        }

        return null;
    }

    /// <summary>
    /// Reuses one list, so a list returned earlier is cleared and refilled by the next call.
    /// </summary>
    public List<string> GetFileNames()
    {
        fileList.Clear();
        foreach (ZipArchiveEntry entry in _zipArchive.Entries)
        {
            fileList.Add(entry.FullName);
        }
        return fileList;
    }

    // 从ZIP中读取文件
    public byte[] ReadFile(string filename)
    {
        ZipArchiveEntry entry = _zipArchive.GetEntry(filename);
        if (entry != null)
        {
            using (Stream stream = entry.Open())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
        else
        {
            Debug.LogError("文件未找到: " + filename);
            return null;
        }
    }

    // 解压缩文件
    public void ExtractFile(string filename, string outputDirectory)
    {
        ZipArchiveEntry entry = _zipArchive.GetEntry(filename);
        if (entry != null)
        {
            string extractedFilePath = Path.Combine(outputDirectory, entry.FullName);
            if (!IsInsideDirectory(extractedFilePath, outputDirectory))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(extractedFilePath));
            using (FileStream extractedFS = File.Create(extractedFilePath))
            {
                entry.Open().CopyTo(extractedFS);
            }
        }
    }

    private static bool IsInsideDirectory(string path, string directory)
    {
        // An empty directory stands for the current folder, so Path.GetFullPath never receives an
        // empty string.
        string baseDirectory = string.IsNullOrEmpty(directory) ? "." : directory;
        string fullDirectory = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Disposes the archive first, then the stream beneath it.
    /// </summary>
    public void Dispose()
    {
        _zipArchive?.Dispose();
        _fileStream?.Dispose();
    }
}
