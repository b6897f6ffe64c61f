/*
 * Loads a Live2D model from a moc file, texture image files, an optional pose file and optional
 * model JSON settings, then animates and draws it inside this GameObject's transform. Awake
 * initializes the library and motion managers and loads at once if an inspector moc path is set;
 * CreateLive2dInstance sets the paths and reloads at runtime. Load brackets its work with the
 * updating and initialized flags, so Update and OnRenderObject skip frames until the model, pose,
 * view and eye blink exist. Each Update layers motion, expression, drag, idle sway, acceleration,
 * physics, lip sync and pose onto parameters before live2DModel.update(), and Draw composes the
 * world matrix that hit-area outlines reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using live2d;
using live2d.framework;

public class Live2DModelCtrl : MonoBehaviour {
    public string mocFilePath;


    /// <summary>
    /// Paths read with File.ReadAllBytes; each position becomes the texture slot of the same index
    /// in Load.
    /// </summary>
    public string[] textureFiles;
   
    public string[] motionFiles;
    public string[] expressionFiles;

    public string poseFilePath;
    public string modelJsonFile;
    public string modelHomeDir;

    [HeaderAttribute("model files-------")]
    public Texture2D[] textures;
    public Live2DModelUnity live2DModel;
    private Matrix4x4 live2DCanvasPos;
    private L2DPose live2dPose;
    /// <summary>
    /// While updating is true or initialized is false, Update and OnRenderObject return early.
    /// </summary>
    private bool updating;
    private bool initialized;

    public Dictionary<string, AMotion> expressions;
    public Dictionary<string, AMotion> motions;
    public ModelSettingJson modelSetting;
    private L2DEyeBlink eyeBlink;

    public LAppView1 view;

    public Live2DEv live2DEv;
    public Live2dMotionPlayer Live2DMotionPlayer;

    protected L2DMotionManager mainMotionManager;
    protected L2DMotionManager expressionManager;

    /// <summary>
    /// Written to PARAM_MOUTH_OPEN_Y only while lipSync is true.
    /// </summary>
    protected float lipSyncValue;
    protected bool lipSync;

    protected L2DPhysics physics;
    protected L2DPose pose;

    /// <summary>
    /// Time origin subtracted from UtSystem.getUserTimeMSec() to get the idle animation phase.
    /// </summary>
    protected long startTimeMSec;

    /// <summary>
    /// Set through setAccel; only accelX feeds parameters in Update.
    /// </summary>
    protected float accelX;
    protected float accelY;
    protected float accelZ;

    /// <summary>
    /// Set through setDrag; Update scales them into head, body and eye angles.
    /// </summary>
    protected float dragX;
    protected float dragY;

    private GameObject parent;
    /// <summary>
    /// Matrix from the latest Draw, so hit-area rectangles follow where the model was last drawn.
    /// </summary>
    private Matrix4x4 matrixHitArea;

    public AudioSource asVoice;

    /// <summary>
    /// Copied from the MeshFilter mesh; its x and z sizes scale the model in Draw.
    /// </summary>
    public Bounds bounds;
    public L2DModelMatrix modelMatrix;

    public Live2DModelUnity model {
        get { return live2DModel; }
    }

    void Awake() {
        // The library must be initialized before any loadModel call.
        Live2D.init();
        live2DEv = GetComponent<Live2DEv>();
        Live2DMotionPlayer = GetComponent<Live2dMotionPlayer>();


        mainMotionManager = new L2DMotionManager();
        expressionManager = new L2DMotionManager();

        // Set before the load below, which places the view under it.
        parent = gameObject;

        if (!String.IsNullOrEmpty(mocFilePath)) {
            InitModel();
        }

        // Sets a static flag on LAppDefine, so hit-area drawing turns on for every instance.
        CanHitModel();
    }

    /// <summary>
    /// Returns true only when Load left a model object; an empty moc path logs and returns false
    /// with nothing changed.
    /// </summary>
    private bool InitModel() {
        if (String.IsNullOrEmpty(mocFilePath)) {
            Debug.LogError("Load:1 mocFile:" + mocFilePath + "--is not avaliable!!");
            return false;
        }
        ClearTextures();

        Texture2D[] textures = new Texture2D[(textureFiles.Length)];
        for (int i = 0; i < textureFiles.Length; i++) {
            // The 2x2 size is a placeholder; LoadImage replaces size and pixels with the decoded
            // image.
            textures[i] = new Texture2D(2, 2);
            textures[i].LoadImage(File.ReadAllBytes(textureFiles[i]));
        }

        this.textures = textures;

        Load(
            File.ReadAllBytes(mocFilePath),
            textures,
            String.IsNullOrEmpty(poseFilePath) ? null : File.ReadAllBytes(poseFilePath)
        );

        return live2DModel != null;
    }

    void ClearTextures() {
        //1, 删除texture
        void DestroyTextures() {
            if (textures != null) {
                foreach (var t in textures) {
                    if (t != null) {
                        Destroy(t);
                    }
                }

                textures = null;
            }
        }

        DestroyTextures();
    }

    /// <summary>
    /// Load calls this first, so a reload also drops the settings parsed for the previous model.
    /// </summary>
    public void ReleaseModel() {
        if (live2DModel != null) {
            live2DModel.releaseModel();
            live2DModel = null;
        }

        modelSetting = null;
    }

    public void CreateLive2dInstance(string mocFile, string[] textureFiles, string poseFile, string modelJson) {
        if (String.IsNullOrEmpty(mocFile)) {
            Debug.LogError("Load:1 mocFile:is not avaliable!!");
            return;
        }

        mocFilePath = mocFile;
        this.textureFiles = textureFiles;
        poseFilePath = poseFile;
        modelJsonFile = modelJson;
        // For "C:\m\a.moc" this gives "C:\m\".
        modelHomeDir = Path.GetDirectoryName(mocFile) + "\\";
        InitModel();
    }
    
    void Load(byte[] moc, Texture2D[] textures, byte[] pose) {
        // Flags are flipped back only at the end; if a step throws, updating stays true and frames
        // keep being skipped.
        updating = true;
        initialized = false;

        ReleaseModel();

        //全局json配置文件,需要
        if (!String.IsNullOrEmpty(modelJsonFile)) {
            string model_setting = File.ReadAllText(modelJsonFile, System.Text.Encoding.UTF8);
            modelSetting = new ModelSettingJson(model_setting);
        }

        live2DModel = Live2DModelUnity.loadModel(moc);

        // Texture i is bound to texture number i of the moc, so textureFiles order must match the
        // model.
        for (int i = 0; i < textures.Length; i++) {
            live2DModel.setTexture(i, textures[i]); //图片赋值给材质
        }

        float modelWidth = live2DModel.getCanvasWidth();

        live2DCanvasPos = Matrix4x4.Ortho(0, modelWidth, modelWidth, 0, -10.0f, 10.0f);

        if (pose != null) {
            live2dPose = L2DPose.load(pose);
        } else {
            live2dPose = null;
        }

        // Needs live2DModel loaded, since it reads the canvas size.
        InitLappView();

        eyeBlink = new L2DEyeBlink();

        updating = false;
        initialized = true;

    }
    void InitLappView() {
        float modelWidth = live2DModel.getCanvasWidth();
        float modelHeight = live2DModel.getCanvasHeight();
        modelMatrix = new L2DModelMatrix(modelWidth, modelHeight);

        // The longer canvas side is set to 2 units, e.g. a 1280x720 canvas gets width 2, then the
        // model is centered on the origin.
        if (modelWidth > modelHeight) {
            modelMatrix.setWidth(2f);
        } else {
            modelMatrix.setHeight(2f);
        }

        modelMatrix.setCenterPosition(0, 0);

        MeshFilter meshFilter = base.transform.GetComponent<MeshFilter>();
        // Without a mesh, bounds keeps its earlier value; a default Bounds has zero size, which
        // gives zero x and z scale in Draw.
        if (meshFilter != null && meshFilter.sharedMesh != null) {
            bounds = meshFilter.sharedMesh.bounds;
        } else {
            Debug.LogError("  -- meshFilter.sharedMesh == null");
        }

        // Uses parent, which Awake sets, so a load before Awake has no parent transform.
        view = new LAppView1(this, parent.transform);
        view.StartAccel();
        view.SetupView(live2DModel.getCanvasWidth(), live2DModel.getCanvasHeight());
    }

    /// <summary>
    /// 加载模型的部件信息列表
    /// </summary>
    /// <returns></returns>
    public Live2DPartConfig[] LoadParts() {
        // Opacity is looked up by part id string; with no model an empty array is returned.
        if (live2DModel != null) {
            List<PartsData> partsDatas = live2DModel.getModelImpl().getPartsDataList();
            Live2DPartConfig[] partConfig = new Live2DPartConfig[partsDatas.Count];
            for (int i = 0; i < partsDatas.Count; i++) {
                string name = partsDatas[i].getPartsDataID().ToString();

                partConfig[i] = new Live2DPartConfig {
                    name = name,
                    opacity = live2DModel.getPartsOpacity(name),
                };
            }

            return partConfig;
        }

        return new Live2DPartConfig[0];
    }

    /// <summary>
    /// 批量调整模型部件的透明度
    /// </summary>
    /// <param name="parts"></param>
    public void SetParts(Live2DPartConfig[] parts) {
        if (live2DModel == null) {
            return;
        }

        // Opacity is set by array index, not by part.name, so entries must be in the order
        // LoadParts returned.
        for (int i = 0; i < parts.Length; i++) {
            Live2DPartConfig part = parts[i];
            live2DModel.setPartsOpacity(i, part.opacity);
        }
    }

    void Update() {
        if (!isInitialized() || isUpdating()) {
            return;
        }

        if (live2DModel == null) {
            return;
        }

        // The view gets the device acceleration before any parameter work.
        view.Update(Input.acceleration);

        if (live2DModel == null) {
            if (LAppDefine.DEBUG_LOG)
                Debug.Log("Can not update there is no model data");
            return;
        }

        // Outside play mode the model is refreshed without animation.
        if (!Application.isPlaying) {
            live2DModel.update();
            return;
        }

        // Elapsed milliseconds become seconds times 2π, so Math.Sin(t / 6.5345) repeats every
        // 6.5345 seconds; at 6.5345 s, t / 6.5345 = 2π.
        double t = (UtSystem.getUserTimeMSec() - startTimeMSec) / 1000.0 * 2 * Math.PI;

        // loadParam restores the saved state, eye blink runs only when no motion is playing, and
        // saveParam stores that result, so the additive changes below start from it each frame.
        live2DModel.loadParam();
        if (mainMotionManager.updateParam(live2DModel) == false) {
            eyeBlink.updateParam(live2DModel);
        }
        live2DModel.saveParam();

        if (expressionManager != null) {
            expressionManager.updateParam(live2DModel);
        }

        // 拖拽变化
        // 通过拖拽让脸或身体的方向发生变化地调整参数
        live2DModel.addToParamFloat("PARAM_ANGLE_X", dragX * 30, 1);
        live2DModel.addToParamFloat("PARAM_ANGLE_Y", dragY * 30, 1);
        live2DModel.addToParamFloat("PARAM_ANGLE_Z", dragX * dragY * -30, 1);

        live2DModel.addToParamFloat("PARAM_BODY_ANGLE_X", dragX, 10f);

        live2DModel.addToParamFloat("PARAM_EYE_BALL_X", dragX, 1);
        live2DModel.addToParamFloat("PARAM_EYE_BALL_Y", dragY, 1);

        // 轮询变化
        // 呼吸等
        live2DModel.addToParamFloat("PARAM_ANGLE_X", (float) (15 * Math.Sin(t / 6.5345)), 0.5f);
        live2DModel.addToParamFloat("PARAM_ANGLE_Y", (float) (8 * Math.Sin(t / 3.5345)), 0.5f);
        live2DModel.addToParamFloat("PARAM_ANGLE_Z", (float) (10 * Math.Sin(t / 5.5345)), 0.5f);
        live2DModel.addToParamFloat("PARAM_BODY_ANGLE_X", (float) (4 * Math.Sin(t / 15.5345)), 0.5f);
        // Breath is set rather than added and swings between 0 and 1.
        live2DModel.setParamFloat("PARAM_BREATH", (float) (0.5 + 0.5 * Math.Sin(t / 3.2345)), 1);

        // Tilt is added at half weight on top of the drag and idle values, with accelX scaled by
        // 90 for X and 10 for Z.
        live2DModel.addToParamFloat("PARAM_ANGLE_X", 90 * accelX, 0.5f); //角度,图片可能在左右方向中心轴旋转
        live2DModel.addToParamFloat("PARAM_ANGLE_Z", 10 * accelX, 0.5f);

        if (physics != null) {
            physics.updateParam(live2DModel);
        }

        // 口型设定
        if (lipSync) {
            // Lip sync overrides the mouth value at weight 0.8 after motions and physics.
            live2DModel.setParamFloat("PARAM_MOUTH_OPEN_Y", lipSyncValue, 0.8f);
        }

        // Pose runs last so part switching sees every earlier change before update applies them.
        if (live2dPose != null) {
            live2dPose.updateParam(live2DModel);
        }
        live2DModel.update();
    }

    public void setAccel(float x, float y, float z) {
        accelX = x;
        accelY = y;
        accelZ = z;
    }

    public void setDrag(float x, float y) {
        dragX = x;
        dragY = y;
    }

    //UnityEngine.MonoBehaviour message method
    void OnRenderObject() {
        if (!isInitialized() || isUpdating()) {
            return;
        }

        if (live2DModel == null) {
            return;
        }

        // The model is drawn here only in DRAW_MESH_NOW render mode.
        if (live2DModel.getRenderMode() == Live2D.L2D_RENDER_DRAW_MESH_NOW) {
            Draw();
        }

        // Runs after Draw, so matrixHitArea is from this frame when a draw happened.
        if (LAppDefine.DEBUG_DRAW_HIT_AREA) {
            DrawHitArea();
        }

    }

    private System.Random rand = new System.Random();

    private void CanHitModel() {
        LAppDefine.DEBUG_DRAW_HIT_AREA = true;
    }

    /// <summary>
    /// Requires modelSetting and live2DModel; applies the JSON's initial parameters and part
    /// opacities, then resets eye blink.
    /// </summary>
    private void LoadModelAssets() {
        if (LAppDefine.DEBUG_LOG) Debug.Log("Start to load model asssets");

        int param_num = modelSetting.GetInitParamNum();
        for (int i = 0; i < param_num; i++) {
            string id = modelSetting.GetInitParamID(i);
            float value = modelSetting.GetInitParamValue(i);
            live2DModel.setParamFloat(id, value);
        }

        // 显示或隐藏零件设置
        int parts_visible_num = modelSetting.GetInitPartsVisibleNum();
        for (int i = 0; i < parts_visible_num; i++) {
            string id = modelSetting.GetInitPartsVisibleID(i);
            float value = modelSetting.GetInitPartsVisibleValue(i);
            live2DModel.setPartsOpacity(id, value);
        }

        eyeBlink = new L2DEyeBlink();
    }

    public bool isInitialized() {
        return initialized;
    }

    public void setInitialized(bool v) {
        initialized = v;
    }

    public bool isUpdating() {
        return updating;
    }

    public void setUpdating(bool v) {
        updating = v;
    }

    public void Draw() {
        // Applied right to left: the model matrix first, then a 90° turn about X, then scaling by
        // half the mesh bounds with y flipped, then the parent's local-to-world.
        Matrix4x4 parent_ltwTranform =
            parent.transform.localToWorldMatrix * Matrix4x4.identity;
        Matrix4x4 rotateX90 = Matrix4x4.identity;
        rotateX90.SetTRS(Vector3.zero, Quaternion.Euler(90, 0, 0), Vector3.one);

        Matrix4x4 scaleXY = Matrix4x4.identity;
        Vector3 scale = new Vector3(bounds.size.x / 2, -1, bounds.size.z / 2);
        scaleXY.SetTRS(Vector3.zero, Quaternion.identity, scale);

        Matrix4x4 m44ModelMatrix = Matrix4x4.identity;
        float[] m16 = modelMatrix.getArray();

        // getArray's 16 floats are copied index for index into Unity's column-major indexer.
        for (int i = 0; i < 16; i++) {
            m44ModelMatrix[i] = m16[i];
        }

        //mul
        Matrix4x4 m44 = parent_ltwTranform * scaleXY * rotateX90 * m44ModelMatrix;

        GetLive2DModelUnity().setMatrix(m44);
        live2DModel.draw();
        // Kept for DrawHitArea, which outlines hit areas in the same space as the drawn model.
        matrixHitArea = m44;
    }

    public Live2DModelUnity GetLive2DModelUnity() {
        return live2DModel;
    }

    public void DrawHitArea() {
        if (modelSetting == null) {
            return;
        }

        // Each hit area id from the JSON is outlined; ids with no draw data are skipped.
        int len = modelSetting.GetHitAreasNum();
        for (int i = 0; i < len; i++) {
            string drawID = modelSetting.GetHitAreaID(i);
            float left = 0.0f;
            float right = 0.0f;
            float top = 0.0f;
            float bottom = 0.0f;
            if (getSimpleRect(drawID, out left, out right, out top, out bottom)) {
                HitAreaUtil.DrawRect(matrixHitArea, left, right, top, bottom);
            }
        }
    }

    /// <summary>
    /// Returns the bounding box of a drawable's transformed points, or false with zeros when the id
    /// has no draw data.
    /// </summary>
    private bool getSimpleRect(string drawID, out float left, out float right, out float top, out float bottom) {
        int index = live2DModel.getDrawDataIndex(drawID);
        if (index < 0) {
            left = 0;
            right = 0;
            top = 0;
            bottom = 0;
            return false;
        }

        // Points alternate x then y in canvas units.
        float[] points = live2DModel.getTransformedPoints(index);
        // Minimums start at the canvas width and height and maximums at 0; points (100,50) and
        // (300,400) give L=100, R=300, B=50, T=400.
        float L = live2DModel.getCanvasWidth();
        float R = 0.0f;
        float B = live2DModel.getCanvasHeight();
        float T = 0.0f;
        int count = points.Length;
        for (int i = 0; i < count; i += 2) {
            float x = points[i];
            float y = points[i + 1];
            if (x < L) {
                L = x;
            }

            if (x > R) {
                R = x;
            }

            if (y < B) {
                B = y;
            }

            if (y > T) {
                T = y;
            }
        }

        // top receives the smallest y and bottom the largest, matching the y-down canvas.
        left = L;
        right = R;
        top = B;
        bottom = T;

        return true;
    }


    /// <summary>
    /// Touches go to the view, which exists only after a model has loaded.
    /// </summary>
    internal void TouchesBegan(Vector3 inputPos) {
        view.TouchesBegan(inputPos);
    }

    internal void TouchesMoved(Vector3 inputPos) {
        view.TouchesMoved(inputPos);
    }

    internal void TouchesEnded(Vector3 inputPos) {
        view.TouchesEnded(inputPos);
    }
}
