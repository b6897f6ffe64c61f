using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Linq;
using System.IO;
using UnityEngine;
using System;

public class MusicLoader : MonoSingleton<MusicLoader>
{
    public string filePath;
    public List<AudioClip> audioClipList;
    public Dictionary<string, AudioClip> audioClipDict = new Dictionary<string, AudioClip>();
    private static bool loading = false;
    public Action OnMusicFileLoaded;
    public AudioClip loadedAudioClip;
    public int loadedAudioPrior;
    private Coroutine musicLoad;
    public void LoadMusic(string filePath,string name = "",int prior = 0)
    {
        // Cleared first, so after a failed load loadedAudioClip is null. A failure (file not found
        // or request error) never raises the callback.
        loadedAudioClip = null;
        loadedAudioPrior = prior;
        // A null path raises the callback at once with no clip, so listeners still hear back.
        if (filePath == null)
        {
            OnMusicFileLoaded?.Invoke();
            return;
        }
        // Only one single-file load runs at a time; the load that gets stopped never raises its
        // callback.
        if (musicLoad != null) StopCoroutine(musicLoad);
        musicLoad = StartCoroutine(LoadAudios1(filePath, name));
    }
    public IEnumerator LoadAudios1(string file, string name = "")
    {
        if (!File.Exists(file))
        {
            // May return null; File.Exists(null) is false, so the next line ends the coroutine.
            file = FindSameNameFileWithoutExtention(file);
        }
        if (!File.Exists(file)) { yield break; }
        var headerExtension = IsNamecorrect(file);
        var extension = Path.GetExtension(file);
        // Case-sensitive: a WAV-headered "song.WAV" gives ".wav" != ".WAV" and is renamed
        // "song.wav". An OGG-headered "song.mp3" becomes "song.ogg".
        if (headerExtension!=extension)
        {
            file = Rename(file, extension, headerExtension);
        }
        if(!file.StartsWith("file://"))
            file = "file://" + file;
        using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(file, AudioType.UNKNOWN))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.ConnectionError ||
                request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(request.error);
            }
            else
            {
                loadedAudioClip = DownloadHandlerAudioClip.GetContent(request);
                // An empty name keeps the name Unity gave the clip.
                if (name != "")
                    loadedAudioClip.name = name;
                OnMusicFileLoaded?.Invoke();
            }
        }
    }
    public IEnumerator LoadAudio(string filePath)
    {
        // Waits one frame, then starts the batch as its own coroutine and ends without waiting for
        // it.
        yield return 0;
        string[] filepaths = new string[] { filePath };
        StartCoroutine(LoadAudios(filepaths));
    }
    public void ResetAudioClipDictionary()
    {
        audioClipDict = new Dictionary<string, AudioClip>();
    }
    public IEnumerator LoadAudios(string[] sourcePaths)
    {
        // Each batch starts a new list, but audioClipDict keeps entries across calls until
        // ResetAudioClipDictionary.
        audioClipList = new List<AudioClip>();
        string[] filepaths = new string[sourcePaths.Length];
        // Works on a copy so that renamed and prefixed paths don't change the caller's array.
        Array.Copy(sourcePaths, filepaths, filepaths.Length);
        for (int i = 0;i<filepaths.Length;i++)
        {
            yield return 0;
            if (!File.Exists(filepaths[i]))
            {
                // With no match the original path is kept; it is still requested and fails with a
                // logged error.
                filepaths[i] = FindSameNameFileWithoutExtention(filepaths[i]) ?? filepaths[i];
            }
            if (File.Exists(filepaths[i]))
            {
                var headerExtension = IsNamecorrect(filepaths[i]);
                var extension = Path.GetExtension(filepaths[i]);
                if (headerExtension != extension)
                {
                    filepaths[i] = Rename(filepaths[i], extension, headerExtension);
                }
                if(!filepaths[i].StartsWith("file://"))
                    filepaths[i] = "file://" + filepaths[i];
            }
        }
        loading = true;
        foreach (string path in filepaths)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.UNKNOWN))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(request.error);
                }
                else
                {
                    AudioClip audioClip = DownloadHandlerAudioClip.GetContent(request);
                    audioClipList.Add(audioClip);
                    // The key comes from the renamed path. For a repeated key the clip still goes
                    // into the list, but the dictionary keeps the first one.
                    if (audioClipDict.ContainsKey(Path.GetFileNameWithoutExtension(path)))
                        continue;
                    audioClipDict.Add(Path.GetFileNameWithoutExtension(path), audioClip);
                }
            }
        }
        loading = false;
    }
    /// <summary>
    /// Searches only the top folder, .wav then .mp3 then .ogg. The first file name containing the
    /// name wins, so "song" also matches "song2.mp3".
    /// </summary>
    static string FindSameNameFileWithoutExtention(string filePath)
    {
        if (string.IsNullOrEmpty(filePath)) return null;
        string directory = Path.GetDirectoryName(filePath);
        string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
        // Directory.GetFiles throws if the folder does not exist.
        string[] filesWav = Directory.GetFiles(directory, "*.wav", SearchOption.TopDirectoryOnly);
        string[] filesMp3 = Directory.GetFiles(directory, "*.mp3", SearchOption.TopDirectoryOnly);
        string[] filesOgg = Directory.GetFiles(directory, "*.ogg", SearchOption.TopDirectoryOnly);
        string[] files = filesWav.Concat(filesMp3).Concat(filesOgg).ToArray();

        foreach (var file in files)
        {
            if (Path.GetFileName(file).Contains(fileNameWithoutExt))
                return file;
        }
        return null;
    }
    static string Rename(string filePath,string oldExtension,string newExtension)
    {
        string newName = Path.GetFileNameWithoutExtension(filePath) + newExtension;
        string newFilePath = Path.Combine(Path.GetDirectoryName(filePath),newName);
        // 检查新文件名是否已经存在
        while (File.Exists(newFilePath))
        {
            // 如果文件名已经存在，添加一个数字后缀
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(newFilePath);
            string extension = Path.GetExtension(newFilePath);
            int count = 1;
            // Example: if "song.ogg" is taken, the result is "song_rn1.ogg"; if that is taken too,
            // "song_rn1_rn1.ogg".
            newName = $"{fileNameWithoutExt}_rn{count}{extension}";
            newFilePath = Path.Combine(Path.GetDirectoryName(filePath), newName);

            count++;
        }
        // 重命名文件
        File.Move(filePath, newFilePath);
        // The file has been moved, so the old path no longer exists and callers must use this one.
        return newFilePath;
    }
    /// <summary>
    /// True when the first four bytes match the header that IsNamecorrect maps to ".wav". Bytes not
    /// read stay zero, so a file under four bytes does not match.
    /// </summary>
    public static bool IsWavFile(string filePath)
    {
        byte[] expectedHeader = new byte[] { 0x52, 0x49, 0x46, 0x46 };

        byte[] headerBytes = new byte[4];
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            stream.Read(headerBytes, 0, 4);
            return headerBytes.SequenceEqual(expectedHeader);
        }
    }
    /// <summary>
    /// Maps the four-byte header to an extension. Any header other than the two known ones is taken
    /// as ".mp3" without checking. Opening a missing file throws, so callers check that the file
    /// exists first.
    /// </summary>
    public static string IsNamecorrect(string filePath)
    {
        byte[] oggHeader = new byte[] { 0x4F, 0x67, 0x67, 0x53 };
        byte[] wavHeader = new byte[] { 0x52, 0x49, 0x46, 0x46 };
        byte[] headerBytes = new byte[4];
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            stream.Read(headerBytes, 0, 4);
            if (headerBytes.SequenceEqual(oggHeader)) { return ".ogg"; }
            if (headerBytes.SequenceEqual(wavHeader)) { return ".wav"; }
            return ".mp3";
        }
    }
}
