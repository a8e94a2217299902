/*
 * Builds the TRIOUI hierarchy from plain RectTransform nodes. Build sets up the root with keys and
 * sounds, then each page and the chat box, and hides the menu pages before returning. Rows for
 * characters, events, traits, states and chat messages are inactive templates under their list
 * nodes. Their text fields are wired through public fields or, where private, through
 * Engine.SetField. Button, Text, Template and Node are the shared building blocks, and DemoScene
 * reuses Button afterwards.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sollaren.Example
{
    /// <summary>
    /// The in-game menu and chat log, built in code as a scene would hold them: each list's
    /// template is the hidden first child of its parent.
    /// </summary>
    public static class Menu
    {
        public static TRIOUI Build(TCharacter mainCharacter)
        {
            // The root has no parent; Node skips SetParent when parent is null.
            var root = Node("TRIO UI", null);
            root.AddComponent<AudioSource>();
            var ui = root.AddComponent<TRIOUI>();
            ui.MainCharacter = mainCharacter;
            // Escape toggles the menu, Backspace goes back, Tab opens the character list and M
            // shows the main character. F5 saves, F9 loads and C expands the chat.
            ui.openMenuToggleKey = new TRIOKey { key = KeyCode.Escape };
            ui.backKey = new TRIOKey { key = KeyCode.Backspace };
            ui.characterListKey = new TRIOKey { key = KeyCode.Tab };
            ui.showMainCharacterKey = new TRIOKey { key = KeyCode.M };
            ui.saveKey = new TRIOKey { key = KeyCode.F5 };
            ui.loadKey = new TRIOKey { key = KeyCode.F9 };
            ui.expandChatKey = new TRIOKey { key = KeyCode.C };
            ui.pauseOnMenu = true;
            ui.pageSound = Sound("page");
            ui.saveSound = Sound("save");
            ui.messageSound = Sound("message");

            ui.bgImage = Node("Background", root.transform).AddComponent<Image>();
            ui.bgImage.material.name = "Blur";

            // The main menu has a title and four buttons, each run through
            // CustomButton.onClickDelay.
            ui.mainMenu = Node("Main Menu", root.transform);
            Text("Title", ui.mainMenu.transform, "MENU");
            Button("Characters", ui.mainMenu.transform, ui.OpenCharactersMenu);
            Button("Save", ui.mainMenu.transform, () => ui.Save());
            Button("Load", ui.mainMenu.transform, () => ui.Load());
            Button("Close", ui.mainMenu.transform, ui.Close);

            ui.characterMenu = Node("Character Menu", root.transform);
            // The search field and the no-characters label sit beside the list node, not inside
            // it, so the template stays the list's first child.
            ui.searchField = Node("Search", ui.characterMenu.transform).AddComponent<TMP_InputField>();
            ui.noCharacterLabel = Text("No Characters", ui.characterMenu.transform, "no characters").gameObject;
            // Template makes the row inactive, so only copies of it are ever shown. It carries a
            // Button and a CharacterContent whose nameField is its Name text.
            GameObject row = Template("Character Row", Node("Character List", ui.characterMenu.transform).transform);
            row.AddComponent<Button>();
            ui.characterContent = row.AddComponent<CharacterContent>();
            ui.characterContent.nameField = Text("Name", row.transform, string.Empty);

            ui.stateMenu = Node("Events Page", root.transform);
            // The events and traits pages have the same layout: a list with one MarkRow template,
            // an empty-list label, and a button that opens the other page.
            ui.eventContent = MarkRow(Template("Event Row", Node("Event List", ui.stateMenu.transform).transform));
            ui.noEventLabel = Text("No Events", ui.stateMenu.transform, "no events").gameObject;
            Button("Traits", ui.stateMenu.transform, ui.OpenTraitsMenu);
            ui.traitMenu = Node("Traits Page", root.transform);
            ui.traitContent = MarkRow(Template("Trait Row", Node("Trait List", ui.traitMenu.transform).transform));
            ui.noTraitLabel = Text("No Traits", ui.traitMenu.transform, "no traits").gameObject;
            Button("Events", ui.traitMenu.transform, ui.OpenEventsMenu);

            ui.rightMenu = Node("Right Menu", root.transform);
            ui.characterNameField = Text("Character Name", ui.rightMenu.transform, string.Empty);
            ui.stateField = Text("Current State", ui.rightMenu.transform, string.Empty);
            // State and trait-state lists on the right menu use the same two-field StateRow
            // layout.
            ui.stateElement = StateRow(Template("State Row", Node("State List", ui.rightMenu.transform).transform));
            ui.traitElement = StateRow(Template("Trait State Row", Node("Trait State List", ui.rightMenu.transform).transform));

            ui.statsMenu = Node("Stats", root.transform);
            // The format component's private textMeshPro field is pointed at the text on the same
            // node. originalText names the Name, Gold and Speed variables that DemoScene.Database
            // declares.
            TRIOFormat format = ui.statsMenu.AddComponent<TRIOFormat>();
            Engine.SetField(format, "textMeshPro", ui.statsMenu.AddComponent<TextMeshProUGUI>());
            format.originalText = "[string:var=Name]: gold [int:var=Gold], speed [float:var=Speed]";

            GameObject chat = Node("Chat", root.transform);
            chat.AddComponent<Image>();
            // Pointer.Shown treats an object whose CanvasGroup alpha is 0 as hidden, so this group
            // can fade the chat out.
            chat.AddComponent<CanvasGroup>();
            ui.chatMenu = chat.AddComponent<ChatBox>();
            ui.chatMenu.scrollBar = (RectTransform)Node("Scroll Bar", chat.transform).transform;
            ui.chatMenu.content = Node("Messages", chat.transform).transform;
            // The message template is the first child of Messages, the transform that is also the
            // chat's content.
            GameObject message = Template("Message", ui.chatMenu.content);
            message.AddComponent<Link>();
            ui.messageElement = message.AddComponent<ChatMessage>();

            // Background and Chat are left out of this list, so they are the only root children
            // still active after Build.
            foreach (GameObject page in new[] { ui.mainMenu, ui.characterMenu, ui.stateMenu, ui.traitMenu, ui.rightMenu, ui.statsMenu })
            {
                page.SetActive(false);
            }
            return ui;
        }

        /// <summary>
        /// A menu button: a CustomButton with an image and a label. The action runs on onClickDelay,
        /// after a clickDelay of 0, so the button is still active when its delay starts.
        /// </summary>
        public static CustomButton Button(string label, Transform parent, UnityAction onClick)
        {
            // The node name is the label plus " Button", for example "Save Button", while its
            // child Label shows the bare label.
            GameObject button = Node(label + " Button", parent);
            button.AddComponent<Image>();
            var custom = button.AddComponent<CustomButton>();
            custom.onClickDelay.AddListener(onClick);
            Text("Label", button.transform, label);
            return custom;
        }

        static MarkContent MarkRow(GameObject row)
        {
            var content = row.AddComponent<MarkContent>();
            Engine.SetField(content, "nameField", Text("Name", row.transform, string.Empty));
            Engine.SetField(content, "iconField", Node("Icon", row.transform).AddComponent<Image>());
            TextMeshProUGUI description = Text("Description", row.transform, string.Empty);
            description.gameObject.AddComponent<Link>();
            Engine.SetField(content, "descriptionField", description);
            foreach (string field in new[] { "positive", "negative", "remaining", "suppress", "trigger" })
            {
                // Field names are built from each word: positive becomes positiveField on a text
                // node named Positive, and the same goes for all five words.
                Engine.SetField(content, field + "Field", Text(char.ToUpper(field[0]) + field.Substring(1), row.transform, string.Empty));
            }
            return content;
        }

        static StateAndTraitContent StateRow(GameObject row)
        {
            var content = row.AddComponent<StateAndTraitContent>();
            Engine.SetField(content, "nameField", Text("Name", row.transform, string.Empty));
            Engine.SetField(content, "descriptionField", Text("Description", row.transform, string.Empty));
            return content;
        }

        /// <summary>
        /// A list's template: the hidden first child of the list.
        /// </summary>
        static GameObject Template(string name, Transform list)
        {
            GameObject template = Node(name, list);
            // Deactivating the template hides it without removing it, so it stays the first child
            // of its list.
            template.SetActive(false);
            return template;
        }

        static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            var field = Node(name, parent).AddComponent<TextMeshProUGUI>();
            field.text = text;
            return field;
        }

        static GameObject Node(string name, Transform parent)
        {
            // Creating the node with a RectTransform makes it a UI element. Passing false to
            // SetParent keeps its local values rather than its world position.
            var node = new GameObject(name, typeof(RectTransform));
            if (parent != null) node.transform.SetParent(parent, false);
            return node;
        }

        /// <summary>
        /// A blank placeholder sound: missing art.
        /// </summary>
        static AudioClip Sound(string name) => AudioClip.Create(name, 4800, 1, 48000, false);
    }
}
