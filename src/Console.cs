/*
 * Runs a small text script against a mark: bracketed read tags are replaced with live values,
 * setter calls change variables on the character or its spouse, and named calls such as
 * AddMark(...) or SetDuration(...) are passed on to the mark and its character. RunCommand first
 * gives the whole script to RunConditions, which finds each if-block, checks its condition against
 * variables, influence, state, reason, marks or suppression, and hands the block's text to Execute
 * once for each check that holds. RunCommand then strips every if-block and hands the rest to
 * Execute. Execute works on a local copy of the text through a fixed series of regex passes, each
 * finding every occurrence of one tag or command, so effects are grouped by kind in that fixed
 * order, not in the order they are written. Read tags are replaced before setters and commands are
 * scanned, so a tag can supply a command's argument.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
namespace Sollaren
{
    /// <summary>
    /// Console class that can be added to marks that can be executed to affect the mark, character, trigger states and more.
    /// </summary>
    [Serializable]
    public sealed class Console
    {
        /// <summary>
        /// Analogous enum for better visualization of what trigger. A command can be executed after a condition has been met.
        /// </summary>
        public enum CommandCondition { Achieved, InfluenceChanged, Removed, Suppressed, Released, Load, Trigger }

        /// <summary>
        /// Holds the whole script. A multi-line text area matters here because an if-block only
        /// ends where a line break is followed directly by a closing brace, so the brace must sit
        /// at the very start of its line with no indent. The value must not be null, because
        /// Regex.Replace and Regex.Matches throw ArgumentNullException for null input.
        /// </summary>
        [SerializeField, TextArea]
        private string _cmdPanel;

        /// <summary>
        /// Serialized with the script so the chosen CommandCondition is saved and can be edited in
        /// the inspector.
        /// </summary>
        [SerializeField]
        private CommandCondition _condition;

        /// <summary>
        /// Commands that reside in this property
        /// </summary>
        public string CMD { get => _cmdPanel; set => _cmdPanel = value; }

        /// <summary>
        /// Condition for the commands to be executed.
        /// </summary>
        public CommandCondition Condition { get => _condition; set => _condition = value; }


        /// <summary>
        /// A new instance of the Console class.
        /// </summary>
        /// <param name="d">Commands to be written</param>
        /// <param name="c">Condition for the commands to be executed.</param>
        public Console(string d, CommandCondition c)
        {
            CMD = d;
            Condition = c;
        }

        /// <summary>
        /// Executed commands. Run the commands or command according to the Run Command Method.
        /// This also allows for if/else to delineate the behavior of a mark.
        /// </summary>
        /// <param name="mark">To execute commands within.</param>
        /// <param name="reason">For what reason but only for the _cmd Commands.</param>
        public void RunCommand(Mark mark, Reason reason = Reason.Removed)
        {
            // Blocks run before the top-level commands, so a top-level read tag reads a variable
            // after any block in the same call has set it. The reason argument is the value that
            // if(Reason == "...") and if(Reason != "...") conditions compare against.
            RunConditions(mark, reason);
            // Removes each if-block (from an "if(" that starts a word to the first line that holds
            // only a closing brace) so the top level runs only the unconditional commands; a block
            // whose brace is not on its own line stays in the text and its commands run
            // unconditionally.
            Execute(mark, reason, Regex.Replace(CMD, @"((\bif\()[\w\W]*?(\r?\n}))", string.Empty, RegexOptions.IgnoreCase));
        }
        /// <summary>
        /// Applies one piece of script text. cmd is a local string, so the replacements below
        /// change only this call's copy and never CMD. The passes run in a fixed order: first the
        /// influence tag; then, for each of int, string, float and bool, the character read tag,
        /// the character setter, the spouse read tag and the spouse setter; then the commands. Each
        /// later pass therefore sees text that earlier passes have already rewritten.
        /// </summary>
        private void Execute(Mark _mark, Reason _reason, string cmd)
        {
            int index;

            //Inserts the influence text of the Character Influence to Influence Text tag:
            foreach (Match match in Regex.Matches(cmd, @"(\[influence)(.*?)(\s*\])"))
            {
                if (match.Success)
                {
                    // Regex.Matches scanned the text as it was before this loop, so each match is
                    // found again in the current text with IndexOf. Earlier copies are already
                    // replaced, so the first remaining copy is the right one to swap. With
                    // influence 4, "[influence] of [influence]" becomes "4 of [influence]" and
                    // then "4 of 4". The other read-tag loops below rewrite the text the same way.
                    index = cmd.IndexOf(match.Value);
                    cmd = cmd.Remove(index, match.Value.Length);
                    cmd = cmd.Insert(index, _mark.Influence.ToString());
                }
            }
           
            #region VARIABLES

            // Replaces [int:var=name] with the character's int variable. Every int tag is read
            // before any int setter below runs, so "SetVariable(int,[a], [int:var=b])" first
            // becomes "SetVariable(int,[a], 7)" when b is 7, which copies b into a.
            foreach (Match match in Regex.Matches(cmd, @"(\[int\s*:\s*var=)(.*?)(\s*\])"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    index = cmd.IndexOf(match.Value);
                    cmd = cmd.Remove(index, match.Value.Length);
                    cmd = cmd.Insert(index, _mark.Character.GetVariable<int>(vartxt.Value).ToString());
                }
            }

            // Each match is the text between "SetVariable(int," and the first ")", so that prefix
            // must be written with no spaces inside it, and neither name nor value may contain
            // ")". "SetSpouseVariable(int," does not contain this prefix and is handled by its own
            // pass.
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetVariable\(int,)(.*?)(?=\s*\))"))
            {
                // The variable name is the text between the first "[" and the next "]" of the
                // arguments.
                Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    // The value is the number after "],". For "SetVariable(int,[gold], 5)" the
                    // match is "[gold], 5", the name is "gold" and the number is " 5", and
                    // int.Parse accepts the leading space. If no number follows the comma, nothing
                    // is set.
                    Match num = Regex.Match(match.Value, @"(?<=]\s*,)\s*([+-]?(?=\.\d|\d)(?:\d+)?(?:\.?\d*))(?:[eE]([+-]?\d+))?");
                    if (num.Success)
                    {
                        _mark.Character.SetVariable(vartxt.Value, int.Parse(num.Value));
                    }
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[s\s*:\s*int\s*:\s*var=)(.*?)(\s*\])"))
            {
                // With no spouse, the error is logged once per tag and the tag stays in the text
                // unreplaced.
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\[s\s*:\s*int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        index = cmd.IndexOf(match.Value);
                        cmd = cmd.Remove(index, match.Value.Length);
                        cmd = cmd.Insert(index, _mark.Spouse.GetVariable<int>(vartxt.Value).ToString());
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            // Uses the same argument syntax as SetVariable(int,...) but applies to the spouse.
            // With no spouse, each command logs an error and changes nothing.
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetSpouseVariable\(int,)(.*?)(?=\s*\))"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        Match num = Regex.Match(match.Value, @"(?<=]\s*,)\s*([+-]?(?=\.\d|\d)(?:\d+)?(?:\.?\d*))(?:[eE]([+-]?\d+))?");
                        if (num.Success)
                        {
                            _mark.Spouse.SetVariable(vartxt.Value, int.Parse(num.Value));
                        }
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[string\s*:\s*var=)(.*?)(\s*\])"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\[string\s*:\s*var=)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    index = cmd.IndexOf(match.Value);
                    cmd = cmd.Remove(index, match.Value.Length);
                    // The string is inserted without quotes. To pass a string value on to a
                    // command, write the quotes around the tag, as in SetVariable(string,[a],
                    // "[string:var=b]").
                    cmd = cmd.Insert(index, _mark.Character.GetVariable<string>(vartxt.Value));
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(?<=SetVariable\(string,)(.*?)(?=\s*\))"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    // The value is the text between the first two quotes, without any whitespace
                    // just before the closing quote. So SetVariable(string,[title], "Sir ") stores
                    // "Sir". With no quoted value, nothing is set.
                    Match str = Regex.Match(match.Value, @"(?<=\s*\"")(.*?)(?=\s*\"")");
                    if (str.Success)
                    {
                        _mark.Character.SetVariable(vartxt.Value, str.Value);
                    }
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[s\s*:\s*string\s*:\s*var=)(.*?)(\s*\])"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\[s\s*:\s*string\s*:\s*var=)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        index = cmd.IndexOf(match.Value);
                        cmd = cmd.Remove(index, match.Value.Length);
                        cmd = cmd.Insert(index, _mark.Spouse.GetVariable<string>(vartxt.Value));
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(?<=SetSpouseVariable\(string,)(.*?)(?=\s*\))"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        Match str = Regex.Match(match.Value, @"(?<=\s*\"")(.*?)(?=\s*\"")");
                        if (str.Success)
                        {
                            _mark.Spouse.SetVariable(vartxt.Value, str.Value);
                        }
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[float\s*:\s*var=)(.*?)(\s*\])"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    index = cmd.IndexOf(match.Value);
                    cmd = cmd.Remove(index, match.Value.Length);
                    cmd = cmd.Insert(index, _mark.Character.GetVariable<float>(vartxt.Value).ToString());
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(?<=SetVariable\(float,)(.*?)(?=\s*\))"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    Match num = Regex.Match(match.Value, @"(?<=]\s*,)\s*([+-]?(?=\.\d|\d)(?:\d+)?(?:\.?\d*))(?:[eE]([+-]?\d+))?");
                    if (num.Success)
                    {
                        _mark.Character.SetVariable(vartxt.Value, float.Parse(num.Value));
                    }
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[s\s*:\s*float\s*:\s*var=)(.*?)(\s*\])"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\[s\s*:\s*float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        index = cmd.IndexOf(match.Value);
                        cmd = cmd.Remove(index, match.Value.Length);
                        cmd = cmd.Insert(index, _mark.Spouse.GetVariable<float>(vartxt.Value).ToString());
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(?<=SetSpouseVariable\(float,)(.*?)(?=\s*\))"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        Match num = Regex.Match(match.Value, @"(?<=]\s*,)\s*([+-]?(?=\.\d|\d)(?:\d+)?(?:\.?\d*))(?:[eE]([+-]?\d+))?");
                        if (num.Success)
                        {
                            _mark.Spouse.SetVariable(vartxt.Value, float.Parse(num.Value));
                        }
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[bool\s*:\s*var=)(.*?)(\s*\])"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\[bool\s*:\s*var=)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    index = cmd.IndexOf(match.Value);
                    cmd = cmd.Remove(index, match.Value.Length);
                    // Boolean.ToString inserts "True" or "False". Trigger(...) below accepts
                    // either, because bool.Parse ignores case.
                    cmd = cmd.Insert(index, _mark.Character.GetVariable<bool>(vartxt.Value).ToString());
                }
            }   
            
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetVariable\(bool,)(.*?)(?=\s*\))"))
            {
                Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                if (vartxt.Success)
                {
                    // Only a lowercase true or false after "]," is recognised. Any other value
                    // leaves the variable unchanged.
                    Match bt = Regex.Match(match.Value, @"(?<=]\s*,)\s*(true)");
                    if (bt.Success)
                    {
                        _mark.Character.SetVariable(vartxt.Value, true);
                    }
                    Match bf = Regex.Match(match.Value, @"(?<=]\s*,)\s*(false)");
                    if (bf.Success)
                    {
                        _mark.Character.SetVariable(vartxt.Value, false);
                    }
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(\[s\s*:\s*bool\s*:\s*var=)(.*?)(\s*\])"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\[s\s*:\s*bool\s*:\s*var=)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        index = cmd.IndexOf(match.Value);
                        cmd = cmd.Remove(index, match.Value.Length);
                        cmd = cmd.Insert(index, _mark.Spouse.GetVariable<bool>(vartxt.Value).ToString());
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            foreach (Match match in Regex.Matches(cmd, @"(?<=SetSpouseVariable\(bool,)(.*?)(?=\s*\))"))
            {
                if (_mark.Spouse != null)
                {
                    Match vartxt = Regex.Match(match.Value, @"(?<=\s*\[)(.*?)(?=\s*\])");
                    if (vartxt.Success)
                    {
                        Match bt = Regex.Match(match.Value, @"(?<=]\s*,)\s*(true)");
                        if (bt.Success)
                        {
                            _mark.Spouse.SetVariable(vartxt.Value, true);
                        }
                        Match bf = Regex.Match(match.Value, @"(?<=]\s*,)\s*(false)");
                        if (bf.Success)
                        {
                            _mark.Spouse.SetVariable(vartxt.Value, false);
                        }
                    }
                }
                else
                {
                    TRIOEditor.Log($"Spouse not found({_mark.Name} Console Commands)", type: TLog.Error);
                }
            }

            #endregion

            #region METHODS

            // Every command argument from here on has already had its read tags replaced, so
            // TRIOMessage("Gold: [int:var=gold]") shows the current gold. The text runs up to the
            // first quote followed by ")", so a message may contain quotes or parentheses as long
            // as they do not appear in that order.
            foreach (Match match in Regex.Matches(cmd, @"(?<=TRIOMessage\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
            {
                _mark.TRIOMessage(match.Value);
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetDescription\s*\(\s*\"")(.*?)(?=\s*\""\s*\))", RegexOptions.IgnoreCase))
            {
                // Turns the two-character sequences backslash-n and backslash-r into real line
                // breaks, so SetDescription("One\nTwo") gives a two-line description. This command
                // name is matched ignoring case, unlike the other commands in this method.
                string desc = Regex.Replace(match.Value, @"(\\n)", "\n");
                desc = Regex.Replace(desc, @"(\\r)", "\r");
                _mark.setDescription(desc);
            }
            // The "(" must follow "Remove" directly, so "RemoveNegativeState(" and
            // "RemovePositiveState(" are not matched here.
            foreach (Match match in Regex.Matches(cmd, @"(?<=Remove\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
            {
                // "this" removes the running mark itself with Reason.Removed. Any other name
                // removes that mark from the character with Reason.Killed. Execution carries on
                // after a removal, so later passes still act on this mark.
                if (match.Value.Equals("this"))
                {
                    _mark.Character.RemoveMark(_mark, Reason.Removed);
                    continue;
                }
                _mark.Character?.RemoveMark(match.Value, Reason.Killed);
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetState\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.Character.ChangeState(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetTriggerState\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
            {
                // The trigger state is stored only when the manager's database knows the name. An
                // unknown name is ignored without any log.
                if (TRIOManager.Instance.database.StateExist(match.Value))
                {
                    _mark.TriggerState = match.Value;
                }
            }
            // Expects true or false in any case. bool.Parse throws FormatException for any other
            // text, nothing here catches it, and so none of the passes after this one run.
            foreach (Match match in Regex.Matches(cmd, @"(?<=Trigger\s*\()(.*?)(?=\s*\))"))
                _mark.setTrigger(bool.Parse(match.Value));
            foreach (Match match in Regex.Matches(cmd, @"(?<=TemporaryState\s*\()(.*?)(?=\s*\))"))
            {
                // The state name is the first quoted text in the arguments.
                Match stateText = Regex.Match(match.Value, @"(?<=\s*\"")(.*?)(?=\s*\"")");
                if (stateText.Success)
                {
                    // The duration is the number after the first comma, so "("Stun", 2.5)" yields
                    // " 2.5".
                    Match duration = Regex.Match(match.Value, @"(?<=\,)(.*?)\d+(\.\d+)?");
                    if (duration.Success)
                    {
                        _mark.Character.TemporaryState(stateText.Value, float.Parse(duration.Value));
                    }
                }
            }
            // The "(" must follow AddMark directly, apart from whitespace, so
            // AddMarkWithInfluence( and AddMarkWithDescription( are not matched here.
            foreach (Match match in Regex.Matches(cmd, @"(?<=AddMark\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.Character.AddMark(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=AddMarkWithInfluence\s*\()(.*?)(?=\s*\))"))
            {
                // The name must start with a word character. For AddMarkWithInfluence("Poison", 3)
                // the name is "Poison".
                Match markName = Regex.Match(match.Value, @"(?<=\s*\"")\w(.*?)(?=\s*\"")");
                if (markName.Success)
                {
                    // Runs from the comma to the first group of digits, which gives " 3" in that
                    // example. A minus sign before the digits is kept, so ", -3" parses to -3.
                    Match influence = Regex.Match(match.Value, @"(?<=\,)(.*?)\d+");
                    if (influence.Success)
                    {
                        _mark.Character.AddMark(markName.Value, int.Parse(influence.Value));
                    }
                }
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=AddMarkWithDescription\s*\()(.*?)(?=\s*\))"))
            {
                string[] str = new string[2];
                // The leading \w stops the gap between two quoted strings from counting as a
                // string. In ("Poison", "Deals damage") the gap starts right after a quote but
                // begins with a comma, so only "Poison" and "Deals damage" match. The first
                // becomes the mark name and the second its description. With only one quoted
                // string, the description passed on is null.
                MatchCollection markNames = Regex.Matches(match.Value, @"(?<=\s*\"")\w(.*?)(?=\s*\"")");
                for (int i = 0; i < markNames.Count; i++)
                    str[i] = markNames[i].Value;
                _mark.Character.AddMark(str[0]).setDescription(str[1]);
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=SpeakLine\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.Character.SpeakLine(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=StartSequence\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.Character.StartSequence(match.Value);
            // The lazy text runs up to the digit before the closing ")", so "SetMax(25)" passes
            // "25"; the same holds for the other numeric setters below.
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetMax\s*\()(.*?)\s*\d(?=\s*\))"))
                _mark.setMaxInfluence(int.Parse(match.Value));
            // Calls increase once per occurrence and ignores whatever is inside the parentheses.
            // The "(" must follow directly, so IncreaseTimer( is not matched. Decrease( below
            // works the same way.
            foreach (Match match in Regex.Matches(cmd, @"(?<=Increase\()(.*?)(?=\))"))
                _mark.increase();
            foreach (Match match in Regex.Matches(cmd, @"(?<=Decrease\()(.*?)(?=\))"))
                _mark.decrease();
            // A whole number with an optional sign, such as "AddInfluence(5)" or "AddInfluence(-3)".
            foreach (Match match in Regex.Matches(cmd, @"(?<=AddInfluence\s*\()\s*[+-]?\d+(?=\s*\))"))
                _mark.addInfluence(int.Parse(match.Value));
            foreach (Match match in Regex.Matches(cmd, @"(?<=AddNegativeState\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.addNegativeState(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=RemoveNegativeState\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.removeNegativeState(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=AddPositiveState\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.addPositiveState(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=RemovePositiveState\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.removePositiveState(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetBaseInfluence\s*\()(.*?)\s*\d(?=\s*\))"))
                _mark.setBaseInfluence(int.Parse(match.Value));
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetThreshold\s*\()(.*?)\s*\d(?=\s*\))"))
                _mark.setThreshold(int.Parse(match.Value));
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetPositiveMultiplier\s*\()(.*?)\s*\d(?=\s*\))"))
                _mark.setPositiveMultiplier(float.Parse(match.Value));
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetNegativeMultiplier\s*\()(.*?)\s*\d(?=\s*\))"))
                _mark.setNegativeMultiplier(float.Parse(match.Value));
            // "Block" must start a word, so "UnBlock(" is not matched here.
            foreach (Match match in Regex.Matches(cmd, @"(?<=\bBlock\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.addBlock(match.Value);
            foreach (Match match in Regex.Matches(cmd, @"(?<=UnBlock\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
                _mark.unBlock(match.Value);
            // Restores the mark's settings from its Default, if it has one, and ignores anything
            // inside the parentheses. Both state lists are cleared and refilled from the Default's
            // entries. Each timer is set only when the Default's IsIncreasing or IsDecreasing flag
            // is true; otherwise the current timer stays. The threshold is always reset.
            foreach (Match match in Regex.Matches(cmd, @"(?<=Default\()(.*?)(?=\))"))
            {
                if (_mark.Default != null)
                {
                    _mark.setNegativeMultiplier(_mark.Default.NegativeMultiplierValue);
                    _mark.setPositiveMultiplier(_mark.Default.PositiveMultiplierValue);
                    _mark.PositiveStates.Clear();
                    foreach (string pos in _mark.Default.PositiveStates)
                        _mark.PositiveStates.Add(pos);
                    _mark.NegativeStates.Clear();
                    foreach (string neg in _mark.Default.NegativeStates)
                        _mark.NegativeStates.Add(neg);
                    if (_mark.Default.IsDecreasing)
                        _mark.decreaseTimer(_mark.Default.DecreaseTimer);
                    if (_mark.Default.IsIncreasing)
                        _mark.increaseTimer(_mark.Default.IncreaseTimer);
                    _mark.setThreshold(_mark.Default.TriggerThreshold);
                }
            }
            // A malformed value is logged, and the commands after it still run.
            foreach (Match match in Regex.Matches(cmd, @"(?<=IncreaseTimer\s*\()(.*?)\s*\d(?=\s*\))"))
            {
                try
                {
                    _mark.increaseTimer(float.Parse(match.Value));
                }
                catch (Exception e)
                {
                    TRIOEditor.Log($"({_mark})Invalid console command. ({match.Value}) - {e.Message}", type: TLog.Error);
                }
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=DecreaseTimer\s*\()(.*?)\s*\d(?=\s*\))"))
            {
                try
                {
                    _mark.decreaseTimer(float.Parse(match.Value));
                }
                catch (Exception e)
                {
                    TRIOEditor.Log($"({_mark})Invalid console command. ({match.Value}) - {e.Message}", type: TLog.Error);
                }
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=SetDuration\s*\()(.*?)\s*\d(?=\s*\))"))
            {
                try
                {
                    _mark.setDuration(float.Parse(match.Value));
                }
                catch (Exception e)
                {
                    TRIOEditor.Log($"({_mark})Invalid console command. ({match.Value}) - {e.Message}", type: TLog.Error);
                }
            }

            //Logging:
            foreach (Match match in Regex.Matches(cmd, @"(?<=Log\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
            {
                try
                {
                    // Writes the quoted text to the Unity console. Read tags in it were already
                    // replaced, so this can show a variable's current value.
                    Debug.Log(match.Value);
                }
                catch (ArgumentException e)
                {
                    TRIOEditor.Log($"({_mark})Invalid console command. ({match.Value}) - {e.Message}", type: TLog.Error);
                }
            }
            foreach (Match match in Regex.Matches(cmd, @"(?<=Chat\s*\(\s*\"")(.*?)(?=\s*\""\s*\))"))
            {
                try
                {
                    // Sends the quoted text to TRIOUI.Log rather than to the Unity console.
                    TRIOUI.Log(match.Value);
                }
                catch (ArgumentException e)
                {
                    TRIOEditor.Log($"({_mark})Invalid console command. ({match.Value}) - {e.Message}", type: TLog.Error);
                }
            }
            #endregion

        }
        /// <summary>
        /// Scans the full CMD text, not the copy with blocks removed. A closing brace with an
        /// indent before it does not end a block. Each block is passed to Execute whole, with its
        /// if line included.
        /// </summary>
        private void RunConditions(Mark mark, Reason reason)
        {
            //Runs each if block whose condition holds:
            foreach (Match match in Regex.Matches(CMD, @"((\bif\()[\w\W]*?(\r?\n}))", RegexOptions.IgnoreCase))
            {
                // The condition is the text up to the first ")", so if(Marked("Poison")) gives
                // Marked("Poison" without its closing parenthesis. The tests below only need the
                // opening quote and the name, so such calls still work. Every test below checks
                // this one string on its own.
                Match condition = Regex.Match(match.Value, @"(?<=if\()(.*?)(?=\))", RegexOptions.IgnoreCase);
                if (condition.Success)
                {
                    //Condition for Booleans:
                    Match variableName = Regex.Match(condition.Value, @"(?<=\[bool\s*:\s*var=)(.*?)(?=\s*\])");
                    // For if([bool:var=alive] == true) the name is "alive". "== true" runs the
                    // block when the variable is true, and "!= true" runs it when the variable is
                    // false.
                    if (variableName.Success)
                    {
                        // The == / != test reads the condition only, not the block body.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\=\s*\=)\s*(true)");
                        if (symbol.Success && mark.Character.GetVariable<bool>(variableName.Value))
                        {
                            // Each matching test runs the whole block again, so a condition that
                            // satisfies several tests executes the block once per test.
                            Execute(mark, reason, match.Value);
                        }
                        symbol = Regex.Match(condition.Value, @"(?<=\=\s*\=)\s*(false)");
                        if (symbol.Success && !mark.Character.GetVariable<bool>(variableName.Value))
                        {
                            Execute(mark, reason, match.Value);
                        }
                        symbol = Regex.Match(condition.Value, @"(?<=\!\s*\=)\s*(true)");
                        if (symbol.Success && !mark.Character.GetVariable<bool>(variableName.Value))
                        {
                            Execute(mark, reason, match.Value);
                        }
                        symbol = Regex.Match(condition.Value, @"(?<=\!\s*\=)\s*(false)");
                        if (symbol.Success && mark.Character.GetVariable<bool>(variableName.Value))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    //Condition for Strings:
                    variableName = Regex.Match(condition.Value, @"(?<=\[string\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        // For if([string:var=name] != "Bob") the block runs unless the variable
                        // equals "Bob" exactly, compared case-sensitively. The == test below reads
                        // its quoted text the same way.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\!\=\s*\"")(.*?)(?=\s*\"")");
                        if (symbol.Success && !mark.Character.GetVariable<string>(variableName.Value).Equals(symbol.Value))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[string\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\=\=\s*\"")(.*?)(?=\s*\"")");
                        if (symbol.Success && mark.Character.GetVariable<string>(variableName.Value).Equals(symbol.Value))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    //Condition for Floats:
                    variableName = Regex.Match(condition.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        // Takes everything after == up to the condition's last digit and trims it.
                        // So [float:var=hp] == 2.5 compares hp with 2.5 using exact float
                        // equality. Any text between the operator and that last digit is parsed
                        // too, so the number has to end the condition.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\=\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<float>(variableName.Value) == float.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        // A ">" followed by "=" is left to the ">=" test below.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\>\s*)(?!=)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<float>(variableName.Value) > float.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        // Likewise a "<" followed by "=" is left to the "<=" test.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\<\s*)(?!=)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<float>(variableName.Value) < float.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        // For [float:var=hp] >= 3 only this test matches, not the > test, so the
                        // block runs once when hp is 3 or more.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\>\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<float>(variableName.Value) >= float.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\<\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<float>(variableName.Value) <= float.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[float\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\!\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<float>(variableName.Value) != float.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }

                    //Condition for Integers:
                    variableName = Regex.Match(condition.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        // The integer tests mirror the float ones. However, int.Parse throws when
                        // the text after the operator is not a whole number, such as 2.5, and
                        // nothing here catches it.
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\=\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<int>(variableName.Value) == int.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\>\s*)(?!=)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<int>(variableName.Value) > int.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\<\s*)(?!=)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<int>(variableName.Value) < int.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\>\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<int>(variableName.Value) >= int.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\<\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<int>(variableName.Value) <= int.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    variableName = Regex.Match(condition.Value, @"(?<=\[int\s*:\s*var=)(.*?)(?=\s*\])");
                    if (variableName.Success)
                    {
                        Match symbol = Regex.Match(condition.Value, @"(?<=\s*\!\=\s*)(.*)\d");
                        if (symbol.Success && mark.Character.GetVariable<int>(variableName.Value) != int.Parse(symbol.Value.Trim()))
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }


                    //Condition for Influence:
                    Match influence = Regex.Match(condition.Value, @"(?<=Influence\s*>\s*)\d(.*)");
                    if (influence.Success && mark.Influence > int.Parse(influence.Value))
                    {
                        Execute(mark, reason, match.Value);
                    }

                    influence = Regex.Match(condition.Value, @"(?<=Influence\s*<\s*)\d(.*)");
                    if (influence.Success && mark.Influence < int.Parse(influence.Value))
                    {
                        Execute(mark, reason, match.Value);
                    }

                    influence = Regex.Match(condition.Value, @"(?<=Influence\s*>=\s*)\d(.*)");
                    if (influence.Success && mark.Influence >= int.Parse(influence.Value))
                    {
                        Execute(mark, reason, match.Value);
                    }

                    influence = Regex.Match(condition.Value, @"(?<=Influence\s*<=\s*)\d(.*)");
                    if (influence.Success && mark.Influence <= int.Parse(influence.Value))
                    {
                        Execute(mark, reason, match.Value);
                    }

                    influence = Regex.Match(condition.Value, @"(?<=Influence\s*==\s*)\d(.*)");
                    if (influence.Success && mark.Influence == int.Parse(influence.Value))
                    {
                        Execute(mark, reason, match.Value);
                    }

                    influence = Regex.Match(condition.Value, @"(?<=Influence\s*!=\s*)\d(.*)");
                    if (influence.Success && mark.Influence != int.Parse(influence.Value))
                    {
                        Execute(mark, reason, match.Value);
                    }
                    //Condition for States:
                    Match state = Regex.Match(condition.Value, @"(?<=State\s*\=\s*\=\s*\"")(.*?)(?=\"")");
                    if (state.Success)
                    {
                        Debug.Log(state.Value);
                        if ((string)mark.Character.CurrentState == state.Value)
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    state = Regex.Match(condition.Value, @"(?<=State\s*\!\s*\=\s*\"")(.*?)(?=\"")");
                    if (state.Success)
                    {
                        if ((string)mark.Character.CurrentState != state.Value)
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    //Other Conditions:
                    Match markConTxt = Regex.Match(condition.Value, @"(?<=!Marked\s*\(\s*\"")(.*?)(?=\s*\"")");
                    if (markConTxt.Success && !mark.Character.Marked(markConTxt.Value, false))
                    {
                        Execute(mark, reason, match.Value);
                    }
                    // The lookbehind skips a Marked that follows "!", so if(!Marked("X")) is not
                    // also treated as Marked("X").
                    markConTxt = Regex.Match(condition.Value, @"(?<=(?<!\!)Marked\s*\(\s*\"")(.*?)(?=\s*\"")");
                    if (markConTxt.Success && mark.Character.Marked(markConTxt.Value, false))
                    {
                        Execute(mark, reason, match.Value);
                    }
                    // Compares the quoted name with the reason passed to RunCommand, which is
                    // Reason.Removed by default. if(Reason != "Killed") runs the block for any
                    // other reason.
                    Match markConReason = Regex.Match(condition.Value, @"(?<=Reason\s*\!\s*\=\s*\"")(.*?)(?=\"")");
                    // Enum.Parse throws for a name that is not a Reason member.
                    if (markConReason.Success)
                    {
                        Reason r = (Reason)Enum.Parse(typeof(Reason), markConReason.Value);
                        if (reason != r)
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    markConReason = Regex.Match(condition.Value, @"(?<=Reason\s*\=\s*\=\s*\"")(.*?)(?=\"")");
                    if (markConReason.Success)
                    {
                        Reason r = (Reason)Enum.Parse(typeof(Reason), markConReason.Value);
                        if (reason == r)
                        {
                            Execute(mark, reason, match.Value);
                        }
                    }
                    // A "Suppressed" preceded by "!" is left to the "!Suppressed" test below.
                    Match markConSpecialTxt = Regex.Match(condition.Value, @"(?<=(?<!\!)Suppressed\s*\(\s*\"")(.*?)(?=\s*\"")");
                    if (markConSpecialTxt.Success)
                    {
                        // "this" checks the running mark. Any other name is looked up on the
                        // character, and a name the character does not hold runs nothing.
                        if (markConSpecialTxt.Value.Equals("this"))
                        {
                            if (mark.Suppressed) Execute(mark, reason, match.Value);
                        }
                        else
                        {
                            if (mark.Character.TryGetMark(markConSpecialTxt.Value, out var theMark) && theMark.Suppressed)
                                Execute(mark, reason, match.Value);
                        }

                    }
                    markConSpecialTxt = Regex.Match(condition.Value, @"(?<=!Suppressed\s*\(\s*\"")(.*?)(?=\s*\"")");
                    if (markConSpecialTxt.Success)
                    {
                        // As above, a name the character lacks also fails this negated test. So
                        // for such a name, neither Suppressed nor !Suppressed runs the block.
                        if (markConSpecialTxt.Value.Equals("this"))
                        {
                            if (!mark.Suppressed) Execute(mark, reason, match.Value);
                        }
                        else
                        {
                            if (mark.Character.TryGetMark(markConSpecialTxt.Value, out var theMark) && !theMark.Suppressed)
                                Execute(mark, reason, match.Value);
                        }
                    }
                    // Matches only when the whole condition is exactly IsMax, with no spaces and
                    // no other tests. !IsMax below works the same way.
                    markConSpecialTxt = Regex.Match(condition.Value, @"^(IsMax)+$");
                    if (markConSpecialTxt.Success && mark.IsMax)
                        Execute(mark, reason, match.Value);
                    markConSpecialTxt = Regex.Match(condition.Value, @"^(!IsMax)+$");
                    if (markConSpecialTxt.Success && !mark.IsMax)
                        Execute(mark, reason, match.Value);
                }
            }
        }
    }
}
