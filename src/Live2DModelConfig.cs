using System;

/// <summary>
/// One model found by the root scan: the model file itself and the files found beside it.
/// </summary>
[Serializable]
public class Live2DModelConfig
{
    public string name;
    // The scanned model file (.moc/.moc3, Spine skeleton, or .lpk/.wpk package).
    public string mocFile;
    // The Live2D settings JSON that names this moc, if any.
    public string modelJsonFile;
    public string[] motionFiles = new string[0];
    public string[] soundFiles = new string[0];
    public string[] textureFiles = new string[0];
    public string poseFile;
}
