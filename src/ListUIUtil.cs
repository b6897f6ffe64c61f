/*
 * Feeds lists into ActionMaker: a chosen folder becomes a VOICE list of its audio files, and text
 * entered in the input field becomes a single DIALOGUE item.
 */
using NAudio.Wave;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ListUIUtil : MonoBehaviour
{
    public GameObject itemPrefab;
    public GameObject textPrefab;

    string[] allowedStrings = new string[] { };
    string[] renameStrings = new string[] { };
    public void OnSelectBGMPath(nfd.NfdResult r, string path, string[] paths)
    {
        // The dialog returns a file path, and its containing folder is what gets scanned.
        if (r == nfd.NfdResult.NFD_OKAY)
        {
            OnValueChanged(Path.GetDirectoryName(path));
        }
    }

    public void OnValueChanged(string path)
    {
        renameStrings = new string[0];
        // Only files directly in the folder that match these three audio patterns are listed, with
        // no rename patterns.
        allowedStrings = new string[] { "*.ogg", "*.mp3", "*.wav" };

        string[] allFiles = ConfigController.Instance.config.ScanAllowedFile(path, allowedStrings, renameStrings, SearchOption.TopDirectoryOnly);

        ActionMaker.Instance.CreateUIList(itemPrefab, allFiles.ToList(), ItemType.VOICE);

    }

    public InputField inputField;
    private void Start()
    {
        // With no input field assigned, no listener is added.
        inputField?.onEndEdit.AddListener(OnInputFieldEnd);
    }

    private void OnInputFieldEnd(string input)
    {
        ActionMaker.Instance.CreateUIList(textPrefab, new List<string>() { input }, ItemType.DIALOGUE);
    }
}
