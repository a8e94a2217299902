/*
 * Persists every TRIOManager character in one JSON file and restores it. Save builds a RootParent
 * with one Roots entry per character and overwrites the file, while each load or query re-reads
 * and parses the whole file and looks entries up by character ID. Restoring a character appends
 * its saved marks, re-applies its overridden variables and restores its state. It then refreshes
 * the character's block list and data, raising TRIOManager's events along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Sollaren
{
    public sealed class TRIOSaveSystem
    {
        //Save Stuff
        public static readonly string Path = Application.dataPath + TRIOSettings.SAVE_DIRECTORY;
        /// <summary>
        /// Both paths are fixed once, when the class is first used. With the settings shown, the
        /// file is Application.dataPath + "/TRIO/save.t".
        /// </summary>
        public static readonly string FullPath = Path + "/save.t";


        public static void Save()
        {
            // Creating the folder first lets WriteAllText succeed on a first save.
            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }

            RootParent rootData = new RootParent();

            // The file is overwritten as a whole, so only characters in
            // TRIOManager.Instance.Characters at save time remain in it.
            foreach (TCharacter character in TRIOManager.Instance.Characters)
            {
                // Only variables flagged Overrided are written, and loading sets only these back.
                List<Variable> overriddenVariables =
                    character.Variables.FindAll((Variable v) => v.Overrided == true);

                // temporaryState records whether temporaryEnumerator is non-null at save time.
                // temporaryDuration is stored as the character holds it.
                Roots data = new Roots()
                {
                    ID = character.ID,
                    State = character.CurrentState,
                    Marks = character.Marks,
                    Variables = overriddenVariables,
                    temporaryState = character.temporaryEnumerator != null,
                    temporaryDuration = character.temporaryDuration
                };
                rootData.characterData.Add(data);
                // Fires per character once its entry is built but before anything is written.
                // _onSave below fires only after the write.
                TRIOManager.Instance._onSaveCharacter?.Invoke(character);
            }

            // Save the character data to a JSON file.
            var json = JsonUtility.ToJson(rootData);
            File.WriteAllText(FullPath, json);

            TRIOManager.Instance._onSave?.Invoke();
        }

        /// <summary>
        /// Restores a single character; with no file, or no entry matching its ID, nothing changes
        /// and no event fires. Unlike Load(), it skips ReloadSave, so saved marks are added to the
        /// marks the character already has.
        /// </summary>
        public static void Load(TCharacter character)
        {
            if (File.Exists(FullPath))
            {
                RootParent rootParent = null;
                string jsonString = File.ReadAllText(FullPath);

                rootParent = JsonUtility.FromJson<RootParent>(jsonString);

                Roots characterRoot = rootParent.characterData.Find((Roots d) => d.ID == character.ID);
                if (characterRoot != null)
                {
                    foreach (Mark mark in characterRoot.Marks)
                    {
                        // Each mark gets an empty Suppressors list and this character as owner
                        // before the database console is copied in and the mark is appended.
                        mark.Suppressors = new List<string>();
                        mark.Character = character;
                        LoadConsole(mark);
                        character.Marks.Add(mark);
                    }

                    foreach (Variable variable in characterRoot.Variables)
                    {
                        // Each saved value goes back through SetVariable from its type's override
                        // field. A VariableType outside these five cases is skipped.
                        switch (variable.Type)
                        {
                            case VariableType.String:
                                character.SetVariable(variable.Name, variable.StringOverrideValue);
                                break;
                            case VariableType.Object:
                                character.SetVariable(variable.Name, variable.ObjectOverrideValue);
                                break;
                            case VariableType.Int:
                                character.SetVariable(variable.Name, variable.IntOverrideValue);
                                break;
                            case VariableType.Float:
                                character.SetVariable(variable.Name, variable.FloatOverrideValue);
                                break;
                            case VariableType.Bool:
                                character.SetVariable(variable.Name, variable.BoolOverrideValue);
                                break;
                        }
                    }

                    // characterRoot.State must be non-null, since its Name is read. A saved
                    // temporary state restarts through TemporaryState with the stored duration.
                    if (!characterRoot.temporaryState)
                        character.ChangeState(characterRoot.State.Name, 0);
                    else
                        character.TemporaryState(characterRoot.State.Name, characterRoot.temporaryDuration);

                    // The refreshes run only after marks, variables and state are all in place.
                    character.RefreshBlockList();
                    character.RefreshData(true);

                    TRIOEditor.Log($"Saved TRIO Data is load.", TLog.Log, character);
                    TRIOManager.Instance._onLoadCharacter?.Invoke(character);
                }
            }
        }

        /// <summary>
        /// Restores every character that has a saved entry, calling ReloadSave on each before
        /// applying the entry. Characters without an entry are left untouched. The log line and
        /// _onLoad fire once after the loop, and only when the file exists.
        /// </summary>
        public static void Load()
        {
            if (File.Exists(FullPath))
            {
                RootParent rootParent = null;
                string jsonString = File.ReadAllText(FullPath);
                rootParent = JsonUtility.FromJson<RootParent>(jsonString);


                foreach (TCharacter character in TRIOManager.Instance.Characters)
                {
                    Roots characterRoot = rootParent.characterData.Find((Roots d) => d.ID == character.ID);

                    if (characterRoot != null)
                    {
                        character.ReloadSave();

                        foreach (Mark mark in characterRoot.Marks)
                        {
                            mark.Suppressors = new List<string>();
                            mark.Character = character;
                            LoadConsole(mark);
                            character.Marks.Add(mark);
                        }

                        foreach (Variable variable in characterRoot.Variables)
                        {
                            switch (variable.Type)
                            {
                                case VariableType.String:
                                    character.SetVariable(variable.Name, variable.StringOverrideValue);
                                    break;
                                case VariableType.Object:
                                    character.SetVariable(variable.Name, variable.ObjectOverrideValue);
                                    break;
                                case VariableType.Int:
                                    character.SetVariable(variable.Name, variable.IntOverrideValue);
                                    break;
                                case VariableType.Float:
                                    character.SetVariable(variable.Name, variable.FloatOverrideValue);
                                    break;
                                case VariableType.Bool:
                                    character.SetVariable(variable.Name, variable.BoolOverrideValue);
                                    break;
                            }
                        }

                        if (!characterRoot.temporaryState)
                            character.ChangeState(characterRoot.State.Name, 0);
                        else
                            character.TemporaryState(characterRoot.State.Name, characterRoot.temporaryDuration);

                        character.RefreshBlockList();
                        character.RefreshData(true);
                        TRIOManager.Instance._onLoadCharacter?.Invoke(character);
                    }
                }

                TRIOEditor.Log($"Saved TRIO Data is load.");

                TRIOManager.Instance._onLoad?.Invoke();
            }
        }

        /// <summary>
        /// Copies Console and Default from the database mark with the same UniqueID. If none is
        /// found, the console read from the file stays.
        /// </summary>
        public static void LoadConsole(Mark mark)
        {
            if (TRIOManager.Instance.database.TryGetMark(mark.UniqueID, out var data))
            {
                mark.Console = data.Console;
                mark.db_d_efault(data);
            }
        }

        /// <summary>
        /// Reads and parses the whole file on every call. Returns true only when the file exists
        /// and holds an entry with this character's ID.
        /// </summary>
        public static bool SaveExist(TCharacter character)
        {
            if (File.Exists(FullPath))
            {
                RootParent rootParent = null;
                string jsonString = File.ReadAllText(FullPath);
                rootParent = JsonUtility.FromJson<RootParent>(jsonString);
                Roots characterRoot = rootParent.characterData.Find((Roots d) => d.ID == character.ID);

                if (characterRoot != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public static void RemoveSave(TCharacter character)
        {
            if (File.Exists(FullPath))
            {
                RootParent rootParent = null;
                string jsonString = File.ReadAllText(FullPath);
                rootParent = JsonUtility.FromJson<RootParent>(jsonString);

                // Find returns only the first entry with this ID. The file is rewritten and the
                // event fires only when such an entry was found.
                Roots characterRoot = rootParent.characterData.Find((Roots d) => d.ID == character.ID);
                if (characterRoot != null)
                {
                    rootParent.characterData.Remove(characterRoot);
                    var json = JsonUtility.ToJson(rootParent);
                    File.WriteAllText(FullPath, json);

                    TRIOManager.Instance._onRemoveSaveCharacter?.Invoke(character);
                }
            }
        }

        public static void RemoveSave()
        {
            if (File.Exists(FullPath))
            {
                // Deletes the save for all characters at once. The event fires only if a file
                // existed.
                File.Delete(FullPath);
                TRIOManager.Instance._onRemoveSaveFile?.Invoke();
            }
        }
    }
}
