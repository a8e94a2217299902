/*
 * Tags any TCharacter staying inside this trigger with a "Last Seen At" mark carrying the zone's
 * name.
 */
using Sollaren;
using UnityEngine;

namespace Sollaren.Demo
{
    public class Zone : MonoBehaviour
    {
        void OnTriggerStay(Collider other)
        {
            if (other.TryGetComponent(out TCharacter c))
                c.AddMark("Last Seen At", -1).setDescription(name ?? "");
        }
    }
}
