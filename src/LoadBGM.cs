using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;


/// <summary>
/// Writes a .wav copy of the file through NAudio beside the source, then loads it and plays it on
/// this object's AudioSource.
/// </summary>
public class LoadBGM : MonoBehaviour
{
    string oggFilePath = "path/to/your/oggfile.ogg";

    void Start()
    {
        StartCoroutine(LoadMusic(oggFilePath));
    }

    IEnumerator LoadMusic(string filePath)
    {
        // 使用 NAudio 库将 OGG 文件转换为 WAV 格式
        var audioFileReader = new NAudio.Wave.AudioFileReader(filePath);

        // 使用 NAudio 库将 WAV 文件转换为 Unity 中使用的 AudioClip 格式
        string tempFilePath = filePath.Replace(".ogg", ".wav");
        NAudio.Wave.WaveFileWriter.CreateWaveFile(tempFilePath, audioFileReader);

        // 使用 Unity 的 WWW 类加载 WAV 文件
        WWW www = new WWW("file://" + tempFilePath);
        yield return www;
        AudioClip audioClip = www.GetAudioClip();

        // 将 AudioClip 赋值给 AudioSource 组件
        GetComponent<AudioSource>().clip = audioClip;

        // 播放音频
        GetComponent<AudioSource>().Play();
    }
}
