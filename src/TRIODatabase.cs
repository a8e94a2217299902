  using System;
  using UnityEngine;
  using System.Collections.Generic;
  using System.Linq;
  using Random = UnityEngine.Random;

  namespace Sollaren
  {
    /// <summary>
    /// An extension of the Scriptable Object where the variables relating to The Intrepid Relationship Object (TRIO) are stored.
    /// </summary>
    public sealed class TRIODatabase : ScriptableObject
    {
      /// <summary>
      /// A list of all the Intepid States
      /// </summary>
      public List<IState> States;
      /// <summary>
      /// A list of all the intrepid marks
      /// </summary>
      public List<Mark> Marks;
      /// <summary>
      /// A list of all the variables in the database.
      /// </summary>
      public List<Variable> Variables;
      /// <summary>
      /// Prints the debug version of the message. This is just for succesful messages. Use <see cref="TRIODebug"/> to force a debug message out.
      /// </summary>
      [HideInInspector] public bool DebugMode = false;
      /// <summary>
      /// A singleton of the database.
      /// </summary>
      public static TRIODatabase Instance;

      /// <summary>
      /// Every new asset starts with a "Normal" state at index 0, which DefaultState relies on.
      /// </summary>
      public TRIODatabase()
      {
        States = new List<IState>();
        States.Add(new IState("Normal", State.State));
        Marks = new List<Mark>();
        Variables = new List<Variable>();
      }

      public bool MarkExist(string markName) => Marks.Exists(e => e.Name == markName);
      public bool TryGetMark(string markName, out Mark mark)
      {

        mark = Marks.Find(e => e.Name == markName);
        return mark != null;

      }
      public bool TryGetMark(int ID, out Mark mark)
      {

        mark = Marks.Find(e => e.UniqueID == ID);
        return mark != null;

      }
      public Mark GetMark(string markName) => Marks.Find(e => e.Name == markName);
      public bool StateExist(string stateName) => States.Exists(s => s.Name == stateName);
      public IState stringToState(string stateName) => States.Find(s => s.Name == stateName);
      /// <summary>
      /// Running this also strips states with empty names from the database. It iterates over a
      /// snapshot copy so that removal does not break the loop.
      /// </summary>
      public string[] StateArray()
      {
        string[] stateArray = new string[0];
        foreach (IState state in States.ToList())
        {
          if (string.IsNullOrEmpty(state.Name))
          {
            States.Remove(state);
            continue;

          }

          stateArray = TRIOUtils.AddArray(stateArray, state.Name);
        }


        return stateArray;
      }

      public string[] StateArray(State @class)
      {
        string[] stateArray = new string[0];
        foreach (IState state in States.ToList())
        {
          if (string.IsNullOrEmpty(state.Name))
          {
            States.Remove(state);
            continue;

          }
          if (state.Class == @class)
          {
            stateArray = TRIOUtils.AddArray(stateArray, state.Name);

          }


        }

        return stateArray;
      }

      /// <summary>
      /// Throws if no database has been enabled yet, or if the States list is empty.
      /// </summary>
      public static IState DefaultState { get { return Instance.States[0]; } }
      void OnEnable()
      {
        // The first enabled asset becomes the instance and later ones never replace it.
        if (Instance == null)
        {
          Instance = this;
        }
      }


    }

  }
