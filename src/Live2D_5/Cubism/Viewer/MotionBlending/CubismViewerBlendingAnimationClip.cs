/*
 * Blends keyframed curves from one motion into a Cubism model. SetCurve records which child path,
 * component type and property each curve drives. Evaluate resolves each record against the model
 * and samples its curve at the given time. It blends that sample into the matching component's
 * value with the chosen mode and weight, and reports whether any resolved curve still has keys
 * after that time.
 */
using System;
using System.Collections.Generic;
using Live2D_5.Cubism.Core;
using Live2D_5.Cubism.Framework;
using Live2D_5.Cubism.Framework.MouthMovement;
using Live2D_5.Cubism.Rendering;
using Live2D_5.Cubism.Viewer.Part;
using Live2D_5.Cubism.Viewer.Parameters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Live2D_5.Cubism.Viewer.MotionBlending
{
    public class CubismViewerBlendingAnimationClip
    {
        /// <summary>
        /// Writes into target in place. currentValue is the curve sampled at the playback time, and
        /// firstFrameValue is the curve at time zero.
        /// </summary>
        private delegate void BlendFunction(ref float target, float currentValue, float firstFrameValue, float weight);

        public enum BlendMode
        {
            Overwrite = 0, Additive = 1
        }

        /// <summary>
        /// One curve and the component it drives. The path and type say what to look up, and the
        /// component fields hold what the lookup found. Evaluate blends into the first non-null
        /// destination in a fixed order.
        /// </summary>
        private struct AnimationCurveInfo
        {
            public string RelativePath;
            public Type TargetType;
            public string TargetPropertyName;
            public AnimationCurve Curve;
            public bool IsInitialized;
            public BlendFunction Blender;
            public CubismRenderController RenderController;
            public CubismEyeBlinkController EyeBlinkController;
            public CubismMouthController MouthController;
            public CubismParameter Parameter;
            public CubismViewerParameter ViewerParameter;
            public CubismPart Part;
            public CubismViewerPart ViewerPart;
        }

        private CubismViewerAnimator _animator;
        private List<AnimationCurveInfo> AnimationCurveInfoList
        {
            get { return _animationCurveInfoList; }
            set { _animationCurveInfoList = value; }
        }
        private List<AnimationCurveInfo> _animationCurveInfoList = new List<AnimationCurveInfo>();

        public CubismViewerBlendingAnimationClip()
        {
            // Needs a scene object named "GameObject" that has a CubismViewerAnimator;
            // GameObject.Find returns null when there is none.
            _animator = GameObject.Find("GameObject").GetComponent<CubismViewerAnimator>();
        }

        /// <summary>
        /// Adds the curve's change since time zero, scaled by weight, so a curve that sits at its
        /// first-frame value leaves the target as it is. Example: target 0.5, curve 0.8 now and 0.2
        /// at zero, weight 0.5 gives 0.5 + 0.6 × 0.5 = 0.8.
        /// </summary>
        private void AdditiveBlender(ref float target, float currentValue, float firstFrameValue, float weight)
        {
            target += (currentValue - firstFrameValue) * weight;
        }

        /// <summary>
        /// Linear mix of curve value and target: weight 1 replaces the target, and weight 0 keeps
        /// it. Example: target 0.2, curve 1.0, weight 0.25 gives 0.25 + 0.15 = 0.4.
        /// </summary>
        private void OverwriteBlender(ref float target, float currentValue, float firstFrameValue, float weight)
        {
            target = currentValue * weight + target * (1.0f - weight);
        }

        /// <summary>
        /// Only stores the binding; no lookup against a model happens until Evaluate.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            AnimationCurveInfoList.Add(new AnimationCurveInfo
            {
                RelativePath = relativePath,
                TargetType = type,
                TargetPropertyName = propertyName,
                Curve = curve,
                IsInitialized = false
            });
        }

        /// <summary>
        /// With useDefaultValue, each target is first reset before the blend. The controllers go to
        /// 1, and viewer parameters and parts go to their stored last value. The blend then starts
        /// from that base and not from what an earlier clip wrote.
        /// </summary>
        public bool Evaluate(float time, BlendMode blendMode, float weight, bool useDefaultValue, CubismModel targetModel)
        {
            bool returnValue = false;

            for (int i = 0; i < AnimationCurveInfoList.Count; i++)
            {
                var animationCurve = AnimationCurveInfoList[i];

                if (!animationCurve.IsInitialized)
                {
                    // An empty path means the model's own transform. A path that does not resolve
                    // skips the record, including the end-of-clip check below.
                    var transform = animationCurve.RelativePath == String.Empty ? targetModel.transform : targetModel.transform.Find(animationCurve.RelativePath);
                    if (transform == null)
                        continue;

                    var gameObject = transform.gameObject;

                    // A type not listed here, or a missing component, leaves the fields null, so
                    // no branch below writes anything for this record.
                    if (animationCurve.TargetType == typeof(CubismRenderController))
                    {
                        animationCurve.RenderController = gameObject.GetComponent<CubismRenderController>();
                    }
                    else if (animationCurve.TargetType == typeof(CubismEyeBlinkController))
                    {
                        animationCurve.EyeBlinkController = gameObject.GetComponent<CubismEyeBlinkController>();
                    }
                    else if (animationCurve.TargetType == typeof(CubismMouthController))
                    {
                        animationCurve.MouthController = gameObject.GetComponent<CubismMouthController>();
                    }
                    else if (animationCurve.TargetType == typeof(CubismParameter))
                    {
                        animationCurve.Parameter = gameObject.GetComponent<CubismParameter>();
                        animationCurve.ViewerParameter = gameObject.GetComponent<CubismViewerParameter>();
                    }
                    else if (animationCurve.TargetType == typeof(CubismPart))
                    {
                        animationCurve.Part = gameObject.GetComponent<CubismPart>();
                        animationCurve.ViewerPart = gameObject.GetComponent<CubismViewerPart>();
                    }

                    animationCurve.IsInitialized = true;
                }
                
                if(blendMode == BlendMode.Additive)
                    animationCurve.Blender = AdditiveBlender;
                else
                    animationCurve.Blender = OverwriteBlender;

                // Each branch passes the component field by ref, so the blender writes straight
                // into the component.
                if (animationCurve.RenderController != null)
                {
                    if (useDefaultValue)
                        animationCurve.RenderController.Opacity = 1f;
                    animationCurve.Blender.Invoke(
                        ref animationCurve.RenderController.Opacity,
                        animationCurve.Curve.Evaluate(time),
                        animationCurve.Curve.Evaluate(0f),
                        weight);
                }
                else if (animationCurve.EyeBlinkController != null)
                {
                    if (useDefaultValue)
                        animationCurve.EyeBlinkController.EyeOpening = 1f;
                    animationCurve.Blender.Invoke(
                        ref animationCurve.EyeBlinkController.EyeOpening,
                        animationCurve.Curve.Evaluate(time),
                        animationCurve.Curve.Evaluate(0f),
                        weight);
                }
                else if (animationCurve.MouthController != null)
                {
                    if (useDefaultValue)
                        animationCurve.MouthController.MouthOpening = 1f;
                    animationCurve.Blender.Invoke(
                        ref animationCurve.MouthController.MouthOpening,
                        animationCurve.Curve.Evaluate(time),
                        animationCurve.Curve.Evaluate(0f),
                        weight);
                }
                else if (animationCurve.ViewerParameter != null)
                {
                    if (useDefaultValue)
                        animationCurve.ViewerParameter.Value = animationCurve.ViewerParameter.LastValue;
                    animationCurve.Blender.Invoke(
                        ref animationCurve.ViewerParameter.Value,
                        animationCurve.Curve.Evaluate(time),
                        animationCurve.Curve.Evaluate(0f),
                        weight);
                }
                else if (animationCurve.ViewerPart != null)
                {
                    if (useDefaultValue)
                        animationCurve.ViewerPart.Opacity = animationCurve.ViewerPart.LastOpacity;
                    animationCurve.Blender.Invoke(
                        ref animationCurve.ViewerPart.Opacity,
                        animationCurve.Curve.Evaluate(time),
                        animationCurve.Curve.Evaluate(0f),
                        weight);
                }

                // A curve with no keys does not count. Example: with the last key at 2.0 and time
                // 1.5 this adds true, and at time 2.0 it adds false.
                if (animationCurve.Curve.keys.Length > 0)
                {
                    returnValue |= time < animationCurve.Curve.keys[animationCurve.Curve.keys.Length - 1].time;
                }
            }
            
            return returnValue;
        }
    }
}
