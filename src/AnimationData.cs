/*
 * Unity asset type that holds four animation clip references, assigned in the editor.
 */
using UnityEngine;

namespace Sollaren
{
    public class AnimationData : ScriptableObject
    {
        public AnimationClip Idle;
        public AnimationClip Normal;
        public AnimationClip Speak_O;
        public AnimationClip OpenMouth;
    }
}
