/*
 * Recolours this object when a mark named after one of five "Born" colours arrives. Awake caches
 * the TCharacter and Renderer on the same GameObject, Start hands OnMark to both mark registration
 * calls, and OnMark picks a colour by the mark name.
 */
using Sollaren;
using UnityEngine;

namespace Sollaren.Demo
{
    public class CubeCharacter : MonoBehaviour
    {
        /// <summary>
        /// Colour components are 0–1 floats, and alpha defaults to 1.
        /// </summary>
        Color redBorn = new(1f, 0f, 0f);
        Color blueBorn = new(0.259434f, 0.2873555f, 1f);
        Color yellowBorn = new(1f, 0.7603418f, 0f);
        Color pinkBorn = new(1f, 0f, 0.7591519f);
        Color greenBorn = new(0.2377037f, 0.5566037f, 0f);

        TCharacter Character;
        Renderer Renderer;

        void Awake()
        {
            Character = GetComponent<TCharacter>();
            Renderer = GetComponent<Renderer>();
        }

        public void Start()
        {
            Character.AchievedMarkRegister(OnMark);
            Character.LoadMarkRegister(OnMark);
        }

        void OnMark(Mark mark)
        {
            // Names must match exactly, including case and spacing; any other mark leaves the
            // current colour unchanged.
            switch (mark.Name)
            {
                case "Born Red":
                    Renderer.material.color = redBorn;
                    break;
                
                case "Born Blue":
                    Renderer.material.color = blueBorn;
                    break;

                case "Born Yellow":
                    Renderer.material.color = yellowBorn;
                    break;

                case "Born Pink":
                    Renderer.material.color = pinkBorn;
                    break;

                case "Born Green":
                    Renderer.material.color = greenBorn;
                    break;
            }
        }

    }
}
