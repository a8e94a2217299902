/*
 * Fills a TextMeshPro label with a character's values. SelectCharacter restores the template from
 * originalText and replaces each [int:var=Name], [string:var=Name] and [float:var=Name] token with
 * the named variable read through GetVariable. Awake runs it once with the serialized character,
 * and each later call re-renders from the untouched template.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sollaren
{
    public class TRIOFormat : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textMeshPro;
        public TCharacter selectedCharacter;
        [TextArea] public string originalText;

        private void Awake()
        {
            SelectCharacter(selectedCharacter);
        }

        public void SelectCharacter(TCharacter character)
        {
            // A null character leaves both the label and selectedCharacter unchanged, so an unset
            // field at Awake keeps whatever text the label already had.
            if (character == null) return;

            selectedCharacter = character;
            textMeshPro.text = originalText;

            // Matches are collected before any edit, and IndexOf then finds the first remaining
            // copy of each token, so repeated identical tokens are replaced one by one. For
            // example, "HP [int : var=Health]" with Health 12 becomes "HP 12".
            MatchCollection matchesInt = Regex.Matches(textMeshPro.text, @"(\[int\s*:\s*var=)(.*?)(\s*\])");

            foreach (Match match in matchesInt)
            {
                // The lookbehind and lookahead extract just the name. The lazy group stops before
                // trailing spaces and the closing bracket.
                Match match_name = Regex.Match(match.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                if (match_name.Success)
                {
                    var _index = textMeshPro.text.IndexOf(match.Value);
                    textMeshPro.text = textMeshPro.text.Remove(_index, match.Value.Length);

                    textMeshPro.text = textMeshPro.text.Insert(_index,
                        selectedCharacter.GetVariable<int>(match_name.Value).ToString());
                }
            }

            MatchCollection matchesString = Regex.Matches(textMeshPro.text, @"(\[string\s*:\s*var=)(.*?)(\s*\])");

            foreach (Match match in matchesString)
            {
                Match match_name = Regex.Match(match.Value, @"(?<=\[string\s*:\s*var=)(.*?)(?=\s*\])");
                if (match_name.Success)
                {
                    var _index = textMeshPro.text.IndexOf(match.Value);
                    textMeshPro.text = textMeshPro.text.Remove(_index, match.Value.Length);

                    textMeshPro.text = textMeshPro.text.Insert(_index,
                        selectedCharacter.GetVariable<string>(match_name.Value));
                }
            }

            MatchCollection matchesFloat = Regex.Matches(textMeshPro.text, @"(\[float\s*:\s*var=)(.*?)(\s*\])");

            foreach (Match match in matchesFloat)
            {
                Match match_name = Regex.Match(match.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                if (match_name.Success)
                {
                    var _index = textMeshPro.text.IndexOf(match.Value);
                    textMeshPro.text = textMeshPro.text.Remove(_index, match.Value.Length);

                    // The float's text follows the current culture's number formatting.
                    textMeshPro.text = textMeshPro.text.Insert(_index,
                        selectedCharacter.GetVariable<float>(match_name.Value).ToString());
                }
            }
        }
    }
}
