/*
 * Shows a state or trait name with a coloured influence suffix, and its description. The
 * description line is hidden when it is blank after trimming.
 */
using TMPro;
using UnityEngine;

namespace Sollaren
{
    public class StateAndTraitContent : MonoBehaviour
    {
        [SerializeField]private TextMeshProUGUI nameField;
        [SerializeField]private TextMeshProUGUI descriptionField;
        
        public void Setup(IState state, int influence)
        {
            nameField.text = state.Name;
            // Zero adds nothing, even for percent states. Otherwise percent states put the sign
            // before a percent mark, so -5 gives -%5 in red. Other states show +5 in green or -5
            // in red, where the minus comes from ToString.
            nameField.text += influence < 0 && state.percentNumber ? $"<size=24><color=#FF5F49> -%{Mathf.Abs(influence).ToString()}</color></size>"
                : influence > 0 && state.percentNumber ? $"<size=24><color=#87F68B> +%{Mathf.Abs(influence).ToString()}</color></size>"
                : influence == 0 ? string.Empty
                : influence > 0 ? $"<size=24><color=#87F68B> +{influence.ToString()}</color></size>"
                : $"<size=24><color=#FF5F49> {influence.ToString()}</color></size>";

            string descriptionText = state.Description.Trim();
            if (string.IsNullOrEmpty(descriptionText))
            {
                descriptionField.gameObject.SetActive(false);
            }
            else
            {
                descriptionField.text = descriptionText;
                descriptionField.gameObject.SetActive(true);
            }
        }
    }
}
