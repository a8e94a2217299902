using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine;

namespace Sollaren.Behaviour
{
    /// <summary>
    /// Component class to handle the logic behind the lip sync animations and behaviours.
    /// </summary>
    [AddComponentMenu("TRIO/TRIOTalk[TTalk]")]
    public class TTalk : IBehaviour
    {
        [SerializeField] private List<MouthData> _mouth = new List<MouthData>();

        public List<MouthData> _Mouth
        {
            get => _mouth;
            set => _mouth = value;
        }

        //Runtime
        public MouthData currentMouth;
        private List<float> blendList = new List<float>(); //Store a collection of float values that represent the values of mouth shape during the process.
        private Queue<float> blendTime = new Queue<float>(); //Store blending time of each block from blendList.
        private Queue<float> durations = new Queue<float>(); //Store time duration values of a mouth shape.
        private Queue<float> screamDurations = new Queue<float>(); //Store time duration values of a mouth shape.
        public Queue<Action> tasks = new Queue<Action>(); //Enqueue multiple speak logic to be executed when current speak logic is done.
        private List<Coroutine> coroutines = new List<Coroutine>();
        private Coroutine talkableCoroutine;
        private Coroutine backupCoroutine;

        /// <summary>
        /// ResetAll runs before the handlers are removed. These removals mirror the additions in
        /// OnEnable, so re-enabling does not subscribe twice.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            ResetAll();

            onSpeakStart -= OnSpeak;
            onSpeakEnd -= OnSpeakEnd;
            onSpeakSequence -= OnSpeakSequence;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            onSpeakStart += OnSpeak;
            onSpeakEnd += OnSpeakEnd;
            onSpeakSequence += OnSpeakSequence;
        }

        protected override void Start() { base.Start(); }

        /// <summary>
        /// Assign all mouth from the model to the list.
        /// </summary>
        private new void Awake()
        {
            // Inactive children are included, so hidden mouths are found too. Only the first lips
            // found for each state name is kept.
            foreach (ILips lips in GetComponentsInChildren(typeof(ILips), true))
            {
                if (!_Mouth.Exists(m => m.StateName == lips.activeState))
                {
                    _Mouth.Add(new MouthData(lips.activeState, lips));
                }
            }
   
            if (_Mouth.Count == 0)
            {
                TRIOEditor.Log("No Lip objects were found.", TLog.Error, this);
                // With no mouths, the component disables itself, because every later path reads
                // currentMouth.Lips.
                enabled = false;
            }
        }

        private void OnSpeak()
        {
            currentMouth.Lips.IsSpeaking = true;
            TRIOEditor.Log("Speak Started", TLog.Log, this);
        }

        private void OnSpeakEnd()
        {
            currentMouth.Lips.IsSpeaking = false;
            speakingWithSync = false;
        }

        private void OnSpeakSequence(string text, SpeakState speakState)
        {
            switch (speakState)
            {
                case SpeakState.Talking:
                    TRIOEditor.Log($"Speak Sequence: {text}", TLog.Log, this);
                    break;
                default:
                    TRIOEditor.Log($"Speak State: {speakState}", TLog.Log, this);
                    break;
            }
        }

        public override void ChangeState(IState state) {
            base.ChangeState(state);
        }

        protected override void OnStateChanged(IState oldState, IState newState)
        {
            // Stop any pending switch-back, so an older coroutine cannot undo this state change
            // later.
            if (talkableCoroutine != null)
                StopCoroutine(talkableCoroutine);

            // The backup switch-back stays only when the state did not really change.
            if (backupCoroutine != null && oldState != newState)
                StopCoroutine(backupCoroutine);

            float time = 0f;
            // Store the playback position before the mouth changes. Play() below restarts the
            // clip, so the time is set back after it.
            if (existedSource) time = existedSource.time;
            if (createdSource) time = createdSource.time;

            // When no mouth matches the new state, the no-match case shows up as an empty
            // StateName. The first mouth in the list is used instead.
            MouthData mouth = _Mouth.ToList().Find(x => x.StateName == newState.Name);
            if (string.IsNullOrEmpty(mouth.StateName))
            {
                if (_Mouth.FirstOrDefault().Lips.canSpeak)
                {
                    ChangeMouth(_Mouth.FirstOrDefault());
                    return;
                }
                // The mouth for the new state cannot speak, so a speaking mouth is shown until
                // speech ends. TalkableMouth then switches back to the requested one.
                talkableCoroutine = StartCoroutine(TalkableMouth(_Mouth.FirstOrDefault()));
                return;
            }

            if (mouth.Lips.canSpeak) ChangeMouth(mouth);
            else talkableCoroutine = StartCoroutine(TalkableMouth(mouth));
            
            if (existedSource)
            {
                // The source moves with the new mouth so the voice keeps coming from the visible
                // lips.
                existedSource.transform.SetParent(currentMouth.Lips.transform);
                existedSource.Play();
                existedSource.time = time;
            }

            if (createdSource)
            {
                createdSource.transform.SetParent(currentMouth.Lips.transform);
                createdSource.Play();
                createdSource.time = time;
            }
        }

        /// <summary>
        /// Switch the active mouth shape visible on this actor.
        /// Other available mouth will be disabled.
        /// </summary>
        public void ChangeMouth(MouthData Mouth)
        {
            currentMouth = Mouth;
            foreach (MouthData mouth in _Mouth)
            {
                // Exactly the mouths whose state name equals the chosen one stay active. Every
                // other mouth is hidden.
                mouth.Lips.gameObject.SetActive(mouth.StateName.Equals(Mouth.StateName));
            }
        }

        private IEnumerator TalkableMouth(MouthData original)
        {
            Talkable();
            // Waits for the whole speak, then shows the requested mouth again.
            yield return new WaitUntil(()=> !IsSpeaking);
            ChangeMouth(original); //Change the mouth back into the requested mouth shape.
            talkableCoroutine = null;
        }

        private IEnumerator BackupMouth(MouthData mouth)
        {
            // Unlike TalkableMouth, this does not clear its handle when done.
            yield return new WaitUntil(()=> !IsSpeaking);
            ChangeMouth(mouth);
        }

        private void Talkable()
        {
            if (!currentMouth.Lips.canSpeak)
            {
                bool nextMouth = false; //Check if there is a mouth that can speak. If there is none, then send Error Log saying no speaking mouth were found.
                foreach (MouthData mouth in _Mouth)
                {
                    // The first mouth that can speak becomes current. Every later mouth, speaking
                    // or not, is hidden.
                    if(mouth.Lips.canSpeak && !nextMouth) {
                        currentMouth = mouth;
                        mouth.Lips.gameObject.SetActive(true);
                        nextMouth = true;
                        Debug.Log(currentMouth);
                        continue;
                    }
                    mouth.Lips.gameObject.SetActive(false);
                }
                if (!nextMouth)
                {
                    TRIOEditor.Log("No speakable lips object found.", TLog.Error, this);
                }
            }
        }

        /// <summary>
        /// Check if a letter is a vowel or not. This list includes only English vowel letters and may contain bugs.
        /// </summary>
        /// <param name="c">The character to check in the list.</param>
        /// <returns></returns>
        private bool isVowel(Char c) => !("aeiouAEIOU".IndexOf(c) == -1);

        /// <summary>
        /// Start simulating the expression and mouth movement of one character as it speaks.
        /// </summary>
        /// <param name="text">The text that will be spoken by the character.</param>
        /// <param name="immediately">Should this dialog interrupt any existing dialog with new dialog?</param>
        /// <param name="voice">Provide an AudioClip data for voice only.</param>
        /// <param name="synchronizedSound">Synchronize sound with mouth, the voice will be played from another gameobject.</param>
        public void Speak(string text, bool immediately = false, AudioClip voice = null, bool synchronizedSound = false, AudioMode audioMode = AudioMode._3D) //The parameter is to identify which variation of speak method to use.
        {
            // ResetAll clears isSpeaking and the task queue, so the SpeakQueue call below runs
            // this line at once instead of queueing it.
            if (immediately && isSpeaking) ResetAll(); //If requested, Reset all blendshape value to 0.

            //Check for loops, if there's a loop, then handle those loops by overriding voice parameter and synchronizedSound parameter, then execute line displaying logic by using DisplayText IEnumerator.
            SpeakQueue(() => ExecuteSpeak(text, immediately, voice, synchronizedSound, audioMode));
        }

        /// <summary>
        /// Start simulating the expression and mouth movement of one character as it speaks.
        /// </summary>
        /// <param name="text">The text that will be spoken by the character.</param>
        /// <param name="immediately">Should this dialog interrupt any existing dialog with new dialog?</param>
        public void Speak(string text, bool immediately = false)
        {
            if (immediately && isSpeaking) ResetAll(); //If requested, Reset all blendshape value to 0.

            //Check for loops, if there's a loop, then handle those loops by overriding voice parameter and synchronizedSound parameter, then execute line displaying logic by using DisplayText IEnumerator.
            SpeakQueue(() => ExecuteSpeak(text, immediately, null, false, AudioMode._3D));
        }

        /// <summary>
        /// This variant of Speak method will play voice and synchronize sound with an existing AudioSource component. No custom sounds.
        /// </summary>
        /// <param name="text">The text that will be spoken by the character.</param>
        /// <param name="immediately">Should this dialog interrupt any existing dialog with new dialog?</param>
        /// <param name="source">The source that will be used as a reference to the synchronized sound. Will clone the source object if still playing, 
        /// and use existing one if not playing.</param>
        /// <param name="synchronizedSound">Synchronize sound with mouth, the voice will be played from another gameobject.</param>
        public void Speak(string text, bool immediately = false, AudioSource source = null, bool synchronizedSound = false)
        {
            if (immediately && isSpeaking) ResetAll(); //If requested, Reset all blendshape value to 0.

            //Check for loops, if there's a loop, then handle those loops by overriding voice parameter and synchronizedSound parameter, then execute line displaying logic by using DisplayText IEnumerator.
            SpeakQueue(() => ExecuteSpeak(text, immediately, synchronizedSound, source));
        }

        /// <summary>
        /// Make the character to speak a line provided by the TRIOManager class.
        /// Will also display the line content in a textbox UI. <see cref="TDialogueBox"/> for more details.
        /// </summary>
        /// <param name="line">The target line you wish the character to speak.</param>
        public void Speak(Line line)
        {

            // Without the manager, or with no line, nothing is queued and no events fire.
            if (TRIOManager.Instance == null || line == null) return;

            if (line.Immediately && isSpeaking) ResetAll(); //If requested, Reset all blendshape value to 0.

            QueueLine(line, line.Immediately);
        }

        /// <summary>
        /// A line with a source speaks with it; one with only a clip plays the clip, synchronized,
        /// in 2D when _2D is set, else 3D; any other line is spoken as text.
        /// </summary>
        private void QueueLine(Line line, bool immediately)
        {
            if (line.source != null)
                SpeakQueue(() => ExecuteSpeak(line.Content, immediately, true, line.source));
            else if (line.AudioClip != null)
                SpeakQueue(() => ExecuteSpeak(line.Content, immediately, line.AudioClip, true, line._2D ? AudioMode._2D : AudioMode._3D));
            else
                SpeakQueue(() => ExecuteSpeak(line.Content, immediately, false, null));
        }

        /// <summary>
        /// The text without its pause, scream, mark and state tags.
        /// </summary>
        private static string RemoveTags(string text)
        {
            var options = RegexOptions.Multiline;
            string textNoLoops = Regex.Replace(text, @"(\{\=\=)(.*?)([\d])(\})", string.Empty, options);
            textNoLoops = Regex.Replace(textNoLoops, @"(\{\!\!)(.*?)([\d])(\})", string.Empty, options);
            textNoLoops = Regex.Replace(textNoLoops, @"(\{\*\*)(.*?)(\})", string.Empty, options);
            return Regex.Replace(textNoLoops, @"(\{\~\~)(.*?)(\})", string.Empty, options);
        }

        /// <summary>
        /// Where a tag that starts at rawIndex of the text stands in the text without tags.
        /// </summary>
        private static int TagPosition(string text, int rawIndex) => RemoveTags(text.Substring(0, rawIndex)).Length;

        /// <summary>
        /// Make the character to speak a sequence of lines provided by the TRIOManager class.
        /// Will also display the line contents in a dialogue panel. <see cref="TDialogueBox"/> for more details.
        /// </summary>
        /// <param name="sequence">Sequence containing multiple lines.</param>
        /// <param name="immediately">Should this statement interrupt the current dialogue?</param>
        public void Speak(Sequence sequence, bool immediately = false)
        {
            if (TRIOManager.Instance == null || sequence == null) return;
            // An empty sequence queues nothing and sends no start or end events.
            if (sequence.Lines.Count < 1) return;
            
            if (immediately && isSpeaking) ResetAll(); //If requested, Reset all blendshape value to 0.
            
            foreach (string line in sequence.Lines)
            {
                Line lineObj = TRIOManager.Line(line, true);

                // Each line is checked for one kind of tag, in this order: state, mark, random
                // line, pause or scream, then plain line. A line holding several kinds is handled
                // only by the first that matches.
                if (Regex.IsMatch(line, @"(?<=\{\~\~)(.*?)(?=\})"))
                {
                    foreach (Match customState in Regex.Matches(line, @"(?<=\{\~\~)(.*?)(?=\})"))
                    {
                        // The tag is read as "state=seconds". value[1] is parsed when the task
                        // runs, not here.
                        string[] value = customState.Value.Split('=');
                        
                        if (Character.database.StateExist(value[0]))
                        {
                            SpeakQueue(() =>
                            {
                                // Start events fire here only when no speech or sequence is
                                // already running. The flag is set so that later tasks in the
                                // queue do not fire them again.
                                if (!isSpeaking && !isSequence)
                                {
                                    onSpeakStart.Invoke();
                                    _onSpeakStart.Invoke();
                                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                                    isSpeaking = true;
                                }
                                Character.TemporaryState(value[0], float.Parse(value[1]));
                            });
                            // Only the first tag in the line that names a known state is queued.
                            break;
                        }
                    }
                    
                }
                else if (Regex.IsMatch(line, @"(?<=\{\*\*)(.*?)(?=\})"))
                {
                    foreach (Match mark in Regex.Matches(line, @"(?<=\{\*\*)(.*?)(?=\})"))
                    {
                        if (Character.database.MarkExist(mark.Value))
                        {
                            SpeakQueue(() =>
                            {
                                if (!isSpeaking && !isSequence)
                                {
                                    onSpeakStart.Invoke();
                                    _onSpeakStart.Invoke();
                                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                                    isSpeaking = true;
                                }

                                // A mark added with -1 as its second argument.
                                Character.AddMark(mark.Value, -1);
                            });
                            // Only the first known mark in the line is queued.
                            break;
                        }
                    }
                }
                else if (Regex.IsMatch(line, @"(?<=\{\$\$)(.*?)(?=\})"))
                {
                    foreach (Match counter in Regex.Matches(line, @"(?<=\{\$\$)(.*?)(?=\})"))
                    {
                        if (TRIOManager.Instance != null)
                        {
                            // The tag text is passed as the key to Line_rnd. When it returns null,
                            // the next tag in the line is tried.
                            Line randomLine = TRIOManager.Line_rnd(counter.Value);
                            if (randomLine != null)
                            {
                                QueueLine(randomLine, immediately);
                                break;
                            }
                        }
                    }
                }
                else if(Regex.IsMatch(line, @"(\{\=\=)(.*?)([\d])(\})") || Regex.IsMatch(line, @"(\{\!\!)(.*?)([\d])(\})"))
                {
                    // Pause and scream lines are passed raw so that ExecuteSpeak can read their
                    // tags. They never interrupt, whatever immediately is set to.
                    SpeakQueue(() => ExecuteSpeak(line, false, false, null));
                }
                else if(lineObj != null)
                {
                    QueueLine(lineObj, immediately);
                }
            }
        }
        
        #region runtime actions
        
        /// <summary>
        /// This is the logic method of the first variation of Speak.
        /// </summary>
        /// <param name="text">The dialog text value.</param>
        /// <param name="immediately">Should this dialog interrupt any existing dialog with new dialog?</param>
        /// <param name="voice">Provide an AudioClip data for voice only.</param>
        /// <param name="synchronizedSound">Synchronize sound with mouth, the voice will be played from another gameobject.</param>
        private void ExecuteSpeak(string text, bool immediately = false, AudioClip voice = null, bool synchronizedSound = false, AudioMode audioMode = AudioMode._3D)
        {

            RegexOptions options = RegexOptions.Multiline;

            // The tags are removed so that only spoken letters reach the display events and the
            // per-letter shapes. The raw text is kept for locating pauses and screams.
            string textNoLoops = RemoveTags(text); //Remove every syntax for the text to display

            // A mouth that cannot speak is swapped for the first one that can, and all others are
            // hidden. BackupMouth restores the original once speaking ends.
            if (!currentMouth.Lips.canSpeak)
            {
                bool nextMouth = false;
                MouthData originMouth = currentMouth;
                foreach (MouthData mouth in _Mouth)
                {
                    if (mouth.Lips.canSpeak && !nextMouth)
                    {
                        currentMouth = mouth;
                        mouth.Lips.gameObject.SetActive(true);
                        nextMouth = true;
                        continue;
                    }
                    mouth.Lips.gameObject.SetActive(false);
                }
                // No mouth can speak, so the speak is dropped before any event fires or the
                // animator is touched.
                if (!nextMouth)
                {
                    TRIOEditor.Log("No speakable lips object found.", TLog.Error, this);
                    return;
                }
                isSpeaking = true;
                backupCoroutine = StartCoroutine(BackupMouth(originMouth));
            }

            if (currentMouth.Lips.animator == null)
            {
                TRIOEditor.Log("TLips, Animator Component not found.", TLog.Error, this);
                return;
            }
            
            
            speakingWithSync = synchronizedSound;

            // In sync mode the letter queues are not filled. Mouth opening comes from the audio
            // level in FixedUpdate.
            if (synchronizedSound)
            {
                isSpeaking = true;
                currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, true);
            }

            if (!synchronizedSound)
            {
                // Leftover shapes from an earlier line are dropped before the new ones are built.
                ClearQueue();
                foreach (Char c in textNoLoops)
                {
                    // Each character gives one shape step, so the text length sets how long the
                    // mouth moves. Every non-vowel, spaces included, closes the mouth.
                    if (isVowel(c)) blendList.Add(0.5f); //Vowel must bounce a bit. 
                    else blendList.Add(0f);
                }

                // Tags are matched against the raw text, not textNoLoops, because the tags have
                // already been removed from textNoLoops.
                MatchCollection screamings = Regex.Matches(text, @"(?<=\{\!\!)(.*?)([\d])(?=\})", options);
                foreach (Match item in screamings)
                {
                    // The lookbehind puts item.Index just after the three-character "{!!" prefix,
                    // so Index - 3 is the opening brace in the raw text. The marker goes where that
                    // brace stands in the text without tags, after the markers already inserted
                    // before it: in "Hi{!!2}" the 1 is inserted at 2.
                    blendList.Insert(TagPosition(text, item.Index - 3) + screamDurations.Count, 1f);
                    // The captured value is the text between the prefix and the closing brace,
                    // read as the scream length. Screams are dequeued in the same order they are
                    // inserted here.
                    screamDurations.Enqueue(float.Parse(item.Value));
                }

                MatchCollection delays = Regex.Matches(text, @"(?<=\{\=\=)(.*?)([\d])(?=\})", options);
                foreach (Match item in delays)
                {
                    // Pause marker. -1.01 is below the -1 used for the closed mouth, so
                    // FixedUpdate can tell it apart from a normal shape. Placed as above, after
                    // the pauses and screams that come before it.
                    blendList.Insert(TagPosition(text, item.Index - 3) + durations.Count + screamings.Count(m => m.Index < item.Index), -1.01f);
                    // Pause lengths are consumed in order, one for each -1.01 marker reached in
                    // FixedUpdate.
                    durations.Enqueue(float.Parse(item.Value));
                }

                foreach (float f in blendList)
                {
                    blendTime.Enqueue(f);
                }

                isSpeaking = true;
                currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, true);
            }

            // A line made only of pause tags reports Waiting, and one made only of screams reports
            // Screaming. Any other line reports Talking with the cleaned text.
            if(durations.Count > 0 && String.IsNullOrEmpty(textNoLoops)) {
                onSpeakSequence(string.Empty, SpeakState.Waiting);
                _onSpeakSequence.Invoke(string.Empty, SpeakState.Waiting);
                TRIOManager.Instance._onSpeakSequence?.Invoke(Character, string.Empty, SpeakState.Waiting);
                if (!isSequence) {
                    onSpeakStart.Invoke();
                    _onSpeakStart.Invoke();
                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                }
            }
            else if(screamDurations.Count > 0 && String.IsNullOrEmpty(textNoLoops)) {
                onSpeakSequence(string.Empty, SpeakState.Screaming);
                _onSpeakSequence.Invoke(string.Empty, SpeakState.Screaming);
                TRIOManager.Instance._onSpeakSequence?.Invoke(Character, string.Empty, SpeakState.Screaming);
                if (!isSequence) {
                    onSpeakStart.Invoke();
                    _onSpeakStart.Invoke();
                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                }
            }
            else {
                onSpeakSequence(textNoLoops, SpeakState.Talking);
                _onSpeakSequence.Invoke(textNoLoops, SpeakState.Talking);
                TRIOManager.Instance._onSpeakSequence?.Invoke(Character, textNoLoops, SpeakState.Talking);
                if (!isSequence) {
                    onSpeakStart.Invoke();
                    _onSpeakStart.Invoke();
                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                }
            }
            // Without a clip the mouth runs from the letters alone. The clip plays alongside but
            // does not drive the blend, since sync stays as passed in.
            if (voice == null) return;
            PlayVoice(voice, audioMode); //play voice as spoken
        }

        /// <summary>
        /// This is the logic method of the second variation of Speak.
        /// </summary>
        /// <param name="text">The dialog text value.</param>
        /// <param name="immediately">Should this dialog interrupt any existing dialog with new dialog?</param>
        /// <param name="synchronizedSound">Synchronize sound with mouth, the voice will be played from another gameobject.</param>
        /// <param name="source">The source that will be used as a reference to the synchronized sound.</param>
        private void ExecuteSpeak(string text, bool immediately = false, bool synchronizedSound = false, AudioSource source = null)
        {

            var options = RegexOptions.Multiline;

            string textNoLoops = RemoveTags(text); //Remove every syntax for the text to display

            if (!currentMouth.Lips.canSpeak)
            {
                bool nextMouth = false;
                MouthData originMouth = currentMouth;
                foreach (MouthData mouth in _Mouth)
                {
                    if (mouth.Lips.canSpeak && !nextMouth)
                    {
                        currentMouth = mouth;
                        mouth.Lips.gameObject.SetActive(true);
                        nextMouth = true;
                        continue;
                    }
                    mouth.Lips.gameObject.SetActive(false);
                }
                if (!nextMouth)
                {
                    TRIOEditor.Log("No speakable lips object found.", TLog.Error, this);
                    return;
                }
                isSpeaking = true;
                backupCoroutine = StartCoroutine(BackupMouth(originMouth));
            }

            if (currentMouth.Lips.animator == null)
            {
                TRIOEditor.Log("TLips, Animator Component not found.", TLog.Error, this);
                return;
            }            

            speakingWithSync = synchronizedSound;

            if (synchronizedSound)
            {
                isSpeaking = true;
                currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, true);
            }

            if (!synchronizedSound)
            {
                ClearQueue();
                foreach (Char c in textNoLoops)
                {
                    // This variant uses 0.6 for vowels where the AudioClip variant uses 0.5.
                    if (isVowel(c)) blendList.Add(0.6f); //Vowel must bounce a bit.
                    else blendList.Add(0f);
                }

                MatchCollection screamings = Regex.Matches(text, @"(?<=\{\!\!)(.*?)([\d])(?=\})", options);
                foreach (Match item in screamings)
                {
                    blendList.Insert(TagPosition(text, item.Index - 3) + screamDurations.Count, 1f);
                    screamDurations.Enqueue(float.Parse(item.Value));
                }

                MatchCollection delays = Regex.Matches(text, @"(?<=\{\=\=)(.*?)([\d])(?=\})", options);
                foreach (Match item in delays)
                {
                    blendList.Insert(TagPosition(text, item.Index - 3) + durations.Count + screamings.Count(m => m.Index < item.Index), -1.01f);
                    durations.Enqueue(float.Parse(item.Value));
                }

                foreach (float f in blendList)
                {
                    blendTime.Enqueue(f);
                }

                isSpeaking = true;
                currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, true);
            }

            if(durations.Count > 0 && String.IsNullOrEmpty(textNoLoops)) {
                onSpeakSequence(string.Empty, SpeakState.Waiting);
                _onSpeakSequence.Invoke(string.Empty, SpeakState.Waiting);
                TRIOManager.Instance._onSpeakSequence?.Invoke(Character, string.Empty, SpeakState.Waiting);
                if (!isSequence) {
                    onSpeakStart.Invoke();
                    _onSpeakStart.Invoke();
                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                }
            }
            else if(screamDurations.Count > 0 && String.IsNullOrEmpty(textNoLoops)) {
                onSpeakSequence(string.Empty, SpeakState.Screaming);
                _onSpeakSequence.Invoke(string.Empty, SpeakState.Screaming);
                TRIOManager.Instance._onSpeakSequence?.Invoke(Character, string.Empty, SpeakState.Screaming);
                if (!isSequence) {
                    onSpeakStart.Invoke();
                    _onSpeakStart.Invoke();
                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                }
            }
            else {
                onSpeakSequence(textNoLoops, SpeakState.Talking);
                _onSpeakSequence.Invoke(textNoLoops, SpeakState.Talking);
                TRIOManager.Instance._onSpeakSequence?.Invoke(Character, textNoLoops, SpeakState.Talking);
                if (!isSequence) {
                    onSpeakStart.Invoke();
                    _onSpeakStart.Invoke();
                    TRIOManager.Instance._onSpeak?.Invoke(Character);
                }
            }
            
            if (source == null) return;

            // A source that is already playing is copied onto the mouth so the original keeps
            // playing where it is.
            if (source.isPlaying)
            {
                createdSource = Instantiate(source.gameObject, currentMouth.Lips.transform).GetComponent<AudioSource>();
                if (createdSource)
                {
                    createdSource.gameObject.transform.localPosition = Vector3.zero;
                    createdSource.gameObject.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    createdSource.Play();
                    // Like a created voice, the copy is removed 5 seconds after its clip length.
                    if (createdSource.clip != null) Destroy(createdSource.gameObject, createdSource.clip.length + 5);
                }
                return;
            }

            // A source that is not playing is moved onto the mouth. Its parent and local position
            // are saved so that ResetAll and FixedUpdate can put it back.
            existedSourcePath = source.transform.parent;
            existedSourcePosition = source.gameObject.transform.localPosition;
            source.transform.SetParent(currentMouth.Lips.transform);
            source.transform.localPosition = Vector3.zero;
            source.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            existedSource = source;
            source.Play();
        }
        #endregion

        private void SpeakQueue(Action speak)
        {
            // When nothing is speaking, leftover chain coroutines are stopped and this speak runs
            // at once. Otherwise it is queued, and the run counts as a sequence, which stops
            // repeated start events.
            if (isSpeaking == false)
            {
                foreach (Coroutine c in coroutines)
                {
                    if (c != null) StopCoroutine(c);
                }
                coroutines.Add(StartCoroutine(RunTask(speak)));
            }
            else
            {
                isSequence = true;
                tasks.Enqueue(speak);
            }
        }

        private IEnumerator RunTask(Action speak)
        {
            speak();

            // isSpeaking is cleared in FixedUpdate or ResetAll. Only then does the next queued
            // task run.
            yield return new WaitUntil(() => isSpeaking == false);

            // Tasks run one at a time, each in its own coroutine. End events fire only once the
            // queue is empty.
            if (PendingSpeaks > 0)
            {
                coroutines.Add(StartCoroutine(RunTask(tasks.Dequeue())));
            }
            else
            {
                
                onSpeakEnd?.Invoke();
                _onSpeakEnd.Invoke();
                TRIOManager.Instance._onSpeakEnd?.Invoke(Character);
                // The chain is finished, so the stored coroutine handles are dropped and the next
                // SpeakQueue starts a new list.
                coroutines.Clear();
                isSequence = false;
            }
        }

        [SerializeField] private float speedPerLetter = 0.05f;
        [SerializeField] private float animatorSpeed = 1f;
        public bool IsSpeaking => isSpeaking;
        protected bool isSpeaking;
        public bool IsSequence => isSequence;
        protected bool isSequence;
        public int PendingSpeaks => tasks.Count;
        protected bool speakingWithSync;

        private TRIOLean customValue = new TRIOLean();

        //behaviour logic
        public Action onSpeakStart;
        public Action<string, SpeakState> onSpeakSequence;
        public Action onSpeakEnd;
        [SerializeField] private UnityEngine.Events.UnityEvent _onSpeakStart;
        [SerializeField] private UnityEngine.Events.UnityEvent<string, SpeakState> _onSpeakSequence;
        [SerializeField] private UnityEngine.Events.UnityEvent _onSpeakEnd;

        public int selectedMouth = 0;

        private AudioSource createdSource, existedSource;
        private UnityEngine.Transform existedSourcePath;
        private UnityEngine.Vector3 existedSourcePosition;

        private void PlayVoice(AudioClip voice, AudioMode audioMode)
        {
            GameObject voiceDataObject = new GameObject(voice.name, typeof(AudioSource));
            voiceDataObject.transform.SetParent(currentMouth.Lips.transform);
            voiceDataObject.transform.localPosition = Vector3.zero;
            voiceDataObject.transform.localRotation = UnityEngine.Quaternion.Euler(0f, 0f, 0f);

            createdSource = voiceDataObject.GetComponent<AudioSource>();
            createdSource.clip = voice;
            TRIOUtils.AudioSourcePreset(createdSource, audioMode);
            createdSource.Play();
            // The object is removed 5 seconds after the clip length, even if nothing else destroys
            // it first.
            Destroy(voiceDataObject, voice.length + 5);
        }

        private void ClearQueue()
        {
            blendList.Clear(); //Empty the last value.
            blendTime.Clear(); //Empty the last value.
            durations.Clear(); //Empty the last value.
            screamDurations.Clear(); //Empty the last value.
        }

        /// <summary>
        /// Reset every mouth to it's origin mouth value.
        /// </summary>
        private void ResetAll()
        {
            //If you are already speaking but speak command is sent again, Reset everything.
            if(createdSource != null) {
                Destroy(createdSource.gameObject);
                createdSource = null;
            }
            
            if(existedSource != null) {
                existedSource.transform.SetParent(existedSourcePath);
                existedSource.transform.localPosition = existedSourcePosition;
                existedSource.Stop();
                existedSource = null;
            }
            
            // An unfinished lerp is stopped so FixedUpdate stops waiting on it.
            if(customValue.leaning != null) {
                StopCoroutine(customValue.leaning);
                customValue.leaning = null;
            }
            isSequence = false;
            ClearQueue(); //If you are speaking and you send speak command again, clear the queue.
            // Queued speaks are dropped, so RunTask's wait ends with no next task.
            tasks.Clear();

            isSpeaking = false;

            // Checked first because setting parameters needs an Animator that has a controller.
            if (currentMouth.Lips != null && currentMouth.Lips.animator != null && currentMouth.Lips.animator.runtimeAnimatorController != null)
            {
                currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, false); //Disable mouth animation.
                // -1 is the resting mouth value that this file uses whenever speaking stops.
                currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, -1f); //Reset the mouth state (Back to normal state). 
            }
        }

        /// <summary>
        /// Handled the amount of mouth openness of audio rms analyze.
        /// </summary>
        private void Update()
        {
            if (existedSource != null)
            {
                voiceData = TRIOAudioMonitor.AnalyzeSound(existedSource);
                // The inspector value is shown only. The animator reads voiceData in FixedUpdate
                // with maxBlendSmooth.
                normalizedInspectorValue = voiceData.DBNormalize(-1, TRIOAudioMonitor.maxBlend);
            }
            else if (createdSource != null)
            {
                voiceData = TRIOAudioMonitor.AnalyzeSound(createdSource);
                normalizedInspectorValue = voiceData.DBNormalize(-1, TRIOAudioMonitor.maxBlend);
            }
        }

        /// <summary>
        /// Handled the amount of mouth openness to a null value, if speak option is not using sync parameter.
        /// </summary>
        private void FixedUpdate()
        {
            //Update the animator playback speed, based on the given value from the user by using inspector component.
            if (currentMouth.Lips != null && currentMouth.Lips.animator != null && currentMouth.Lips.animator.runtimeAnimatorController != null)
            {
                // The speed is pushed every fixed step, so inspector changes apply during play.
                currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_SPEED_PARAMETER_NAME, animatorSpeed);
            }
            
            if (!isSpeaking) return;

            if (!speakingWithSync)
            {
                // Wait until the previous lerp ends before taking the next mouth shape, so letters
                // play one after another.
                if(customValue.leaning != null) return;
                
                // Speaking ends only when both the shape queue and the pause durations are empty.
                // RunTask waits on this isSpeaking flag before it starts the next queued speak.
                if (blendTime.Count <= 0 && durations.Count <= 0)
                {
                    isSpeaking = false;
                    currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, false);
                    currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, -1f);
                    return;
                }

                float currentMouthShape = currentMouth.Lips.animator.GetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME);
                float desiredMouthShape;
                
                if (blendTime.Count > 0) { //Dequeue all remaining mouth shape until it cleared.
                    desiredMouthShape = blendTime.Dequeue();
                }
                else desiredMouthShape = 0f;

                // A queued value of exactly 1 marks a scream tag. The blend is pushed to 0.65
                // straight away so the open shape shows before the ping-pong lerp below begins.
                if (desiredMouthShape == 1f) {
                    currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, 0.65f);
                }
                //current((Start))/destination((End))/speed of lerp/loop amount/loop type for lerp of two different values.
                customValue.setValue(this, 
                    currentMouth.Lips.animator.GetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME), 
                    desiredMouthShape == -1.01f
                        ? -1.01f
                        : (desiredMouthShape == 1f ? 0.65f : desiredMouthShape), 
                    desiredMouthShape == 1f ? 0.7f : speedPerLetter, 
                    desiredMouthShape == 1f ? Mathf.RoundToInt(screamDurations.Dequeue() / 0.7f) : 1, 
                    LoopType.PingPong, 
                    desiredMouthShape == -1.01f ? durations.Dequeue() : 0f, 
                    (x) => { 
                        currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, x);
                    },
                    () => { },
                    () => { },
                    false);
            }
            else
            {
                // When the reused source finishes, it goes back to its saved parent and position
                // and is rewound, so it can be used again.
                if (existedSource != null && !existedSource.isPlaying) {
                    isSpeaking = false;
                    currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, false);
                    currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, -1f);
                    existedSource.transform.SetParent(existedSourcePath);
                    existedSource.transform.localPosition = existedSourcePosition;
                    existedSource.time = 0;
                    existedSource = null;
                    existedSourcePath = null;
                    existedSourcePosition = Vector3.zero;
                }
                else if (createdSource != null && !createdSource.isPlaying) {
                    // A copied or created source is destroyed when it finishes, and speaking ends.
                    Destroy(createdSource.gameObject);
                    isSpeaking = false;
                    currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, false);
                    currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, -1f);
                }
                else
                {
                    currentMouth.Lips.animator.SetBool(TRIOSettings.SPEAKING_PARAMETER_NAME, true);
                    float blend = voiceData.DBNormalize(-1, TRIOAudioMonitor.maxBlendSmooth);
                    // A negative level is held at -1, the resting mouth. Otherwise the mouth
                    // follows the loudness of the current frame.
                    currentMouth.Lips.animator.SetFloat(TRIOSettings.SPEAKING_BLEND_PARAMETER_NAME, blend < 0f?-1f:blend);
                }
            }
        }
        
        [SerializeField] private float normalizedInspectorValue;
        public TRIOAudioMonitor.AudioData voiceData;
    }
}
