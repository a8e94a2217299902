/*
 * A clickable entry for one character. Awake wires the Button on the same GameObject to
 * TRIOUI.Instance.SelectCharacter, and Setup stores the character and shows its "Name" variable in
 * upper case.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sollaren
{
    public class CharacterContent : MonoBehaviour
    {
        [HideInInspector]public TCharacter character;
        [SerializeField] public TextMeshProUGUI nameField;
        public string nameVariable;
        
        private Button btn;
        private void Awake()
        {
            // Awake needs a Button on this GameObject, since the listener is added to whatever
            // GetComponent returns.
            btn = GetComponent<Button>();
            btn.onClick.AddListener(onClick);
        }

        private void onClick()
        {
            TRIOUI.Instance.SelectCharacter(character);
        }

        public void Setup(TCharacter character)
        {
            this.character = character;
            nameVariable = character.GetVariable<string>("Name");
            
            nameField.SetText(nameVariable.ToUpper());
        }
    }
}
