/*
 * Tracks an influence value for one state, plus a set of mark and influence pairs. Reads clamp the
 * value to the state's MinInfluence to MaxInfluence range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sollaren
{
	public class IReadData
	{
        public IState State;
        public int Influence
        {
            get
            {
                // State must be set before reading. The stored value stays unclamped, so setting
                // 12 with MaxInfluence 10 reads back as 10.
                return Mathf.Clamp(_influence, State.MinInfluence, State.MaxInfluence);
            }
            set
            {
                _influence = value;
            }
        }
        int _influence;
        public HashSet<IMarkData> Marks = new HashSet<IMarkData>();
        public IReadData(IState state)
        {
            State = state;
            Influence = 0;
        }
    }

    public struct IMarkData
    {
        public Mark Mark;
        public int Influence;
        public IMarkData(Mark mark, int influence)
        {
            Mark = mark;
            Influence = influence;
        }
    }
}
