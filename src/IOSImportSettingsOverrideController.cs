/*
 * An empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class IOSImportSettingsOverrideController : MonoBehaviour
{

}
