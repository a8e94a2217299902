/*
 * Serializable settings for one named eye state: whether it tracks, within what radius, and
 * whether it blinks, with the closed-eye sprite, a blink duration and a blink timer. The
 * constructor copies each argument into the matching field and does nothing else.
 */
using UnityEngine;

namespace Sollaren.Behaviour
{
    [System.Serializable]
    public class EyeHarmony //EYE HARMONIES
    {
        public string stateName;
        public bool Tracking;
        public float EyeTrackingRadius;
        public bool _Blink;
        public Sprite closedEyeImage;
        public float BlinkDuration;
        public float BlinkTimer;       
        public EyeHarmony(string _stateName, bool _tracking, float _trackRadius, bool _blink, Sprite _closedEyeImg, float _blinkDuration, float _blinkTimer)
        {
            stateName = _stateName;
            Tracking = _tracking;
            EyeTrackingRadius = _trackRadius;
            _Blink = _blink;
            closedEyeImage = _closedEyeImg;
            BlinkDuration = _blinkDuration;
            BlinkTimer = _blinkTimer;
        }
    }
}
