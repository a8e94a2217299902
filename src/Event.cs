/*
 * Declares the namespace's shared enumerations, plus a serializable struct pairing a KeyCode with
 * a button name.
 */
using System;
using Sollaren.Behaviour;
using UnityEngine;

namespace Sollaren
{
    public enum IClass { Event, Trait }
    [Serializable]
    public struct TRIOKey { public KeyCode key; public string button; }
    /// <summary>
    /// The leading underscores are needed because C# identifiers cannot begin with a digit.
    /// </summary>
    public enum AudioMode { _2D, _3D }
    public enum SpeakState { Talking, Waiting, Screaming }
    public enum VariableType { String, Object, Float, Int, Bool }
    public enum MenuState { Closed, Menu, Characters, Events, Traits }
    public enum TLog { Log, Error, Warning }
    public enum LoopType { Normal, PingPong }
    /// <summary>
    /// A member may share its enum's name, so State.State compiles.
    /// </summary>
    public enum State { State, Trait }
    public enum Reason { Removed, Forgotten, Killed, Spent, Reload }
    public enum InfluenceType { Fixed, Stackable }
}
