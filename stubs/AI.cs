// Stand-in for the Unity engine (UnityEngine.AI and UnityEngine.SceneManagement): not part of the
// project's own code. The agent walks straight on the plane (no navigation mesh, no obstacles).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> all = new List<NavMeshAgent>();
        [SerializeField] float m_Speed = 3.5f;
        bool hasDestination;

        public NavMeshAgent() => all.Add(this);

        public float speed { get => m_Speed; set => m_Speed = value; }
        public Vector3 destination { get; private set; }
        public float remainingDistance => hasDestination ? Vector2.Distance(Flat(transform.position), Flat(destination)) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            return true;
        }

        static Vector2 Flat(Vector3 v) => new Vector2(v.x, v.z);

        /// <summary>
        /// Moves each agent toward its destination at its speed, keeping its height.
        /// </summary>
        internal static void Tick(float dt)
        {
            all.RemoveAll(a => a.destroyed);
            foreach (NavMeshAgent a in all.Where(a => a.hasDestination && a.isActiveAndEnabled))
            {
                Vector3 p = a.transform.position;
                a.transform.position = Vector3.MoveTowards(p, new Vector3(a.destination.x, p.y, a.destination.z), a.m_Speed * dt);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
