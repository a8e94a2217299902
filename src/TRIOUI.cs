/*
 * Drives an in-game menu and a chat log for the characters held by TRIOManager. Update reads the
 * configured keys each frame and calls Page, which sets menuState and raises onMenuStateChanged.
 * OnMenuStateChanged then pauses time, blurs the background and rebuilds lists before Page shows
 * the requested page. SelectCharacter fills the detail pages for one character, and the overridden
 * TRIOMonoBehaviour callbacks keep them in step while that character stays current. The static Log
 * adds linked messages to the chat box; AutoHide, HideEnumerator and DisableDelay fade them out
 * and close the chat unless new messages arrive meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;
using Sollaren;

namespace Sollaren
{
    /// <summary>
    /// ExecuteInEditMode makes Awake and Update run in the editor as well; both check
    /// Application.isPlaying first and keep the game logic to play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class TRIOUI : TRIOMonoBehaviour
    {
        [Header("Settings")]
        public bool pauseOnMenu;
        [Range(0, 2)]
        public float blurVolume = 0.5f;
        /// <summary>
        /// Seconds the chat stays fully shown after AutoHide is called, before HideEnumerator
        /// starts fading messages.
        /// </summary>
        public float chatAutoHideTimer = 4;
        [Range(0, 1)]
        public float oldMessageAlpha = .75f;
        /// <summary>
        /// Log removes only the oldest message, one per call, once the list holds more than this
        /// many, so the list settles at maxLogCount + 1. With 100 it stays at 101 messages.
        /// </summary>
        public int maxLogCount = 100;
        /// <summary>
        /// When false, LoadTraits and LoadEvents skip marks whose Suppressed flag is set.
        /// </summary>
        public bool showSuppressedMarks = true;
        /// <summary>
        /// Lets Log open the chat box for a new message, but only while the menu is closed, the
        /// chat isn't expanded and no fade cycle is running.
        /// </summary>
        public bool autoShowChatLog = true;

        [Space(10)]
        [Header("Keys")]
        public TRIOKey openMenuToggleKey;
        public TRIOKey backKey;
        public TRIOKey showMainCharacterKey;
        public TRIOKey characterListKey;
        public TRIOKey saveKey;
        public TRIOKey loadKey;
        public TRIOKey expandChatKey;

        [Space(10)]
        [Header("Main Character")]
        public TCharacter MainCharacter;

        [Space(10)]
        [Header("GameObjects")]
        public GameObject mainMenu;
        public GameObject characterMenu;
        public GameObject stateMenu;
        public GameObject traitMenu;
        public GameObject rightMenu;
        public GameObject statsMenu;

        [Space(10)]
        [Header("Current State & Character Name")]
        public TextMeshProUGUI stateField;
        public TextMeshProUGUI characterNameField;

        [Space(10)]
        [Header("Background Blur Effect")]
        public Image bgImage;
        /// <summary>
        /// Taken from bgImage in Awake; every blur step writes its _Size float.
        /// </summary>
        Material blurMaterial;

        [Space(10)]
        [Header("Character List")]
        public CharacterContent characterContent;
        public GameObject noCharacterLabel;
        public TMP_InputField searchField;

        [Space(10)]
        [Header("Left Menu Event Elements")]
        public MarkContent eventContent;
        /// <summary>
        /// Entries created from traitContent, kept so RemoveTraitContent can find and destroy the
        /// one for a removed mark.
        /// </summary>
        private HashSet<MarkContent> traitContents = new HashSet<MarkContent>();

        public GameObject noEventLabel;

        [Space(10)]
        [Header("Left Menu Trait Elements")]
        public MarkContent traitContent;
        /// <summary>
        /// Entries created from eventContent, used the same way by RemoveEventContent.
        /// </summary>
        private HashSet<MarkContent> eventContents = new HashSet<MarkContent>();

        public GameObject noTraitLabel;

        [Space(10)]
        [Header("Chat Elements")]
        public ChatBox chatMenu;
        public ChatMessage messageElement;

        [Space(10)]
        [Header("Left Menu State And Trait Info")]
        public StateAndTraitContent traitElement;
        public StateAndTraitContent stateElement;

        [Space(10)]
        [HideInInspector]
        public MenuState menuState;
        AudioSource audioSource;
        /// <summary>
        /// Cooldown in seconds shared by the save and load keys. Each use resets it to 2, and
        /// Update subtracts the scaled deltaTime, so it does not run down while pauseOnMenu holds
        /// timeScale at 0. Starting at 2 blocks both keys for the first two seconds.
        /// </summary>
        private float spamProtection = 2;

        /// <summary>
        /// Raised by Page after menuState is set; Awake subscribes OnMenuStateChanged to it.
        /// </summary>
        public Action<MenuState> onMenuStateChanged;
        private TRIOManager manager;
        /// <summary>
        /// Character whose details the Events and Traits pages show. The mark and state callbacks
        /// only react to this character. It is reset to null when the menu closes or any page other
        /// than Events or Traits is entered.
        /// </summary>
        private TCharacter currentCharacter;
        /// <summary>
        /// Set in Awake and used by the static Log, so Log needs an instance that has awakened in
        /// play mode.
        /// </summary>
        public static TRIOUI Instance;
        TRIOLean leanFloat;

        private List<ChatMessage> Messages = new List<ChatMessage>();

        [Space(10)]
        [Header("Sounds")]
        public AudioClip pageSound;
        public AudioClip saveSound;
        public AudioClip messageSound;

        [Space(10)]
        [Header("Events")]
        public UnityEvent onOpenMenu;
        public UnityEvent onCloseMenu;
        public UnityEvent onExpand;
        public UnityEvent onNormal;

        /// <summary>
        /// Time scale saved on the first open of a menu session and restored on close when
        /// pauseOnMenu is set.
        /// </summary>
        float oldTimeScale;
        /// <summary>
        /// Stays true from the first open page until the menu closes, so moving between pages while
        /// paused never overwrites oldTimeScale with 0.
        /// </summary>
        private bool firstOpen;
        /// <summary>
        /// Wait before the fade-out starts; null when none is queued.
        /// </summary>
        private Coroutine hideCoroutine;
        /// <summary>
        /// Wait that ends a fade cycle, either by disabling the chat or by restarting AutoHide.
        /// </summary>
        private Coroutine disableCoroutine;
        /// <summary>
        /// Tweens of the running fade cycle, indexed like Messages; only up to the last ten slots
        /// are filled and the rest stay null. A non-null value means a cycle is under way, and Log
        /// then leaves the auto-hide alone.
        /// </summary>
        TRIOLean[] fades;

        private TRIOFormat format;
        private List<CharacterContent> characterList;
        /// <summary>
        /// True while the expand key is held with the menu closed and the chat enlarged.
        /// </summary>
        private bool expanded;

        /// <summary>
        /// In play mode, caches the material, audio source and manager and subscribes to page
        /// changes. Without a TRIOManager instance the component disables itself, so Update never
        /// runs.
        /// </summary>
        private void Awake()
        {
            if (!Application.isPlaying && Application.isEditor)
            {
                return;
            }
            blurMaterial = bgImage.material;
            Instance = this;
            audioSource = GetComponent<AudioSource>();
            onMenuStateChanged += OnMenuStateChanged;
            manager = TRIOManager.Instance;
            if (statsMenu != null)
            {
                format = statsMenu.GetComponent<TRIOFormat>();
            }
            if (manager == null)
            {
                enabled = false;
            }
        }


        /// <summary>
        /// Handles each page change in a fixed order. First comes the open or closed work: time
        /// scale, blur, raycast blocking and hiding the chat. Then each page's own rebuild runs,
        /// and last the right-hand panels are shown or hidden.
        /// </summary>
        private void OnMenuStateChanged(MenuState state)
        {
           
            if (state == MenuState.Closed)
            {
                currentCharacter = null;
                Blur(false);
                onCloseMenu?.Invoke();
                ClearChilds();
                if (pauseOnMenu)
                {
                    Time.timeScale = oldTimeScale;
                }
                firstOpen = false;
                // With the menu closed the background image stops catching raycasts.
                bgImage.raycastTarget = false;
            }
            else
            {
               
                if (!firstOpen)
                {
                    oldTimeScale = Time.timeScale;
                    firstOpen = true;
                }

                if (pauseOnMenu)
                {
                    Time.timeScale = 0;
                }
                bgImage.raycastTarget = true;                
                // The chat box is hidden while any page is open.
                chatMenu.Disable();
            }

            if (state == MenuState.Characters)
            {
                if (manager.Characters.Count > 0)
                {
                    noCharacterLabel.SetActive(false);

                    // Sorted by each character's Name variable, so the list is rebuilt in that
                    // order each time the page opens.
                    var list = manager.Characters.OrderBy(x => x.GetVariable<string>("Name")).ToList();

                    // Removes the previous rebuild's entries, keeping the template at child 0.
                    ClearChilds(characterContent.transform.parent);

                    characterList = new List<CharacterContent>();

                    for (int i = 0; i < list.Count; i++)
                    {
                        var content = Instantiate(characterContent.gameObject, characterContent.transform.parent).GetComponent<CharacterContent>();
                        characterList.Add(content);
                        content.Setup(list[i]);
                        content.gameObject.SetActive(true);
                        if (MainCharacter == list[i])
                        {
                            // Child 0 is the template, so index 1 puts the main character at the
                            // top of the list.
                            content.transform.SetSiblingIndex(1);
                        }
                    }

                    // The listener is removed before it is added, so Search is registered once
                    // however often the list is rebuilt.
                    searchField.onValueChanged.RemoveListener(Search);
                    searchField.onValueChanged.AddListener(Search);
                }
                else
                {
                    noCharacterLabel.SetActive(true);
                }

                // The previously viewed character's detail entries are cleared as well.
                ClearChilds();
            }

            if (state == MenuState.Menu)
            {
                ClearChilds();
            }

            if (state == MenuState.Events || state == MenuState.Traits)
            {
                rightMenu.SetActive(true);
                if (statsMenu != null)
                {
                    statsMenu.SetActive(true);
                }
            }
            else
            {
                // Dropping the current character stops the mark and state callbacks from updating
                // the hidden detail lists.
                currentCharacter = null;
                rightMenu.SetActive(false);
                if (statsMenu != null)
                {
                    statsMenu.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Filters the character entries by a case-insensitive substring of each entry's
        /// nameVariable. For example, "ar" keeps "Mara" and "Carl" and hides "Ben". An empty or
        /// null query shows every entry again.
        /// </summary>
        void Search(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                foreach (var item in characterList)
                {
                    if (item.nameVariable.ToLower().Contains(text.ToLower()))
                    {
                        item.gameObject.SetActive(true);
                    }
                    else
                    {
                        item.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (var item in characterList)
                {
                    item.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Empties the four detail lists: trait and event entries, and the state and trait
        /// influence entries.
        /// </summary>
        void ClearChilds()
        {
            ClearChilds(traitContent.transform.parent);
            ClearChilds(eventContent.transform.parent);
            ClearChilds(stateElement.transform.parent);
            ClearChilds(traitElement.transform.parent);


        }

        /// <summary>
        /// Rebuilds the trait entries from the current character's marks of class Trait. The empty
        /// label shows only when the character has no such marks. If all of them are suppressed and
        /// skipped, the label stays off and the list is left empty.
        /// </summary>
        void LoadTraits()
        {
            // Cleared first so RemoveTraitContent never searches entries left over from another
            // character.
            traitContents.Clear();
            var traits = currentCharacter.Marks.FindAll(m => m.Class == IClass.Trait);
            if (traits.Count > 0)
            {
                noTraitLabel.SetActive(false);
                ClearChilds(traitContent.transform.parent);

                for (int i = 0; i < traits.Count; i++)
                {
                    if (traits[i].Suppressed && !showSuppressedMarks)
                    {
                        continue;
                    }
                    var content = Instantiate(traitContent.gameObject, traitContent.transform.parent).GetComponent<MarkContent>();
                    content.Setup(traits[i]);
                    content.gameObject.SetActive(true);
                    traitContents.Add(content);
                }
            }
            else
            {
                ClearChilds(traitContent.transform.parent);
                noTraitLabel.SetActive(true);
            }
        }

        /// <summary>
        /// Same steps as LoadTraits, for marks of class Event, using the event template, label and
        /// set.
        /// </summary>
        void LoadEvents()
        {
            eventContents.Clear();
            var events = currentCharacter.Marks.FindAll(m => m.Class == IClass.Event);
            if (events.Count > 0)
            {
                noEventLabel.SetActive(false);
                ClearChilds(eventContent.transform.parent);

                for (int i = 0; i < events.Count; i++)
                {
                    if(events[i].Suppressed && !showSuppressedMarks)
                    {
                        continue;
                    }
                    var content = Instantiate(eventContent.gameObject, eventContent.transform.parent).GetComponent<MarkContent>();
                    content.Setup(events[i]);
                    content.gameObject.SetActive(true);
                    eventContents.Add(content);
                }
            }
            else
            {
                ClearChilds(eventContent.transform.parent);
                noEventLabel.SetActive(true);
            }
        }

        /// <summary>
        /// Lists the current character's states of class State.State with the influence from
        /// GetStateInfluence; states with influence 0 get no entry.
        /// </summary>
        void LoadStateElements()
        {
            var states = currentCharacter.States.FindAll(m => m.Class == State.State);
            if (states.Count > 0)
            {
                ClearChilds(stateElement.transform.parent);

                for (int i = 0; i < states.Count; i++)
                {
                    var influence = currentCharacter.GetStateInfluence(states[i]);
                    if (influence == 0)
                    {
                        continue;
                    }
                    var content = Instantiate(stateElement.gameObject, stateElement.transform.parent).GetComponent<StateAndTraitContent>();
                    content.Setup(states[i], influence);
                    content.gameObject.SetActive(true);
                }
            }
            else
            {
                ClearChilds(stateElement.transform.parent);
            }
        }

        /// <summary>
        /// Same as LoadStateElements, for states of class State.Trait, shown in the trait influence
        /// list.
        /// </summary>
        void LoadTraitElements()
        {
            var states = currentCharacter.States.FindAll(m => m.Class == State.Trait);
            if (states.Count > 0)
            {
                ClearChilds(traitElement.transform.parent);

                for (int i = 0; i < states.Count; i++)
                {
                    var influence = currentCharacter.GetStateInfluence(states[i]);
                    if (influence == 0)
                    {
                        continue;
                    }
                    var content = Instantiate(traitElement.gameObject, traitElement.transform.parent).GetComponent<StateAndTraitContent>();
                    content.Setup(states[i], influence);
                    content.gameObject.SetActive(true);
                }
            }
            else
            {
                ClearChilds(traitElement.transform.parent);
            }
        }

        /// <summary>
        /// Destroys every child except the first, which is the template the lists clone. Destroy
        /// takes effect at the end of the frame, so childCount does not shrink during the loop and
        /// each later child is reached.
        /// </summary>
        void ClearChilds(Transform t)
        {
            for (int i = 1; i < t.childCount; i++)
            {
                Destroy(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Starts a fresh TRIOLean on this behaviour with a length of 0.25 between 0 and
        /// blurVolume, reversed when turning off. Each step writes _Size, and the completion
        /// callback sets the end value exactly: blurVolume when on, 0 when off.
        /// </summary>
        public void Blur(bool on)
        {
            if (on)
            {
                leanFloat = new TRIOLean();
                leanFloat.setValue(this, 0, blurVolume, .25f, 0, LoopType.PingPong, 0, (float value) =>
                {
                    blurMaterial.SetFloat("_Size", value);

                }, () =>
                {
                    blurMaterial.SetFloat("_Size", blurVolume);

                }, () =>
                {

                }, true);
            }
            else
            {
                leanFloat = new TRIOLean();
                leanFloat.setValue(this, blurVolume, 0, .25f, 0, LoopType.PingPong, 0, (float value) =>
                {
                    blurMaterial.SetFloat("_Size", value);

                }, () =>
                {
                    blurMaterial.SetFloat("_Size", 0);

                }, () =>
                {

                }, true);
            }

        }

        /// <summary>
        /// Handles the keys in a fixed order each frame: menu toggle, back, main character,
        /// character list, save, load, then the held expand key, and finally the cooldown tick.
        /// </summary>
        private void Update()
        {
            // Outside play mode in the editor it only resets the material's _Size to 0.
            if (!Application.isPlaying && Application.isEditor)
            {
                if(bgImage != null)
                {
                    if(bgImage.material != null)
                    {
                        bgImage.material.SetFloat("_Size", 0);
                    }
                }
                return;
            }

            if (OnKeyDown(openMenuToggleKey))
            {
                // From any other state, including the other pages, the toggle key opens the main
                // menu; from Menu it closes it.
                if (menuState != MenuState.Menu)
                {
                    Page(mainMenu, true, MenuState.Menu);
                
                }
                else if (menuState == MenuState.Menu)
                {
                    Page(mainMenu, false, MenuState.Closed);
            
                }
            }

            if (menuState != MenuState.Closed)
            {
                // Back moves up one level: Traits or Events go to Characters, Characters goes to
                // Menu, and Menu closes.
                if (OnKeyDown(backKey))
                {
                    if (menuState == MenuState.Menu)
                    {
                        Close();
                    }
                    else if (menuState == MenuState.Traits || menuState == MenuState.Events)
                    {
                        Page(characterMenu, true, MenuState.Characters);
                    }
                    else if (menuState == MenuState.Characters)
                    {
                        Page(mainMenu, true, MenuState.Menu);

                    }
                }
            }
            

            // Ignored on the character list page. Pressed while the main character's details are
            // shown, it closes the menu; otherwise it opens those details.
            if (OnKeyDown(showMainCharacterKey) && menuState != MenuState.Characters)
            {
                if(MainCharacter == null)
                {
                    // Returning ends Update for this frame, so the keys handled below and the
                    // cooldown tick are skipped.
                    return;
                }

                if(menuState == MenuState.Events || menuState == MenuState.Traits)
                {
                    if(currentCharacter == MainCharacter)
                    {
                        Close();
                        return;
                    }
                    else
                    {
                        SelectCharacter(MainCharacter);
                    }
                }
                else
                {
                    SelectCharacter(MainCharacter);
                }            
            }

            if (OnKeyDown(characterListKey))
            {
                if (menuState == MenuState.Characters)
                {
                    Close();
                }
                else
                {
                    Page(characterMenu, true, MenuState.Characters);
                }
            }

            if (OnKeyDown(saveKey))
            {
                if(MainCharacter != null)
                {
                    // Saving is refused, with a chat message, only when the main character has a
                    // Death variable set to true. Without a main character or that variable, it
                    // saves.
                    if(MainCharacter.VariableExist("Death"))
                    {
                        if(MainCharacter.GetVariable<bool>("Death"))
                        {
                            Log("Can't save because Main Character is death.");
                            return;
                        }
                    }
                }

                // Both keys share the cooldown, so a save also blocks a load for the next two
                // seconds, and the reverse.
                if(spamProtection <= 0)
                {
                    // Passing false leaves the menu as it is.
                    Save(false);
                    spamProtection = 2;
                }
                else
                {
                    Debug.Log("Spam Protection. Wait 2 seconds to save/load.");
                }
            }

            if (OnKeyDown(loadKey))
            {
                if (spamProtection <= 0)
                {
                    Load(false);
                    spamProtection = 2;
                }
                else
                {
                    Debug.Log("Spam Protection. Wait 2 seconds to save/load.");
                }
            }

            // The expand key is read as held: while held the chat is enlarged, and on release it
            // returns to normal size.
            if(menuState == MenuState.Closed)
            {
                if (OnKey(expandChatKey))
                {
                    if (!expanded)
                    {
                        // Expanding needs at least one message.
                        if(Messages.Count > 0)
                        {
                            // The running fade cycle is stopped so no message is hidden while the
                            // chat is enlarged; empty slots in fades are skipped by the
                            // null-conditional call.
                            if (fades != null)
                            {
                                foreach (TRIOLean item in fades)
                                {
                                    item?.Stop();
                                }
                                if (!(disableCoroutine is null))
                                {
                                    StopCoroutine(disableCoroutine);
                                }
                            }

                            chatMenu.Enable();
                            chatMenu.ExpandSize();
                            expanded = true;

                            // Clearing fades marks that no cycle is running.
                            fades = null;
                            if (!(hideCoroutine is null))
                            {
                                StopCoroutine(hideCoroutine);
                            }
                            onExpand?.Invoke();
                        }                      
                    }
                }
                else
                {
                    if(expanded)
                    {
                        chatMenu.NormalSize();
                        expanded = false;
                        // After release the chat gets the full wait and fade-out again.
                        AutoHide();
                        onNormal?.Invoke();    
                    }
                }
            }
            

            // Counts down in scaled time.
            if (spamProtection > 0)
            {
                spamProtection -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Page with a null page hides all four pages, and OnMenuStateChanged does the closing
        /// work.
        /// </summary>
        public void Close()
        {
            Page(null, false, MenuState.Closed);
        }

        /// <summary>
        /// Every page change goes through here. Blur(on) and onOpenMenu are called only when moving
        /// from closed to an open state. Then menuState is set and the change event is raised
        /// before all four pages are hidden and the requested one is set active or inactive. The
        /// page sound plays on every call, closing included.
        /// </summary>
        void Page(GameObject page, bool on, MenuState state)
        {
            if(menuState == MenuState.Closed)
            {
                if (state != MenuState.Closed)
                {
                    Blur(on);
                    onOpenMenu?.Invoke();
                }
            }
            menuState = state;
            onMenuStateChanged?.Invoke(state);           
            mainMenu.SetActive(false);
            characterMenu.SetActive(false);
            stateMenu.SetActive(false);
            traitMenu.SetActive(false);
            if (page != null)
            {
                page.SetActive(on);
            }
            audioSource.PlayOneShot(pageSound);
        }

        /// <summary>
        /// Shows one character's details. currentCharacter is set first because the four Load
        /// methods read it. The page opened is Events if the character has event marks, Traits if
        /// it has only trait marks, and Events if it has neither. Opening from closed also starts
        /// the blur.
        /// </summary>
        public void SelectCharacter(TCharacter character)
        {
            currentCharacter = character;
            UpdateCurrentState(character);
            string name = currentCharacter.GetVariable<string>("Name");
            characterNameField.SetText(name.ToUpper());
            LoadTraits();
            LoadTraitElements();
            LoadEvents();
            LoadStateElements();

            if(character.Marks.FindAll(m => m.Class == IClass.Event).Count > 0)
            {
                // Events and Traits leave the lists just loaded in place, since OnMenuStateChanged
                // clears them only for Closed, Characters and Menu.
                OpenEventsMenu();
            }
            else if (character.Marks.FindAll(m => m.Class == IClass.Trait).Count > 0)
            {
                OpenTraitsMenu();
            }
            else
            {
                OpenEventsMenu();
            }

            if(format != null)
            {
                // The optional TRIOFormat on statsMenu is given the same character.
                format.SelectCharacter(character);
            }
        }

        /// <summary>
        /// The save sound plays whether or not the menu closes.
        /// </summary>
        public void Save(bool closeMenu = true)
        {
            TRIOSaveSystem.Save();
            if (closeMenu)
            {
                Close();
            }
            audioSource.PlayOneShot(saveSound);
        }

        /// <summary>
        /// Plays the save sound as well.
        /// </summary>
        public void Load(bool closeMenu = true)
        {
            TRIOSaveSystem.Load();
            if (closeMenu)
            {
                Close();
            }
            audioSource.PlayOneShot(saveSound);
        }

        public void OpenCharactersMenu()
        {
            Page(characterMenu, true, MenuState.Characters);
        }

        public void OpenTraitsMenu()
        {
            Page(traitMenu, true, MenuState.Traits);
        }

        public void OpenEventsMenu()
        {
            Page(stateMenu, true, MenuState.Events);
        }

        /// <summary>
        /// True while the key is held, or the named input button when one is set. Input.GetButton
        /// throws for a button name not defined in the Input Manager; that is logged and read as
        /// not pressed.
        /// </summary>
        bool OnKey(TRIOKey key)
        {
            try
            {
                if (string.IsNullOrEmpty(key.button))
                {
                    return Input.GetKey(key.key);
                }
                return Input.GetKey(key.key) || Input.GetButton(key.button);
            }
            catch (Exception e)
            {

                TRIOEditor.Log("Button Name not found.\n" + e.Message, TLog.Error);
                return false;
            }

        }

        /// <summary>
        /// Same as OnKey, but true only on the frame the key or button goes down.
        /// </summary>
        bool OnKeyDown(TRIOKey key)
        {
            try
            {
                if (string.IsNullOrEmpty(key.button))
                {
                    return Input.GetKeyDown(key.key);
                }
                return Input.GetKeyDown(key.key) || Input.GetButtonDown(key.button);
            }
            catch (Exception e)
            {

                TRIOEditor.Log("Button Name not found.\n" + e.Message, TLog.Error);
                return false;
            }

        }

        /// <summary>
        /// Adds one trait entry for a mark gained while the character is shown, without rebuilding
        /// the list.
        /// </summary>
        void CreateTraitContent(Mark mark)
        {
            noTraitLabel.SetActive(false);
            var content = Instantiate(traitContent.gameObject, traitContent.transform.parent).GetComponent<MarkContent>();
            content.Setup(mark);
            content.gameObject.SetActive(true);
            traitContents.Add(content);
        }

        /// <summary>
        /// Destroys the entry whose mark equals the removed one. Entries already destroyed read as
        /// null and are skipped. The loop breaks right after removing from the set, because
        /// enumerating a HashSet after changing it throws. The empty label shows once no entries
        /// remain.
        /// </summary>
        void RemoveTraitContent(Mark mark)
        {
            foreach (var item in traitContents)
            {
                if(item == null)
                {
                    continue;
                }
                if (item.currentMark.Equals(mark))
                {
                    Destroy(item.gameObject);
                    traitContents.Remove(item);
                    break;
                }
            }
            if(traitContents.Count <= 0)
            {
                noTraitLabel.SetActive(true);
            }
        }

        void CreateEventContent(Mark mark)
        {
            noEventLabel.SetActive(false);
            var content = Instantiate(eventContent.gameObject, eventContent.transform.parent).GetComponent<MarkContent>();
            content.Setup(mark);
            content.gameObject.SetActive(true);
            eventContents.Add(content);
        }

        /// <summary>
        /// Same as RemoveTraitContent, for the event entries and label.
        /// </summary>
        void RemoveEventContent(Mark mark)
        {
            foreach (var item in eventContents)
            {
                if (item == null)
                {
                    continue;
                }
                if (item.currentMark.Equals(mark))
                {
                    Destroy(item.gameObject);
                    eventContents.Remove(item);
                    break;
                }
            }
            if (eventContents.Count <= 0)
            {
                noEventLabel.SetActive(true);
            }
        }

        /// <summary>
        /// Only the shown character's lists change; any mark whose class is not Event goes to the
        /// trait list.
        /// </summary>
        public override void OnAchievedMark(TCharacter character, Mark mark)
        {
            if (character == currentCharacter)
            {
                if(mark.Class == IClass.Event)
                {
                    CreateEventContent(mark);
                }
                else
                {
                    CreateTraitContent(mark);
                }
            }
            
        }

        /// <summary>
        /// reason is not used; removal follows the same Event-or-other split as OnAchievedMark.
        /// </summary>
        public override void OnRemoveMark(TCharacter character, Mark mark, Reason reason)
        {
            if (character == currentCharacter)
            {
                if (mark.Class == IClass.Event)
                {
                    RemoveEventContent(mark);
                }
                else
                {
                    RemoveTraitContent(mark);
                }
            }
        }

        /// <summary>
        /// Keeps the state heading current for the shown character.
        /// </summary>
        public override void OnStateChanged(TCharacter character, IState oldState, IState newState)
        {
            if (character == currentCharacter)
            {
                UpdateCurrentState(character);

            }
        }

        /// <summary>
        /// Any influence change rebuilds both influence lists, since a state moving to or from 0
        /// gains or loses its entry.
        /// </summary>
        public override void OnStateInfluenceChanged(TCharacter character, IState state, int influence, int oldInfluence)
        {
            if(character == currentCharacter)
            {
                LoadStateElements();
                LoadTraitElements();
            }
        }

        /// <summary>
        /// After a load, the shown character's details are rebuilt while a page is open.
        /// </summary>
        public override void TSaveSystem_OnLoad()
        {
            if(currentCharacter != null && menuState != MenuState.Closed)
            {
                SelectCharacter(currentCharacter);
            }
        }

        /// <summary>
        /// Rebuilds only when the loaded character is the one shown and the menu is open.
        /// </summary>
        public override void TSaveSystem_OnLoadCharacter(TCharacter character)
        {
            if (currentCharacter == character)
            {
                if (menuState != MenuState.Closed)
                {
                    SelectCharacter(currentCharacter);
                }
            }
        }

        void UpdateCurrentState(TCharacter character)
        {
            // Shows the current state's name in upper case.
            stateField.text = character.CurrentState.Name.ToUpper();
        }

        /// <summary>
        /// Logs given message to chatbox log.
        /// </summary>
        public static void Log(string message)
        {
            // Destroys the oldest message's object before dropping it from the list.
            if(Instance.Messages.Count > Instance.maxLogCount)
            {
                Destroy(Instance.Messages[0].gameObject);
                Instance.Messages.RemoveAt(0);
            }

            // Longest names first, whole words only, never inside a tag or a link already placed.
            foreach (var item in TRIOManager.Instance.Characters.OrderByDescending(c => c.GetVariable<string>("Name").Length))
            {
                string name = item.GetVariable<string>("Name");
                // Each whole-word Name is wrapped in a link carrying the character's ID and
                // coloured #FFC690. With "Anna Lee" and "Anna", the longer name is linked first;
                // the pass for "Anna" then finds text followed by "</link>" before any "<" and
                // leaves it.
                message = Regex.Replace(message, $@"(?<!\w){Regex.Escape(name)}(?!\w)(?![^<]*(>|</link>))", match => TRIOEditor.Color(TRIOEditor.Link(item.ID,name),"#FFC690"));
            }

            // Cloned from the template into the chat content; the object Setup returns is what
            // gets stored.
            var m = Instantiate(Instance.messageElement.gameObject, Instance.chatMenu.content).GetComponent<ChatMessage>();
            m.gameObject.SetActive(true);
            Instance.Messages.Add(m.Setup(message));

            // During a fade cycle the new message is not auto-shown here; DisableDelay sees that
            // the last message changed and restarts AutoHide instead.
            if(Instance.fades == null)
            {
                if(Instance.menuState == MenuState.Closed)
                {
                    if (Instance.autoShowChatLog)
                    {
                        if (!Instance.expanded)
                        {
                            Instance.chatMenu.Enable();
                            Instance.AutoHide();
                        }
                    }
                }
            }

            // No sound plays when messageSound is unset.
            if(Instance.messageSound != null)
            {
                Instance.audioSource.PlayOneShot(Instance.messageSound);
            }
        }

        /// <summary>
        /// Restarts the hide countdown. A pending wait is stopped first, so a call during the wait
        /// pushes the fade back by a full chatAutoHideTimer.
        /// </summary>
        void AutoHide()
        {
            if (!(hideCoroutine is null))
            {
                StopCoroutine(hideCoroutine);
            }
            hideCoroutine = StartCoroutine(HideEnumerator());
        }

        /// <summary>
        /// After the wait, messages older than the last ten are hidden at once. The last ten get
        /// tweens from 1 to 0 on their text alpha, each offset 0.2 later than the one before. When
        /// a tween finishes, its message is hidden and its alpha is reset to oldMessageAlpha. With
        /// 15 messages, indices 0–4 are hidden and 5–14 fade at offsets 0, 0.2 … 1.8.
        /// </summary>
        IEnumerator HideEnumerator()
        {
            yield return new WaitForSeconds(chatAutoHideTimer);

            if(Messages.Count > 10)
            {
                for (int i = 0; i < Messages.Count-10; i++)
                {
                    Messages[i].gameObject.SetActive(false);
                }
            }

            // index walks every message; count counts only the faded ones and sets each one's
            // offset.
            int index = 0, count = 0;

            fades = new TRIOLean[Messages.Count];

            // With ten or fewer messages, c - 10 is zero or negative and every message fades.
            int c = Messages.Count;

            foreach (var item in Messages)
            {
                if (index >= c - 10)
                {
                    fades[index] = new TRIOLean();
                    // The foreach variable is a new one on each pass, so each callback acts on its
                    // own message.
                    fades[index].setValue(this, 1, 0, .2f, 0, LoopType.Normal, .2f * count, (float val) =>
                    {
                        item.logField.alpha = val;
                    }, () =>
                    {
                        item.gameObject.SetActive(false);
                        item.logField.alpha = oldMessageAlpha;
                    }, () =>
                    {
                        
                    }, false);
                    count++;
                }

                index++;
            }

            if (!(disableCoroutine is null))
            {
                StopCoroutine(disableCoroutine);
            }

            // Waits until the last fade has started (count × 0.2 s) and passes the last message,
            // so a message arriving meanwhile keeps the chat open.
            disableCoroutine = StartCoroutine(DisableDelay(count * .2f, Messages[c - 1]));
            // Cleared so a later AutoHide has no finished coroutine to stop.
            hideCoroutine = null;
        }

        IEnumerator DisableDelay(float delay, ChatMessage last)
        {
            yield return new WaitForSeconds(delay);
            // Disables only if no message came in; otherwise AutoHide starts a new cycle for the
            // messages that arrived during the fade.
            if (last == Messages[Messages.Count - 1])
            {
                chatMenu.Disable();
            }
            else
            {
                AutoHide();
            }
            // Clearing fades ends the cycle, so Log may auto-show and auto-hide again.
            fades = null;
            disableCoroutine = null;
        }
    }
}
