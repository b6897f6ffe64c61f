using UnityEngine;

/// <summary>File helpers of the model code: sound bytes to a clip, and the parts of a path.</summary>
public static class FileManager
{
    static readonly char[] separators = { '/', '\\' };

    /// <summary>WAV, MP3 or OGG bytes to a clip; null for null or for bytes that do not decode.</summary>
    public static AudioClip LoadASoundFromByte(byte[] bytes)
    {
        if (bytes == null) return null;
        return AudioClipDecoder.Decode(bytes, "");
    }

    /// <summary>The part after the last '/' or '\' (both: the paths may come from Windows).</summary>
    public static string getFilename(string path)
    {
        if (path == null) return null;
        return path.Substring(path.LastIndexOfAny(separators) + 1);
    }

    /// <summary>The part before the last '/' or '\'; "" when there is none.</summary>
    public static string getDirName(string path)
    {
        if (path == null) return null;
        int i = path.LastIndexOfAny(separators);
        return i < 0 ? "" : path.Substring(0, i);
    }
}
