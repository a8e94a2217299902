/*
 * Property attribute that carries a replacement label in NewName, fixed at construction.
 */
using UnityEngine;

namespace Sollaren
{
    public class RenameAttribute : PropertyAttribute
    {
        public string NewName { get; private set; }

        public RenameAttribute(string name)
        {
            NewName = name;
        }
    }
}
