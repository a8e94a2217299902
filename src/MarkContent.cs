/*
 * Fills a detail panel for one Mark. Setup stores the mark, and LoadData writes the name, icon,
 * description with character links, positive and negative state lists, suppression, trigger and
 * remaining-time fields. Update refreshes the countdown every frame. Enabling the panel schedules
 * a LoadData 0.1 seconds later under a key built from the mark's UniqueID, and disabling stops the
 * call named with the current mark's UniqueID.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sollaren
{
    public class MarkContent : MonoBehaviour
    {
        [SerializeField]private TextMeshProUGUI nameField;
        [SerializeField]private Image iconField;
        [SerializeField]private TextMeshProUGUI descriptionField;
        [SerializeField]private TextMeshProUGUI positiveField;
        [SerializeField]private TextMeshProUGUI negativeField;
        [SerializeField]private TextMeshProUGUI remainingField;
        [SerializeField]private TextMeshProUGUI suppressField;
        [SerializeField]private TextMeshProUGUI triggerField;
        
        /// <summary>
        /// This is set only through Setup and is null until then; LoadData and Update do nothing
        /// while it is null.
        /// </summary>
        public Mark currentMark { get; protected set; }
        
        private void Awake()
        {
            // Clear empties the text fields; LoadData returns at once unless a mark has already
            // been set.
            Clear();
            LoadData();
        }

        private void OnEnable()
        {
            // The delay lets the panel refresh after it is shown; the lambda reads currentMark
            // when it runs, not when it is scheduled.
            TRIOUtils.DelayedCall($"UpdateMarkContent_{currentMark?.UniqueID}", 0.1f, () => {LoadData();});
        }

        private void OnDisable()
        {
            TRIOUtils.StopCall($"UpdateMarkContent_{currentMark?.UniqueID}");
        }

        public void Clear()
        {
            nameField.text        = string.Empty;
            descriptionField.text = string.Empty;
            positiveField.text    = string.Empty;
            negativeField.text    = string.Empty;
            remainingField.text   = string.Empty;
            suppressField.text    = string.Empty;
            triggerField.text     = string.Empty;
        }

        public void Setup(Mark mark)
        {
            currentMark = mark;
        }

        public void LoadData()
        {
            if (currentMark == null) return;

            string markName = currentMark.Name;
            // An Influence above 1 is appended in green, so Influence 3 gives Name(3); a value of
            // 0 or 1 shows no count.
            if (currentMark.Influence > 1) { markName = $"{markName}<color=#87F68B>({currentMark.Influence.ToString()})</color>"; }
            // Increasing wins over decreasing if both are set; if neither is set, the name is left
            // bare.
            nameField.SetText(currentMark.IsIncreasing ? $"{markName} ▲" : currentMark.IsDecreasing ? $"{markName} ▼" : markName);
            if (currentMark.Icon != null) {iconField.sprite = currentMark.Icon;}
            
            string description = currentMark.Description;
            // Every character name in the description becomes a coloured link, which Link turns
            // into character selection on click. Longest names go first and only whole words
            // outside tags and links already placed are replaced.
            foreach (TCharacter c in TRIOManager.Instance.Characters.OrderByDescending(other => other.GetVariable<string>("Name").Length))
            {
                string cName = c.GetVariable<string>("Name");
                // The longest-first order matters. With the names Red Fox and Red, Red Fox becomes
                // a link first; the later Red match inside it is followed by </link> and is
                // rejected by the last lookahead. Link IDs are character IDs, which Link resolves
                // on click.
                description = Regex.Replace(description, $@"(?<!\w){Regex.Escape(cName)}(?!\w)(?![^<]*(>|</link>))", match => TRIOEditor.Color(TRIOEditor.Link(c.ID, cName), "#FFC690"));
            }
            descriptionField.SetText(description);
            
            positiveField.text = string.Empty;
            // An empty list hides the field; otherwise the loop shows it again.
            if (currentMark.PositiveStates.Count == 0) { positiveField.gameObject.SetActive(false); } 
            
            for (int i = 0; i < currentMark.PositiveStates.Count; i++)
            {
                string alteration = currentMark.Suppressed
                    ? $"<s>{currentMark.PositiveStates[i]}(+{currentMark.PositiveInfluence.ToString()})</s>"
                    : $"{currentMark.PositiveStates[i]}(+{currentMark.PositiveInfluence.ToString()})";
                
                // Entries are joined with slashes, so states A and B with PositiveInfluence 2 give
                // A(+2) / B(+2). A suppressed mark strikes each entry through.
                positiveField.text += i != currentMark.PositiveStates.Count - 1 ? alteration + " / " : alteration;
                
                positiveField.gameObject.SetActive(true);
            }

            negativeField.text = string.Empty;
            if (currentMark.NegativeStates.Count == 0) { negativeField.gameObject.SetActive(false); } 
            
            for (int i = 0; i < currentMark.NegativeStates.Count; i++)
            {
                string alteration = currentMark.Suppressed
                    ? $"<s>{currentMark.NegativeStates[i]}({currentMark.NegativeInfluence.ToString()})</s>"
                    : $"{currentMark.NegativeStates[i]}({currentMark.NegativeInfluence.ToString()})";
                
                negativeField.text += i != currentMark.NegativeStates.Count - 1 ? alteration + " / " : alteration;
                
                negativeField.gameObject.SetActive(true);
            }
            
            if (currentMark.Suppressed)
            {
                suppressField.SetText($"Suppressed by {currentMark.Suppressor}");
                suppressField.gameObject.SetActive(true);
            }
            else { suppressField.gameObject.SetActive(false); }

            // The field is shown only when this mark is its character's current trigger.
            if (currentMark.Character.CurrentTrigger == currentMark)
            {
                triggerField.gameObject.SetActive(true);
                triggerField.SetText($"Triggers the {currentMark.TriggerState}");
            }
            else { triggerField.gameObject.SetActive(false); }
            
            // Only visibility is set here; Update writes the countdown text every frame.
            if (currentMark.IsTemporary) { remainingField.gameObject.SetActive(true);}
            else { remainingField.gameObject.SetActive(false); }
        }
        
        private void Update()
        {
            if (currentMark == null) return;
            
            if (currentMark.IsTemporary) {remainingField.text = $"Remaining Time: {TRIOUtils.TimeSpan(currentMark.RemainingTime)}s";}
        }
    }
}
