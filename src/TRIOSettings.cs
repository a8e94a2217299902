/*
 * Shared settings: a version label, the save subfolder that TRIOSaveSystem appends to
 * Application.dataPath, numeric limits, and animation-related names. editorFolds is a mutable
 * static dictionary of string-keyed flags that lives as long as the loaded domain.
 */
using System.Collections.Generic;

namespace Sollaren
{
    public static class TRIOSettings
    {
        //Versions
        public static readonly string VERSION = @"tV[0.1] Beta";

        //Save Settings
        public static readonly string SAVE_DIRECTORY = @"/TRIO";

        //Controllers
        public static readonly int MAX_UNITY_EVENTS = 24;
        public static readonly int MIN_CHARACTER = 2;

        //Influence
        public static readonly int MAX_MARK_INFLUENCE = 999;
        /// <summary>
        /// Together with MAX_STATE_INFLUENCE this gives a symmetric range of -999 to 999.
        /// </summary>
        public static readonly int MIN_STATE_INFLUENCE = -999;

        public static readonly int MAX_STATE_INFLUENCE = 999;

        //Animation Layer
        public static readonly string LIPS_LAYER_NAME = "TRIO";
        public static readonly string SPEAKING_BLEND_PARAMETER_NAME = "TrioBlend";
        public static readonly string SPEAKING_SPEED_PARAMETER_NAME = "TrioSpeed";
        public static readonly string SPEAKING_PARAMETER_NAME = "TrioSpeaking";


        public static Dictionary<string, bool> editorFolds = new Dictionary<string, bool>();
    }
}
