/*
 * Holds an eye's world position, its local offset and the sprite shown normally, all set together
 * by the one constructor.
 */
using UnityEngine;

namespace Sollaren.Behaviour
{
    public struct EyeComponent
    {
        public Vector3 Position;
        public Vector3 LocalPosition;
        public Sprite NormalSprite;
        public EyeComponent(Vector3 center, Vector3 local, Sprite normalSprite)
        {
            Position = center;
            LocalPosition = local;
            NormalSprite = normalSprite;
        }
    }
}
