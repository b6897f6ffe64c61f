/*
 * Declares an empty MonoBehaviour component that has no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine42;
using Spine42.Unity;
using Spine42.Unity.AttachmentTools;

using System.Collections.Concurrent;

public class TapAreaMaker : MonoBehaviour
{
}
