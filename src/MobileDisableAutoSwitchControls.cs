/*
 * Declares an empty MonoBehaviour with no fields or Unity callbacks.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MobileDisableAutoSwitchControls : MonoBehaviour
{
}
