/*
 * Drives a settings panel. One toggle switches fullscreen, and three toggles choose a windowed
 * size; windowed 1600x900 is selected at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Option : MonoBehaviour
{
    public Toggle fullWindown;
    public Toggle resolution1920;
    public Toggle resolution1600;
    public Toggle resolution1366;
    // Start is called before the first frame update
    void Start()
    {
        // Listeners are added before the initial values are set, so setting a value that changes
        // it runs its handler.
        fullWindown.onValueChanged.AddListener(SetFullScreen); // 为窗口化开关添加事件
        fullWindown.isOn = false; // 启动游戏后处于窗口化状态

        resolution1920.onValueChanged.AddListener(SetWindownResolution); // 为窗口化下 1920*1080 开关添加事件
        resolution1600.onValueChanged.AddListener(SetWindownResolution); // 为窗口化下 1600*900 开关添加事件
        resolution1366.onValueChanged.AddListener(SetWindownResolution); // 为窗口化下 1366*768 开关添加事件


        resolution1600.isOn = true; // 默认分辨率为 1600*900
    }

    #region Resolution Option
    // 改变分辨率
    public void ChangeResolution(int width, int height)
    {
        Resolution[] resolutions = Screen.resolutions;

        bool isSupportedResolution = false;
        foreach (Resolution res in resolutions)
        {
            // The size is applied, fullscreen, only if it matches one of Screen.resolutions;
            // otherwise nothing changes.
            if (res.width == width && res.height == height)
            {
                isSupportedResolution = true;
                break;
            }
        }

        if (isSupportedResolution)
        {
            Screen.SetResolution(width, height, true);
        }
    }
    // 设置全屏
    private void SetFullScreen(bool isOn)
    {
        Screen.fullScreen = isOn;
    }
    // 设置窗口化下的界面大小
    private void SetWindownResolution(bool isOn)
    {
        // isOn is not used: the toggles are checked in order, and each one that is on applies its
        // size. If several are on, the last one, 1366x768, wins. Each size leaves fullscreen.
        if (resolution1920.isOn) // 窗口化下切换到 1920*1080 分辨率
        {
            SetWindowed(1920, 1080);
        }
        if (resolution1600.isOn) // 窗口化下切换到 1600*900 分辨率
        {
            SetWindowed(1600, 900);
        }
        if (resolution1366.isOn) // 窗口化下切换到 1366*768 分辨率
        {
            SetWindowed(1366, 768);
        }
    }
    // 设置窗口大小
    private void SetWindowed(int width, int height)
    {
        Screen.SetResolution(width, height, false);
    }
    #endregion

    public void Hiden()
    {
        this.gameObject.SetActive(false);
    }
    public void Shown()
    {
        this.gameObject.SetActive(true);
    }
    public void OnQuit()
    {

        Application.Quit();
    }
}
