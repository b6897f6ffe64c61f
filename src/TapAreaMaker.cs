using UnityEngine;
using UnityEngine.UI;
using Spine42;
using Spine42.Unity;
using Spine42.Unity.AttachmentTools;

using LeoLuz.PlatformSelector.Runtime;
using LeoLuz.PlatformSelector.Runtime.Enumerators;
using System.Collections.Concurrent;
using TMPro;

/// <summary>
/// Has no members, so adding it to a GameObject adds no behaviour.
/// </summary>
public class TapAreaMaker : MonoBehaviour
{
}
