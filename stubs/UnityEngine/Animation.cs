// Stand-in for the Unity engine's Animator, Animation and AnimationClip. Plain: nothing is animated
// and no animation event fires. Animator keeps its parameters (bools, triggers) and the state last
// played; Animation keeps the clip last played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object { }

    public class Animation : Behaviour
    {
        string m_Playing;

        public bool Play(string animation)
        {
            m_Playing = animation;
            return true;
        }
    }

    public class Animator : Behaviour
    {
        struct Parameter
        {
            public string name;
            public bool value;
        }

        readonly List<Parameter> m_Bools = new List<Parameter>();
        readonly List<string> m_Triggers = new List<string>();
        string m_State;

        public void Play(string stateName)
        {
            Play(stateName, -1, float.NegativeInfinity);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
        }

        public void SetBool(string name, bool value)
        {
            int i = m_Bools.FindIndex(p => p.name == name);
            Parameter param = new Parameter { name = name, value = value };
            if (i >= 0) m_Bools[i] = param;
            else m_Bools.Add(param);
        }

        // A trigger stays set until a transition would consume it; no transition runs here.
        public void SetTrigger(string name)
        {
            if (!m_Triggers.Contains(name)) m_Triggers.Add(name);
        }
    }
}
