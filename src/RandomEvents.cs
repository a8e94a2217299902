/*
 * Runs a demo of random life events for TRIO characters. On start it names every non-player
 * character from a fixed list and schedules AddRandomEvents 3 to 9 seconds out. Each run picks
 * living characters to jail, marry or make sick, then sets the RandomEvents delay to 4 to 12
 * seconds. Marriage links two characters through Married marks that each point at the other
 * partner. OnMessage and OnAchievedMark react to mark messages and to death by unwinding marriages
 * and clearing marks.
 */
using System.Collections.Generic;
using UnityEngine;
using Sollaren;

namespace Sollaren
{
    public class Marriage
    {
        /// <summary>
        /// Removes the Married mark from both partners, reaching the spouse through the mark
        /// itself, and logs the divorce. A character without a Married mark is left unchanged.
        /// </summary>
        public static void Divorce(TCharacter character)
        {
            if (character.TryGetMark("Married", out Mark mark))
            {
                mark.Spouse.RemoveMark("Married");
                character.RemoveMark(mark);
                var name = character.GetVariable<string>("Name");
                // The names are read after the marks are removed, which works because the local
                // mark still references the spouse.
                var spouse = mark.Spouse.GetVariable<string>("Name");
                TRIOUI.Log($"<color=#FF8484>[Event] » </color>{name} and {spouse} are divorced.");
            }
        }

        public static void Married(TCharacter character, TCharacter spouse)
        {
            // Both partners must be unmarried and distinct by ID. AddRandomEvents can draw the
            // same character twice, and this check rejects that pair.
            if (!character.Marked("Married") && !spouse.Marked("Married") && character.ID != spouse.ID)
            {
                // The mark's existence is checked before either AddMark call, so a missing Married
                // mark stops the event before either partner changes.
                if (!TRIODatabase.Instance.MarkExist("Married"))
                {
                    return;
                }

                // Each mark records the other partner, which Divorce and the DeadSpouse message
                // later use to find the spouse.
                character.AddMark("Married").setSpouse(spouse);
                spouse.AddMark("Married").setSpouse(character);
                var name = character.GetVariable<string>("Name");
                var spouseName = spouse.GetVariable<string>("Name");
                TRIOUI.Log($"<color=#FF8484>[Event] » </color>{name} married {spouseName}.");
            }
        }
    }

    public class RandomEvents : TRIOMonoBehaviour
    {
        public bool something;
        /// <summary>
        /// Names are handed out in order to non-player characters, so at most 101 non-players can
        /// be named from this list.
        /// </summary>
        private string[] randomNames = new string[]{
        "Berengar", "Rosaline", "Janeta", "Hegelina", "Anastas",
        "Hamlyn", "Gerard", "Reinfridus", "Hancock", "Merewina",
        "Garin", "Tobyn", "Gifford", "Roley", "Tericius",
        "Magdalin", "Mathila", "Niel", "Teodbald", "Erart",
        "Emmelina", "Griseldis", "Ysabel", "Othes", "Othere",
        "Gunhild", "Hercules", "Rogger", "Xin", "Yunx",
        "Horikk", "HunZ", "Geng", "Funas", "Raddo",
        "Fuzda", "Tyfun", "Heiz", "Tooke", "Alaric",
        "Alba", "Alban", "Anabel", "Aldo", "Aquila",
        "Ambrose", "Argenta", "Anselm", "Beatrice", "Archibald",
        "Celestina", "August", "Clement", "Baldwin", "Damiana",
        "Balthasar", "Euphemia", "Barnabas", "Gervaise", "Bartholomew",
        "Gisela", "Benedict", "Gratiana", "Cassian", "Gregoria",
        "Castellan", "Guardia", "Chapman", "Guinevere", "Crispin",
        "Gwenllian", "Cyprian", "Honora", "Dunstan", "Idalia",
        "Edmund", "Idony", "Everard", "Laria", "Ferdinand",
        "Lavinia", "Florian", "Meliora", "Frost", "Mirabel",
        "Gavin", "Pacifica", "Giles", "Petra", "Godfrey",
        "Regina", "Godric", "Savia", "Hugh", "Sigrid",
        "Ivar", "Thora", "Ivo", "Viola", "Leopold",
        "Winifred"};

        public GameObject jailSpriteObject;

        private void Start()
        {
            int index = 0;
            foreach (var c in TRIOManager.Instance.Characters)
            {
                if (!c.GetVariable<bool>("IsPlayer"))
                {
                    c.SetVariable("Name", randomNames[index]);
                    index++;
                }
            }

            // The call is registered under the key RandomEvents, the same key AddRandomEvents
            // passes to SetDelay.
            TRIOUtils.DelayedCall("RandomEvents", Random.Range(3f, 9f), AddRandomEvents);
        }

        public override void OnMessage(string message, object sender)
        {
            if (sender is Mark)
            {
                var markSender = sender as Mark;
                Debug.Log("Sender: " + markSender.Name);
                Debug.Log("Message: " + message);

                if (message == "JailedPlayer" && jailSpriteObject != null)
                {
                    jailSpriteObject.SetActive(true);
                }
                if (message == "ReleasePlayerFromPrison" && jailSpriteObject != null)
                {
                    jailSpriteObject.SetActive(false);
                }
                if (message == "DeadSpouse")
                {
                    // This branch expects the sender's character to hold a Married mark. Both
                    // names are read first, then Divorce on the spouse removes the Married mark
                    // from both sides, and Divorce logs its own line before this one.
                    var spouseMark = markSender.Character.GetMark("Married");
                    var name = markSender.Character.GetVariable<string>("Name");
                    var spouse = spouseMark.Spouse.GetVariable<string>("Name");
                    Marriage.Divorce(spouseMark.Spouse);
                    TRIOUI.Log($"<color=#FF8484>[Event] » </color>Since {name} has died, {spouse} is single again.");
                }
            }

            else if (sender is TCharacter)
            {
                var characterSender = sender as TCharacter;

                Debug.Log("Sender: " + characterSender.ID);
                Debug.Log("Message: " + message);
            }
        }

        public override void OnSpeakSequence(TCharacter character, string text, SpeakState speakState)
        {
            // Only Talking carries text worth logging; other speak states log just the state.
            if (speakState == SpeakState.Talking)
            {
                Debug.Log($"Character({character.ID}) says: {text}");
            }
            else
            {
                Debug.Log($"Character({character.ID}) is: {speakState}");
            }
        }

        void AddRandomEvents()
        {
            var character = SelectRandomAliveCharacter();
            // The two draws are independent and come from the same living set, so character2 is
            // non-null whenever character is, and the two may be the same character.
            var character2 = SelectRandomAliveCharacter();
            // Range's int upper bound is exclusive, giving 0 to 3; cases 1 and 2 both marry, so
            // marriage has a 2 in 4 chance.
            // With no one alive there is no character to give an event to.
            switch (character == null ? -1 : Random.Range(0, 4))
            {
                case 0:
                    //Event 1: Jailed
                    character.AddMark("Jailed");
                    break;

                case 1:
                case 2:
                    //Event 2: Married
                    Marriage.Married(character, character2);
                    break;

                case 3:
                    //Event 3: Sick
                    character.AddMark("Sick");
                    break;
            }

            // Uses the same key as Start's DelayedCall, giving each run a fresh random gap of 4 to
            // 12 seconds.
            TRIOUtils.SetDelay("RandomEvents", Random.Range(4f, 12f));
        }

        TCharacter SelectRandomAliveCharacter()
        {
            //Select Random Alive Character
            var aliveCharacters = new List<TCharacter>();

            foreach (var c in TRIOManager.Instance.Characters)
            {
                if (!c.GetVariable<bool>("Death"))
                {
                    aliveCharacters.Add(c);
                }
            }
            // Null if every character is dead.
            var character = aliveCharacters.Count > 0 ? aliveCharacters[Random.Range(0, aliveCharacters.Count)] : null;
            return character;
        }

        public override void OnAchievedMark(TCharacter character, Mark mark)
        {
            if (mark == "Died")
            {
                // On death, every mark LiveMarks returns is removed from the character.
                foreach (var m in character.LiveMarks())
                {
                    character.RemoveMark(m);
                }
            }
        }

        public override void TSaveSystem_OnSave()
        {
            TRIOUI.Log("<color=#87F68B>The game has been successfully saved.</color>");
        }

        public override void TSaveSystem_OnLoad()
        {
            TRIOUI.Log("<color=#87F68B>The last save is loaded.</color>");
        }
    }
}
