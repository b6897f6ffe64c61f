using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISubmitInputField : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Each Awake overwrites Instance, so the last one created wins, and the object is kept across
    /// scene loads.
    /// </summary>
    public static UISubmitInputField Instance;

    // Reference to the InputField component
    public InputField inputField;

    // Callback to be invoked when the user presses Enter
    public Action<string> onSubmit;
    public bool isTest = true;
    public Vector3 offset1 = new Vector3(16, 16, 0); // Offset to the top-right of the cursor
    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }
    void Start()
    {
        // Add a listener to call OnSubmit when the user presses Enter
        inputField?.onEndEdit.AddListener(OnInputFieldEnd);
    }

    /// <summary>
    /// Fires whenever editing ends, including loss of focus, so the text is submitted and the panel
    /// hidden then too.
    /// </summary>
    private void OnInputFieldEnd(string input)
    {
        // Invoke the callback with the input text
        onSubmit.Invoke(inputField.text);
        if (isTest)
        {
            Debug.Log("onSubmit invoked with input: " + inputField.text);
        }

        // Deactivate the input field GameObject
        gameObject.SetActive(false);
    }
    // Method to call when the right-click option is selected
    public void OpenUtilPanel()
    {
        // Get the mouse position and apply the offset
        Vector3 mousePosition = Input.mousePosition + offset1;

        // Activate the panel
        gameObject.SetActive(true);
        var rt= gameObject.GetComponent<RectTransform>();
        // Adjust the panel position to stay within the screen bounds
        AdjustPanelPosition(rt, ref mousePosition);

        // Set the panel's position
        gameObject.transform.position = mousePosition;
    }
    /// <summary>
    /// 检查位置合法性
    /// </summary>
    private void AdjustPanelPosition(RectTransform panelRect, ref Vector3 panelPosition)
    {

        // Check right edge of the screen
        if (panelPosition.x + panelRect.sizeDelta.x > Screen.width)
        {
            // Flips the panel to the left of the cursor. For example, with a screen width of 1920,
            // a width of 300 and the mouse at 1800: x is 1816, 2116 is past 1920, so x becomes
            // 1816 - 316 = 1500, which is then kept within 20..1900.
            panelPosition.x -= panelRect.sizeDelta.x + offset1.x;
            panelPosition.x = Mathf.Clamp(panelPosition.x, 20, Screen.width - 20);

        }

        // Check bottom edge of the screen
        if (panelPosition.y + panelRect.sizeDelta.y > Screen.height)
        {
            // Same flip on the vertical axis, moving the panel below the cursor.
            panelPosition.y -= panelRect.sizeDelta.y + offset1.y;
            panelPosition.y = Mathf.Clamp(panelPosition.y, 20, Screen.height - 20);

        }
    }

    // Method to set the placeholder text
    public void SetPlaceholderText(string text)
    {
        if (inputField != null && inputField.placeholder != null)
        {
            inputField.placeholder.GetComponent<UnityEngine.UI.Text>().text = text;
        }
        else
        {
            Debug.LogError("InputField or Placeholder is not assigned.");
        }
    }

    // Show the dialog and set the callback
    public void ShowDialog(Action<string> callback)
    {
        // Each call replaces onSubmit, so only the latest callback receives the text.
        OpenUtilPanel();
        inputField.text = "";
        // OnDisable clears this flag, so any path that hides the panel releases it.
        GameManager.Game_Input.isInputFiledOcuppy = true;
        this.onSubmit = callback;
        if (isTest)
        {
            Debug.Log("onSubmit set to callback.");
        }
    }

    // Submits the current input text to the callback
    public void Submit()
    {
        if (inputField == null)
        {
            if (isTest)
            {
                Debug.LogError("InputField is not assigned.");
            }
            return;
        }

        if (onSubmit == null)
        {
            if (isTest)
            {
                Debug.LogError("onSubmit is null.");
            }
            return;
        }

        // Invoke the callback with the input text
        onSubmit.Invoke(inputField.text);
        if (isTest)
        {
            Debug.Log("onSubmit invoked with input: " + inputField.text);
        }

        // Deactivate the input field GameObject
        gameObject.SetActive(false);
    }

    // Method to be called when the pointer clicks on this UI element
    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("no effective---------,test");
    }

    private void OnDisable()
    {
        GameManager.Game_Input.isInputFiledOcuppy = false;
        // Hiding resets the placeholder, so SetPlaceholderText lasts for one showing only.
        inputField.placeholder.GetComponent<UnityEngine.UI.Text>().text = "Enter text...\r\npress \"enter\" to complete";
    }
}
