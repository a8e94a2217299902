/*
 * Serializable containers for the save data. RootParent holds one Roots entry per character,
 * matched by ID, with its state, temporary-state flag and duration, marks and overridden
 * variables.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sollaren
{
    [System.Serializable]
    public class RootParent
    {
        [SerializeField] public List<Roots> characterData = new List<Roots>();
    }

    [System.Serializable]
    public class Roots
    {
        public string ID;
        public IState State;
        public bool temporaryState;
        public float temporaryDuration;
        public List<Mark> Marks = new List<Mark>();
        public List<Variable> Variables = new List<Variable>();
    }
}
