/*
 * Plays music, sound effects and voice through three AudioSources, and ties each source's volume
 * to a slider with a text label. Clips come from Resources under "AudioClip/" or from files
 * through MusicLoader. A file path is keyed by its name without extension plus "_BGM", "_SE" or
 * "_Voice". A cached key plays at once; otherwise the load is requested, and OnMusicLoaded plays
 * the clip when the loader's event fires, sorting it by that suffix and caching it. A new voice
 * interrupts a playing one only if it has a higher priority.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using NAudio.Wave;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioSource BGMPlayer;
    public AudioSource SEPlayer;
    public AudioSource VoicePlayer;
    public UnityEvent VoiceEndAction;

    /// <summary>
    /// The voice last started by the file-based paths, and its priority. A new voice replaces it
    /// only once it has finished or when the new priority is strictly higher; curVoiceClipPrior
    /// starts at 0.
    /// </summary>
    private AudioClip curVoiceClip;
    private int curVoiceClipPrior;

    private string defaultClipName = "bgm/Field2";


    //音量控制
    public Slider BGM;
    public Slider SE;
    public Slider Voice;
    public Text BGMText;
    public Text SEText;
    public Text VoiceText;

    /// <summary>
    /// Clips loaded from files, keyed by file name plus type suffix. This class only adds entries,
    /// so later requests for a file play from memory.
    /// </summary>
    private Dictionary<string, AudioClip> clipDictionary = new Dictionary<string,AudioClip>();
    public bool isTest = true;
    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        SoundControl();

        // Every load that MusicLoader reports then runs OnMusicLoaded, whichever method requested
        // it.
        MonoSingleton<MusicLoader>.Instance.OnMusicFileLoaded += OnMusicLoaded;
    }

    public void OnCloseBGM() {
        BGMPlayer.Stop();
    }

    public void PlayBGMMFromFile(string ClipName)
    {
        // A null path falls back to the Resources clip "AudioClip/bgm/Field2". A real path always
        // goes to the loader without checking the cache, with the music stopped first.
        if (ClipName == null)
        {
            PlayBGM(defaultClipName);
        }
        else 
        {
            OnCloseBGM();
            MonoSingleton<MusicLoader>.Instance.LoadMusic(ClipName, Path.GetFileNameWithoutExtension(ClipName) + "_BGM", 0);
        }
    }

    public void PlayMusicFromFile(string ClipName)
    {
        // Always loads at priority 0 without checking the cache; OnMusicLoaded then plays it as a
        // voice.
        MonoSingleton<MusicLoader>.Instance.LoadMusic(ClipName, Path.GetFileNameWithoutExtension(ClipName) + "_Voice", 0);
    }
    /// <summary>
    /// 从文件加载播放voice
    /// </summary>
    /// <param name="ClipName">音频文件路径</param>
    /// <param name="prior"></param>
    /// <returns></returns>
    public float PlayVoiceFromFile(string ClipName,int prior)
    {
        // -1 means nothing started now: either the load is pending and may still play from
        // OnMusicLoaded, or the priority check declined it. Example: "voices/a01.wav" is keyed
        // "a01_Voice".
        float  clipLength = -1f;
        if (!clipDictionary.ContainsKey(Path.GetFileNameWithoutExtension(ClipName) + "_Voice"))
        {
            if (isTest) 
            {
                Debug.Log("PlayVoiceFromFile:  !clipDictionary.ContainsKey");
            }
            MonoSingleton<MusicLoader>.Instance.LoadMusic(ClipName, Path.GetFileNameWithoutExtension(ClipName) + "_Voice", prior);
        }
        else
        {
            AudioClip clip = clipDictionary[Path.GetFileNameWithoutExtension(ClipName) + "_Voice"];
            // With a priority-2 voice still playing, another priority-2 request is skipped and
            // returns -1, while priority 3 stops it and returns the new clip's length in seconds.
            if (IsVoiceEnd(curVoiceClip) || prior > curVoiceClipPrior)
            {
                if (isTest)
                {
                    Debug.Log("PlayVoiceFromFile: IsVoiceEnd(curVoiceClip) || prior > curVoiceClipPrior");
                }
                clipLength = clip.length;
                VoicePlayer.Stop();
                VoicePlayer.clip = clip;
                VoicePlayer.loop = false;
                VoicePlayer.Play();
                curVoiceClip = clip;
                curVoiceClipPrior = prior;
            }
        }
        return clipLength;
    }
    /// <summary>
    /// 从文件加载SE
    /// </summary>
    /// <param name="ClipName"></param>
    public void PlaySEFromFile(string ClipName)
    {
        // Replaces whatever this source is playing, unlike PlaySE, whose one-shots overlap.
        if (!clipDictionary.ContainsKey(Path.GetFileNameWithoutExtension(ClipName) + "_SE"))
        {
            MonoSingleton<MusicLoader>.Instance.LoadMusic(ClipName, Path.GetFileNameWithoutExtension(ClipName) + "_SE", 0);
        }
        else
        {
            AudioClip clip = clipDictionary[Path.GetFileNameWithoutExtension(ClipName) + "_SE"];
            SEPlayer.Stop();
            SEPlayer.clip = clip;
            SEPlayer.loop = false;
            SEPlayer.Play();
        }
    }
    /// <summary>
    /// 从文件加载播放BGM
    /// </summary>
    /// <param name="ClipName">音频文件路径</param>
    /// <returns></returns>
    public float PlayBGMFromFile(string ClipName)
    {
        float clipLength = -1f;
        // Returns the length in seconds when the clip is cached and plays, or -1 while the load is
        // pending.
        if (!clipDictionary.ContainsKey(Path.GetFileNameWithoutExtension(ClipName) + "_BGM"))
        {
            MonoSingleton<MusicLoader>.Instance.LoadMusic(ClipName, Path.GetFileNameWithoutExtension(ClipName) + "_BGM", 0);
        }
        else
        {
            AudioClip clip = clipDictionary[Path.GetFileNameWithoutExtension(ClipName) + "_BGM"];
            BGMPlayer.Stop();
            BGMPlayer.clip = clip;
            BGMPlayer.loop = true;
            BGMPlayer.Play();
            clipLength = clip.length;
        }
        return clipLength;
    }
    /// <summary>
    /// 音频加载成功之后的操作
    /// </summary>
    private void OnMusicLoaded()
    {
        // Reads the result the loader left when it raised its event. A null clip, or a name ending
        // in none of the three suffixes, is neither cached nor played.
        AudioClip clip = MonoSingleton<MusicLoader>.Instance.loadedAudioClip;
        if (clip == null)
        {
            return;
        }
        // 判断音频类型并播放
        if (clip.name.EndsWith("_Voice"))
        {
            // Only the first clip loaded under a name is cached; a later one with that name still
            // plays.
            if (!clipDictionary.ContainsKey(clip.name))
            {
                 clipDictionary[clip.name] = clip;
            }
            if (IsVoiceEnd(curVoiceClip) || MonoSingleton<MusicLoader>.Instance.loadedAudioPrior > curVoiceClipPrior)
            {
                VoicePlayer.Stop();
                VoicePlayer.clip = clip;
                VoicePlayer.loop = false;
                VoicePlayer.Play();
                curVoiceClip = clip;
                curVoiceClipPrior = MonoSingleton<MusicLoader>.Instance.loadedAudioPrior;
            }
        }
        else if (clip.name.EndsWith("_SE"))
        {
            if (!clipDictionary.ContainsKey(clip.name))
            {
                 clipDictionary[clip.name] = clip;
            }
            SEPlayer.Stop();
            SEPlayer.clip = clip;
            SEPlayer.loop = false;
            SEPlayer.Play();
        }
        else if (clip.name.EndsWith("_BGM"))
        {
            if (!clipDictionary.ContainsKey(clip.name))
            {
                 clipDictionary[clip.name] = clip;
            }
            BGMPlayer.Stop();
            BGMPlayer.clip = clip;
            BGMPlayer.loop = true;
            BGMPlayer.Play();
        }
    }
    /// <summary>
    /// 判断是否结束
    /// </summary>
    /// <param name="clip"></param>
    /// <returns></returns>
    private bool IsVoiceEnd(AudioClip clip)
    {
        // The clip only serves the null check; otherwise the answer is whether the voice source is
        // playing anything, including a one-shot from PlayVoice.
        if (clip == null)
        {
            return true;
        }
        return !VoicePlayer.isPlaying;
    }
    private AudioClip LoadMusic(string clipName)
    {
        return Resources.Load<AudioClip>(clipName);
    }
    private AudioClip LoadMusicFromAudioClipFolder(string ClipName)
    {
        return Resources.Load<AudioClip>("AudioClip/" + ClipName);
    }
    public void PlayBGM(string ClipName)
    {
        BGMPlayer.clip = Resources.Load<AudioClip>("AudioClip/" + ClipName);
        BGMPlayer.loop = true;
        BGMPlayer.Play();
    }
    //播放音效
    public void PlaySE(string ClipName)
    {
        SEPlayer.loop = false;
        // PlayOneShot layers the clip over what the source already plays without replacing its
        // clip, so effects can overlap.
        SEPlayer.PlayOneShot(Resources.Load<AudioClip>("AudioClip/" + ClipName));
    }
    //播放音效（可以设置音量）
    public void PlaySE(string ClipName, float vol)
    {
        SEPlayer.loop = false;
        SEPlayer.PlayOneShot(Resources.Load<AudioClip>("AudioClip/" + ClipName), vol);
    }
    public void PlayVoice(string ClipName)
    {
        Debug.Log("调用了playvoice");
        VoicePlayer.loop = false;
        VoicePlayer.Stop();
        VoicePlayer.PlayOneShot(Resources.Load<AudioClip>("AudioClip/" + ClipName));
        // VoiceEndAction fires once the voice source stops, after PlayOneShot has started
        // playback; the wait for a voice this one cut off is dropped, so it fires once.
        StopAllCoroutines();
        StartCoroutine(WaitVoiceEnd());
    }
    private IEnumerator WaitVoiceEnd()
    {
        // Polls once per frame. VoiceEndAction fires on the first frame the source is silent,
        // whether the clip ended or something stopped it.
        while (VoicePlayer.isPlaying)
        {
            yield return 0;
        }
        Debug.Log("voice_over");
        VoiceEndAction?.Invoke();
    }
    private void SoundControl()
    {
        // Labels start from the sliders' values with one decimal, so 0.42 shows as "BGM: 0.4". The
        // source volumes change only when a slider fires onValueChanged.
        BGMText.text = string.Format("BGM: {0:F1}",  BGM.value);
        SEText.text = string.Format("SE: {0:F1}", SE.value);
        VoiceText.text = string.Format("Voice: {0:F1}", Voice.value);

        BGM.onValueChanged.AddListener( delegate(float v) { BGMPlayer.volume = v; BGMText.text = string.Format("BGM: {0:F1}",  v); });
        SE.onValueChanged.AddListener(delegate(float v) { SEPlayer.volume = v; SEText.text = string.Format("SE: {0:F1}", v); });
        Voice.onValueChanged.AddListener(delegate(float v) { VoicePlayer.volume = v; VoiceText.text = string.Format("Voice: {0:F1}",  v); });
    }
}
