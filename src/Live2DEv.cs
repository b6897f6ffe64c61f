/*
 * Gives a Live2D model on the same GameObject tap, flick and shake reactions. It borrows the
 * setting, view, model and model matrix from the sibling Live2DModelCtrl, and plays a random
 * motion from a named group on the sibling Live2dMotionPlayer. Hit testing turns a named area such
 * as "head" into a drawable ID. It then computes that drawable's axis-aligned bounding box and
 * checks the point after mapping it back through the model matrix.
 */
using UnityEngine;

public class Live2DEv : MonoBehaviour
{
    //模型设置
    public Live2DModelCtrl modelComponent;
    ModelSetting modelSetting;
    LAppView1 view;
    public live2d.Live2DModelUnity live2DModel;
    public live2d.framework.L2DModelMatrix modelMatrix;

    void Start()
    {
        InitModel();
    }

    /// <summary>
    /// Copies the controller's current references. If they were not yet set, the public methods
    /// call this again while view is still null.
    /// </summary>
    private void InitModel()
    {
        modelComponent = GetComponent<Live2DModelCtrl>();
        modelSetting = modelComponent.modelSetting;
        view = modelComponent.view;
        live2DModel = modelComponent.live2DModel;
        modelMatrix = modelComponent.modelMatrix;
    }

    public void TestTouced(Vector3 inputPos)
    {
        if (view == null)
        {
            InitModel();
        }

        if (view != null)
        {
            view.TouchesEnded(inputPos);
        }
    }

    /// <summary>
    /// Returns true only when id matches a hit-area name and the point lies in that area's drawable
    /// box. The first matching name wins, and an unknown name or a missing setting gives false.
    /// </summary>
    public bool HitTest(string id, float testX, float testY)
    {
        if (view == null)
        {
            InitModel();
        }

        if (modelSetting == null)
        {
            return false;
        }
        int num = modelSetting.GetHitAreasNum();
        for (int i = 0; i < num; i++)
        {
            if (id.Equals(modelSetting.GetHitAreaName(i)))
            {
                string drawID = modelSetting.GetHitAreaID(i);
                return this.hitTestSimple(drawID, testX, testY);
            }
        }
        return false;
    }

    public void FlickEvent(float x, float y)
    {
        if (LAppDefine.DEBUG_LOG)
        {
            Debug.Log("flick x:" + x.ToString() + " y:" + y.ToString());
        }
        if (HitTest("head", x, y))
        {
            if (LAppDefine.DEBUG_LOG)
            {
                Debug.Log("Flick face");
            }
            GetComponent<Live2dMotionPlayer>().PlayRandomMotion("flick_head", 2);
        }
    }

    /// <summary>
    /// Areas are tried in the order head, body, leg, so a point inside both head and body plays
    /// only the head motion. The result is true even when nothing was hit.
    /// </summary>
    public bool TapEvent(float x, float y)
    {
        if (LAppDefine.DEBUG_LOG)
        {
            Debug.Log("tapEvent view x:" + x.ToString() + " y:" + y.ToString());
        }

        if (HitTest("head", x, y))
        {
            if (LAppDefine.DEBUG_LOG)
            {
                Debug.Log("Tapped face");
            }
            GetComponent<Live2dMotionPlayer>().PlayRandomMotion("tap_head", 2);
        }
        else if (HitTest("body", x, y))
        {
            if (LAppDefine.DEBUG_LOG)
            {
                Debug.Log("Tapped body");
            }
            GetComponent<Live2dMotionPlayer>().PlayRandomMotion("tap_body", 2);
        }
        else if (HitTest("leg", x, y))
        {
            if (LAppDefine.DEBUG_LOG)
            {
                Debug.Log("Tapped leg");
            }
            GetComponent<Live2dMotionPlayer>().PlayRandomMotion("tap_leg", 2);
        }

        return true;
    }

    public void ShakeEvent()
    {
        if (LAppDefine.DEBUG_LOG)
        {
            Debug.Log("Shake Event");
        }
        GetComponent<Live2dMotionPlayer>().PlayRandomMotion("shake", 3);
    }

    private bool getSimpleRect(string drawID, out float left, out float right, out float top, out float bottom)
    {
        int index = live2DModel.getDrawDataIndex(drawID);
        if (index < 0)
        {
            left = 0;
            right = 0;
            top = 0;
            bottom = 0;
            return false;
        }

        float[] pos = live2DModel.getTransformedPoints(index);
        float minX = live2DModel.getCanvasWidth();
        float maxX = 0;
        float minY = live2DModel.getCanvasHeight();
        float maxY = 0;

        // pos holds x,y pairs side by side, so the loop steps by two. The box starts from the
        // canvas size and zero, then shrinks or grows to the extreme vertices.
        for (int j = 0; j < pos.Length; j = j + 2)
        {
            float x = pos[j];
            float y = pos[j + 1];
            if (x < minX)
            {
                minX = x;
            }

            if (x > maxX)
            {
                maxX = x;
            }

            if (y < minY)
            {
                minY = y;
            }

            if (y > maxY)
            {
                maxY = y;
            }
        }

        left = minX;
        right = maxX;
        top = minY;
        bottom = maxY;

        return true;
    }

    private bool hitTestSimple(string drawID, float testX, float testY)
    {
        float left = 0;
        float right = 0;
        float top = 0;
        float bottom = 0;
        if (!getSimpleRect(drawID, out left, out right, out top, out bottom))
        {
            return false;
        }
        float tx = modelMatrix.invertTransformX(testX);
        float ty = modelMatrix.invertTransformY(testY);
        // Edges count as hits: with left 10 and right 20, a point at tx 20 passes.
        return left <= tx && tx <= right && top <= ty && ty <= bottom;
    }

}
