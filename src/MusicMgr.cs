/*
 * Switches the render pipeline to the assigned URP asset at start and fills a scrolling list with
 * music file paths. OnScanMusic handles a file dialog result: on success, it collects .wav, .mp3
 * and .ogg files from the chosen folder and its subfolders. PopulateGridView rebuilds the parent
 * layout and then passes the list to the scroll view.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Collections.Generic;

using UnityEngine.Rendering;
using System.IO;
using System.Linq;
using nfd;

public class MusicMgr : MonoBehaviour
{
    public RenderPipelineAsset urpAsset;
    public ScrollViewer.Example07.Example07 example07;     
    void Start()
    {
        EnableURP();
        example07.gameObject.SetActive(true);
        example07.InitData(new List<string>() { "--demo music---", "", "--please scan musics" }, 4);
    }
    public void EnableURP()
    {
        // Sets both the global graphics setting and the current quality level to the same asset;
        // DisableURP clears both.
        GraphicsSettings.renderPipelineAsset = urpAsset;
        QualitySettings.renderPipeline = urpAsset;
        Debug.Log("URP 资产已启用");
    }

    public void DisableURP()
    {
        GraphicsSettings.renderPipelineAsset = null;
        QualitySettings.renderPipeline = null;
        Debug.Log("URP 资产已禁用");
    }

    public void OnScanMusic(NfdResult r, string path, string[] paths)
    {



        // Cancel or error results leave the list as it is.
        if (r == NfdResult.NFD_OKAY)
        {
            List<string> scanedMusics = new List<string>();

          
            scanedMusics= FileHelper.ScanAllowedFile(path, new[] { "*.wav", "*.mp3","*.ogg" },null, SearchOption.AllDirectories).ToList();

          
            PopulateGridView(scanedMusics);


        }

    }

    public void PopulateGridView(List<string> files)
    {


        RectTransform rt = example07.transform.parent.GetComponent<RectTransform>();
        if (rt != null) { 
        LayoutRebuilder.ForceRebuildLayoutImmediate(rt);

}
example07.gameObject.SetActive(true);
        example07.InitData(    files, 4);

    }

}
