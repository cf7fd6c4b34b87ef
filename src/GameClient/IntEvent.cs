/*
 * Serializable non-generic UnityEvent subclasses, so that int and float events can be assigned in
 * the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace GameClient
{
    [Serializable]
    public class IntEvent : UnityEvent<int>
    {
    }

    [Serializable]
    public class FloatEvent : UnityEvent<float>
    {
    }
}
