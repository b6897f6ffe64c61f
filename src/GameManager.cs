/// <summary>
/// Global state shared by the UI scripts.
/// </summary>
public static class GameManager
{
    public static Game_Input Game_Input = new Game_Input();
}

/// <summary>
/// Keyboard state: isInputFiledOcuppy is set while the text prompt (UISubmitInputField) is open,
/// so hotkeys (ListType2) leave the keys to it.
/// </summary>
public class Game_Input
{
    public bool isInputFiledOcuppy;
}
