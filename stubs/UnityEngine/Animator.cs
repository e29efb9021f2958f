// Stand-in for UnityEngine.Animator, AnimatorStateInfo and RuntimeAnimatorController (Unity engine): parameters and the played state held, nothing animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // A state without clip data lasts one second.
        const float StateLength = 1f;

        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        float stateStart;
        int owner;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // FNV-1a over the UTF-16 code units: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Own(); floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Own(); bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return bools.TryGetValue(id, out v) && v; }

        // A trigger stays set until reset: there are no transitions here to consume it.
        public void SetTrigger(string name) { SetBool(StringToHash(name), true); }
        public void SetTrigger(int id) { SetBool(id, true); }
        public void ResetTrigger(string name) { SetBool(StringToHash(name), false); }
        public void ResetTrigger(int id) { SetBool(id, false); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            stateStart = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime * StateLength);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { length = StateLength, normalizedTime = (Time.time - stateStart) / StateLength };
        }

        // A copied animator (Instantiate) gets parameter tables of its own.
        void Own()
        {
            if (owner == GetInstanceID()) return;
            floats = new Dictionary<int, float>(floats);
            bools = new Dictionary<int, bool>(bools);
            owner = GetInstanceID();
        }
    }
}
