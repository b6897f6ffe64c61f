// Stand-in of the Cubism 5 SDK for Unity (Live2D_5.Cubism.Framework.LookAt): parameters that follow
// a target.
using Live2D_5.Cubism.Core;
using UnityEngine;

namespace Live2D_5.Cubism.Framework.LookAt
{
    /// <summary>
    /// What the model looks at (CubismGemLookTarget:8-38): GetPosition gives the point, -1..1 on
    /// each axis around the centre; IsActive false means look straight ahead.
    /// </summary>
    public interface ICubismLookTarget
    {
        Vector3 GetPosition();
        bool IsActive();
    }

    /// <summary>
    /// Which axis of the target's position drives a parameter; the value is the index of the row's
    /// "SourceAxis" dropdown (CubismGemLookController:230,371-385).
    /// </summary>
    public enum CubismLookAxis { X, Y }

    /// <summary>
    /// Marks a parameter that follows the look target (CubismGemLookController:184 adds it, :192
    /// removes it). Its value is Factor x the Axis of the look position.
    /// </summary>
    public class CubismLookParameter : MonoBehaviour
    {
        /// <summary>Axis of the position that drives the parameter (CubismGemLookController:230).</summary>
        public CubismLookAxis Axis;

        /// <summary>Scale, negative to reverse (CubismGemLookController:208-216,244).</summary>
        public float Factor;
    }

    /// <summary>
    /// On the model's root object (CubismGemLookController:278,291). While enabled, after the frame's
    /// Update it moves a goal, damped, toward the position of Target's ICubismLookTarget taken into
    /// the model's space (zero when the target is not active) and blends Factor x axis of it into
    /// each parameter carrying a CubismLookParameter, by BlendMode. The goal follows with a critically
    /// damped spring of 0.15 s (Mathf.SmoothDamp).
    /// </summary>
    public class CubismLookController : MonoBehaviour
    {
        /// <summary>Additive in the viewer (CubismGemLookController:308).</summary>
        public CubismParameterBlendMode BlendMode;

        /// <summary>The object carrying the ICubismLookTarget (CubismGemLookController:309).</summary>
        public GameObject Target;

        /// <summary>
        /// Finds again the CubismLookParameters under the model, after rows were switched on or off
        /// (CubismGemLookController:194).
        /// </summary>
        public void Refresh()
        {
            _parameters = GetComponentsInChildren<CubismLookParameter>();
        }

        private const float Damping = 0.15f;

        private CubismLookParameter[] _parameters;

        private Vector3 _goal, _velocity;

        private void LateUpdate()
        {
            var target = Target != null ? Target.GetComponent<ICubismLookTarget>() : null;
            var position = target != null && target.IsActive() ? transform.InverseTransformPoint(target.GetPosition()) : Vector3.zero;
            _goal.x = Mathf.SmoothDamp(_goal.x, position.x, ref _velocity.x, Damping, float.PositiveInfinity, Time.deltaTime);
            _goal.y = Mathf.SmoothDamp(_goal.y, position.y, ref _velocity.y, Damping, float.PositiveInfinity, Time.deltaTime);
            if (_parameters == null)
            {
                Refresh();
            }
            foreach (var lookParameter in _parameters)
            {
                var parameter = lookParameter != null ? lookParameter.GetComponent<CubismParameter>() : null;
                if (parameter != null)
                {
                    parameter.BlendToValue(BlendMode, lookParameter.Factor * (lookParameter.Axis == CubismLookAxis.Y ? _goal.y : _goal.x));
                }
            }
        }
    }
}
