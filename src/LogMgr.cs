/*
 * Shows short text feedback in two ways. One is a dialogue line that pulses with the voice on
 * AudioManager's VoicePlayer and fades once the voice ends. The other is a list of log entries
 * that fade and are destroyed. ShowDialogue restores the text's starting color and scale, then
 * restarts the effect coroutine. Entries are cloned from logBarPrefab into its sibling "Content".
 * They come from callers or from SpineCreateControl's load-failure event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class LogMgr : MonoBehaviour
{
    public static LogMgr Instance;

    public Text dialogue;

    /// <summary>
    /// fadeTime is the dialogue fade in seconds. An output peak above threshold enlarges the text
    /// by scaleMultiplier for duration seconds.
    /// </summary>
    public float fadeTime = 1f;
    public float threshold = 0.5f;
    public float duration =1f;
    public float scaleMultiplier = 1.5f;

    private Color originalColor;
    private Vector3 originalScale;
    private Coroutine DialogueCoroutine;

    private float maxWidth = 51f;

    private float logFadeTime = 3f;
    public bool isShowLogInDialogue = true;

    public GameObject logBarPrefab;
    private void Awake()
    {
        Instance = this;

        // Each load-failure message becomes a white log entry.
        MonoSingleton<SpineCreateControl>.Instance.onSkelAnimLoadedFail += delegate (string log) { CreateLogListUI(log); };//状态提示
    }
    void Start()
    {
        // Captured once so that ResetDialogue can undo an earlier fade or pulse before each new
        // line.
        originalColor = dialogue.color;
        originalScale = dialogue.transform.localScale;
    }
    public void ShowDialogue(string log)
    {
        if (string.IsNullOrEmpty(log))
        {
            return;
        }


        dialogue.text = log;
        dialogue.gameObject.SetActive(true);

        
        ResetDialogue();

        if (DialogueCoroutine!=null)
        {
            StopCoroutine(DialogueCoroutine);
        }
        
        DialogueCoroutine = StartCoroutine(DialogueEffect());
    }
    private void ResetDialogue()
    {
        dialogue.color = originalColor;
        dialogue.transform.localScale = originalScale;
    }

    private IEnumerator DialogueEffect()
    {
        //等voice开始播放字体才会有变化
        if (AudioManager.Instance.VoicePlayer != null && AudioManager.Instance.VoicePlayer.isPlaying)
        {
            // The voice plays at full volume for its first second, then at 0.5 for the rest. This
            // overrides the Voice slider's value.
            AudioManager.Instance.VoicePlayer.volume = 1;
            yield return new WaitForSeconds(1);
            AudioManager.Instance.VoicePlayer.volume = 0.5f;
            float[] samples = new float[1024];
            while (AudioManager.Instance.VoicePlayer.isPlaying)
            {

                // Each frame it reads the latest 1024 output samples of channel 0 and takes the
                // largest as the level. A peak of 0.7 exceeds the default 0.5, so the text grows
                // 1.5x for 1 s, and no samples are read during that time.
                AudioManager.Instance.VoicePlayer.GetOutputData(samples, 0);
                float volume = Mathf.Max(samples);

                if (volume > threshold)
                {
                    dialogue.transform.localScale = originalScale * scaleMultiplier;
                    yield return new WaitForSeconds(duration);
                    dialogue.transform.localScale = originalScale;
                }
                yield return null;
            }
        }
        yield return StartCoroutine(FadeOut(dialogue.gameObject, fadeTime));
    }
    private IEnumerator FadeOut(GameObject go, float fadeTime)
    {
        var txt = go.GetComponentInChildren<Text>();
        Color originalColor = txt.color;
        // wait
        yield return new WaitForSeconds(1.5f);
        //FadeOut
        float elapsedTime = 0f;
        while (elapsedTime < fadeTime)
        {
            float alpha = 1 - (elapsedTime / fadeTime);
            txt.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        txt.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0);
    }
    private IEnumerator Blink()
    {
        float blinkTime = 1f;

        float blinkElapsedTime = 0f;
        Color originalColor = dialogue.color;
        while (blinkElapsedTime < blinkTime)
        {
            // PingPong with length 1 climbs from 0 to 1 during the first second, so alpha rises
            // once and the loop ends.
            dialogue.color = new Color(originalColor.r, originalColor.g, originalColor.b, Mathf.PingPong(blinkElapsedTime, 1));
            blinkElapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    //# list日志

    //添加日志条目
    public void CreateLogListUI(string log)
    {
        CreateLogListUI(log, Color.white);
    }

    public void CreateLogListUI(string log, Color color)
    {
        if (string.IsNullOrEmpty(log))
        {
            Debug.LogWarning("日志内容为空，不创建日志条。");
            return;
        }

        // Entries are cloned into the "Content" sibling of logBarPrefab and laid out at once by
        // the rebuild below.
        Transform container = logBarPrefab.transform.parent.Find("Content");
        if (container == null)
        {
            Debug.LogError("日志列表的父级节点 'Content' 未找到。");
            return;
        }

        GameObject slotObj = Instantiate(logBarPrefab, container);
        slotObj.SetActive(true);

        Text textComponent = slotObj.GetComponentInChildren<Text>();
        if (textComponent != null)
        {
            textComponent.color = color;
            textComponent.text = log;
            // Each entry stays for 8 s, fades over logFadeTime (3 s) and is then destroyed.
            StartCoroutine(FadeOutDialogue(slotObj, 8f));
        }
        else
        {
            Debug.LogError("日志条预制体中未找到 Text 组件。");
        }


        RectTransform parent = container.parent.GetComponent<RectTransform>();
        if (parent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
        }
        

    }
    private IEnumerator FadeOutDialogue(GameObject go, float waitTime)
    {
        Text txt = go.GetComponentInChildren<Text>();
        if (txt == null)
        {
            Debug.LogError("日志条中未找到 Text 组件。");
            yield break;
        }

        Color originalColor = txt.color;

        // 等待指定时间后开始淡出
        yield return new WaitForSeconds(waitTime);

        float elapsedTime = 0f;
        while (elapsedTime < logFadeTime)
        {
            // Destroyed Unity objects compare equal to null, so an entry removed elsewhere ends
            // its fade without reaching Destroy.
            if (go == null || txt == null)
            {
                Debug.LogError("日志条或 Text 组件在淡出过程中被销毁。");
                yield break;
            }

            float alpha = 1 - (elapsedTime / logFadeTime);
            txt.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        Destroy(go);
    }
}
