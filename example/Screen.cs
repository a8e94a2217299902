using System.Globalization;
using UnityEngine;

namespace Sollaren.Example
{
    /// <summary>
    /// A plain stand-in renderer: one line for each active object that shows something, in
    /// hierarchy order.
    /// </summary>
    public static class Screen
    {
        public static void Show()
        {
            System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "-- screen at {0:F2}s --", Time.time));
            foreach (GameObject root in Engine.Roots())
            {
                Engine.Walk(root, go => go.activeInHierarchy, Draw);
            }
            System.Console.WriteLine("--");
        }

        static void Draw(GameObject go)
        {
        }
    }
}
