// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// Box colliders and trigger messages; no forces or rigid bodies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public Collider() => all.Add(this);

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        internal virtual bool Overlaps(Collider other) => false;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        Vector3 Min => transform.position + m_Center - Half;
        Vector3 Max => transform.position + m_Center + Half;
        Vector3 Half => new Vector3(m_Size.x * transform.localScale.x, m_Size.y * transform.localScale.y, m_Size.z * transform.localScale.z) / 2f;

        internal override bool Overlaps(Collider other) => other is BoxCollider b
            && Min.x <= b.Max.x && b.Min.x <= Max.x && Min.y <= b.Max.y && b.Min.y <= Max.y && Min.z <= b.Max.z && b.Min.z <= Max.z;
    }

    public static class Physics
    {
        /// <summary>
        /// One physics step: each trigger sends OnTriggerStay to its object's scripts for every
        /// collider overlapping it, and to that collider's scripts, as Unity does.
        /// </summary>
        internal static void Step()
        {
            Collider.all.RemoveAll(c => c.destroyed);
            List<Collider> live = Collider.all.Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
            foreach (Collider trigger in live.Where(c => c.isTrigger))
            {
                foreach (Collider other in live)
                {
                    if (other.gameObject == trigger.gameObject || !trigger.Overlaps(other)) continue;
                    Send(trigger.gameObject, other);
                    Send(other.gameObject, trigger);
                }
            }
        }

        static void Send(GameObject target, Collider other)
        {
            foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
            {
                if (script.awoken) Engine.Call(script, "OnTriggerStay", other);
            }
        }
    }
}
