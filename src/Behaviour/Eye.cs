/*
 * Declares eye and pupil kinds, the blink modes, and a serializable pair of eye and pupil
 * transforms.
 */
using System;
using UnityEngine;

namespace Sollaren.Behaviour
{
    public enum EyeType
    {
        Eye,
        Pupil
    }

    public enum BlinkBehaviour
    {
        Animated,
        Sprite,
        Scaling
    }

    [Serializable]
    public struct EyeObjects
    {
        public Transform EyeObject;
        public Transform PupilObject;
    }
}
