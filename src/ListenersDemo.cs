/*
 * Demonstrates listening to TRIOManager's static events. While enabled it subscribes to
 * mark-influence, state-influence and message events, and at start it sends a test message. The S,
 * L and D keys save, load and remove the save data. Messages from marks and characters drive a
 * short demo chain, and the Command state's influence shows or hides a character's GeneralHat
 * object.
 */
using Sollaren;
using UnityEngine;

public class ListenersDemo : MonoBehaviour
{
    private void OnEnable()
    {
        TRIOManager.MarkInfluenceChangedRegister(OnChangeMarkInfluence);
        TRIOManager.StateInfluenceChangedRegister(OnStateInfluenceChanged);
        TRIOManager.OnMessageRegister(OnMessage);
    }

    private void OnDisable()
    {
        // Unregistering the same methods that OnEnable registered stops the callbacks while the
        // component is disabled.
        TRIOManager.MarkInfluenceChangedUnRegister(OnChangeMarkInfluence);
        TRIOManager.StateInfluenceChangedUnRegister(OnStateInfluenceChanged);
        TRIOManager.OnMessageUnRegister(OnMessage);
    }

    private void Start()
    {
        TRIOManager.TRIOMessage("testMessage", this);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            TRIOSaveSystem.Save();
            Debug.Log("Game is saved!");
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            TRIOSaveSystem.Load();
            Debug.Log("Last save is loaded!");
        }
        if (Input.GetKeyDown(KeyCode.D))
        {
            TRIOSaveSystem.RemoveSave();
            Debug.Log("Save data is removed!");
        }
    }

    private void OnMessage(string message, object sender)
    {
        Debug.Log("message: " + message + " - sender: " + sender);
        if (sender is Mark)
        {
            var mark = sender as Mark;

            // A mark that sends this message is suppressed, and its character gains Good
            // Commander. The character then sends its own message, which the TCharacter branch
            // below answers by logging the character's Name.
            if (message == "Message from TRIO Console")
            {
                mark.suppress(true, "testSuppressor");
                mark.Character.AddMark("Good Commander");
                mark.Character.TRIOMessage("Message from Character");
            }
        }

        if (sender is TCharacter)
        {
            var character = sender as TCharacter;

            if (message == "Message from Character")
            {
                Debug.Log(character.GetVariable<string>("Name"));
            }
        }
    }

    private void OnStateInfluenceChanged(TCharacter character, IState state, int influence, int oldInfluence)
    {
        if (state == "Command")
        {
            // The hat appears only at exactly 5 and hides only when influence falls from 5. For
            // example, 5 to 4 hides it, while 4 to 3 changes nothing.
            if (influence == 5)
            {
                var generalObject = character.GetVariable<GameObject>("GeneralHat");
                if (generalObject != null)
                {
                    generalObject.SetActive(true);
                }
            }

            else if (influence < 5 && oldInfluence == 5)
            {
                var generalObject = character.GetVariable<GameObject>("GeneralHat");
                if (generalObject != null)
                {
                    generalObject.SetActive(false);
                }
            }
        }
    }

    private void OnChangeMarkInfluence(TCharacter character, Mark mark, int changedInfluence)
    {
        var name = character.GetVariable<string>("Name");
    }

}
