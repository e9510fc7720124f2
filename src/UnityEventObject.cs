/*
 * Serializable UnityEvent with one object argument, so Unity can store its listeners.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class UnityEventObject : UnityEvent<object>
{
}
