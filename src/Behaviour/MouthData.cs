/*
 * Pairs a state name with an ILips instance; the constructor copies both arguments into the
 * fields.
 */
namespace Sollaren.Behaviour
{
    [System.Serializable]
    public struct MouthData
    {
        public string StateName;
        public ILips Lips;

        public MouthData(string stateName, ILips lips)
        {
            StateName = stateName;
            Lips = lips;
        }
    }
}
