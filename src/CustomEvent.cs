/*
 * Concrete serializable UnityEvent subclasses, so callbacks taking a string, int or MonoBehaviour
 * can be wired in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class StringUnityEvent : UnityEvent<string> {}
[System.Serializable]
public class IntUnityEvent : UnityEvent<int> {}
[System.Serializable]
public class MonoUnityEvent : UnityEvent<MonoBehaviour> {}
