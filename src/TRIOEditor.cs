/*
 * Writes TRIO-prefixed rich-text messages to the Unity console and supplies helpers that wrap
 * strings in rich-text tags. Log drops non-error messages when a database exists with DebugMode
 * off. It also highlights known state and mark names and tags each line with the sender's name.
 */
using UnityEngine;

namespace Sollaren
{
    public static class TRIOEditor
    {
        public static void Log(string message, TLog type = TLog.Log, object sender = null)
        {
            TRIODatabase database = TRIODatabase.Instance;

            if (database != null && !database.DebugMode && type != TLog.Error)
            {
                return;
            }

            if (database != null)
            {
                foreach (IState state in TRIODatabase.Instance.States)
                {
                    // Plain substring replacement: every occurrence of a state name, even inside a
                    // longer word, is wrapped in bold green tags. Mark names get red instead.
                    message = message.Replace(state.Name, Bold(Color(state.Name, "green")));
                }

                foreach (Mark mark in TRIODatabase.Instance.Marks)
                {
                    message = message.Replace(mark.Name, Bold(Color(mark.Name, "red")));
                }
            }

            var senderName = string.Empty;
            if (sender != null)
            {
                // A GameObject sender shows its object name and any other sender shows its type
                // name. A null sender leaves the parentheses empty.
                if (sender.GetType() == typeof(GameObject))
                {
                    senderName = (sender as GameObject).name;
                }
                else
                {
                    senderName = sender.GetType().Name;
                }
            }

            // All three kinds go through Debug.Log and differ only in header colour. A TLog value
            // other than these three prints nothing.
            if (type == TLog.Log)
                Debug.Log(Bold(Color("» TRIO( " + Color(senderName, "gray") + " ): ", "green")) + message);
            else if (type == TLog.Error)
                Debug.Log(Bold(Color("» TRIO( " + Color(senderName, "gray") + " ): ", "red")) + message);
            else if (type == TLog.Warning)
                Debug.Log(Bold(Color("» TRIO( " + Color(senderName, "gray") + " ): ", "yellow")) + message);
        }

        public static string Bold(string str)
        {
            return "<b>" + str + "</b>";
        }

        /// <summary>
        /// For example, Color("x", "green") returns &lt;color=green&gt;x&lt;/color&gt;.
        /// </summary>
        public static string Color(string str, string clr)
        {
            return string.Format("<color={0}>{1}</color>", clr, str);
        }

        public static string Italic(string str)
        {
            return "<i>" + str + "</i>";
        }

        public static string Size(string str, int size)
        {
            return string.Format("<size={0}>{1}</size>", size, str);
        }

        public static string Link(string link, string text)
        {
            return string.Format("<link={0}>{1}</link>", link, text);
        }
    }
}
