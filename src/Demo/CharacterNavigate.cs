/*
 * Makes a NavMesh agent wander by sending it to a random point on the y = 0 plane at start and
 * again on each arrival.
 */
using UnityEngine;

namespace Sollaren.Demo
{
    public class CharacterNavigate : MonoBehaviour
    {
        private UnityEngine.AI.NavMeshAgent agent;

        private void Awake()
        {
            // Cached here so Start and Update can use it, which requires a NavMeshAgent on this
            // same object.
            agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        }

        private void Start()
        {
            agent.SetDestination(new Vector3(Random.Range(160, -160), 0, Random.Range(160, -160)));
        }

        private void Update()
        {
            // Under 0.1 units from the target counts as arrived.
            if (agent.remainingDistance < 0.1f)
            {
                agent.SetDestination(new Vector3(Random.Range(160, -160), 0, Random.Range(160, -160)));
                return;
            }
        }
    }
}
