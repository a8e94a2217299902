/*
 * Serializable records: a Line pairs a name and text with audio and two flags, and a Sequence
 * lists line names in order.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Sollaren
{
    [System.Serializable]
    public class Line
    {
        public string Name;
        [TextArea]
        public string Content;
        public AudioClip AudioClip;
        public AudioSource source;

        public bool Immediately = false;
        public bool _2D = false;
        public Line(string name)
        {
            Name = name;
        }
    }

    [System.Serializable]
    public class Sequence
    {
        public string Name;
        /// <summary>
        /// These are names, not Line objects; TRIOManager.Line resolves each one.
        /// </summary>
        public List<string> Lines = new List<string>();


        public Sequence(string name)
        {
            Name = name;
        }
    }
}
