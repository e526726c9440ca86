// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, AnimatorTransitionInfo): layers by
// name with weights, parameters, and a current state per layer set by name, for the mod's calls; no pose is
// animated; not the engine.
//
// Stand-in only, set by the asset bundle placeholder or the game stand-in: layers (names, in order),
// weights (default 1 for layer 0, 0 for the rest), states ("Layer name.State name"; a layer's first
// listed state is where it starts, else it starts in no state), stateSpeeds ("State=parameter": the
// float parameter that scales that state's speed, as the game's playbackRate parameters do).
// Every state is 1 s long; its normalizedTime advances with Time.time times its speed parameter, if
// any. HasState is true for a listed state of the layer or one played on it. A cross-fade is a
// transition of the given duration (normalized durations are of the 1 s state) after which the next
// state is current.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string layerName, stateName;

        public float normalizedTime { get; internal set; }
        public float length => 1f;
        public int shortNameHash => Animator.StringToHash(stateName ?? "");
        public bool IsName(string name) => stateName != null && (name == stateName || name == layerName + "." + stateName);
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public string[] layers = { "Base Layer" };
        public float[] weights;
        public string[] states = new string[0];
        public string[] stateSpeeds = new string[0];

        [NonSerialized] Layer[] layerStates;
        [NonSerialized] Dictionary<int, float> parameters;

        sealed class Layer
        {
            internal float weight;
            internal string state, next;
            internal float norm, nextNorm;
            internal double since, nextSince, fadeStart;
            internal float fadeLength;
            internal readonly HashSet<int> known = new HashSet<int>();
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        Layer[] Layers()
        {
            if (layerStates != null) return layerStates;
            parameters = new Dictionary<int, float>();
            layerStates = new Layer[layers.Length];
            for (int i = 0; i < layers.Length; i++)
            {
                var layer = layerStates[i] = new Layer { weight = weights != null && i < weights.Length ? weights[i] : i == 0 ? 1f : 0f };
                foreach (string s in states.Where(s => s.StartsWith(layers[i] + ".")))
                {
                    string state = s.Substring(layers[i].Length + 1);
                    layer.known.Add(StringToHash(state));
                    if (layer.state == null) layer.state = state;
                }
                layer.since = Time.time;
            }
            return layerStates;
        }

        Layer At(int layerIndex)
        {
            Layer layer = Layers()[layerIndex];
            if (layer.next != null && Time.time >= layer.fadeStart + layer.fadeLength)
            {
                layer.state = layer.next;
                layer.norm = layer.nextNorm;
                layer.since = layer.nextSince;
                layer.next = null;
            }
            return layer;
        }

        float Rate(string state)
        {
            string entry = stateSpeeds.FirstOrDefault(s => s.StartsWith(state + "="));
            return entry == null ? 1f : GetFloat(entry.Substring(state.Length + 1));
        }

        float Norm(string state, float norm, double since) => norm + (float)(Time.time - since) * Rate(state);

        // Speeds change from now on: each layer's times are taken up to now first.
        void Rebase()
        {
            for (int i = 0; i < Layers().Length; i++)
            {
                Layer layer = At(i);
                if (layer.state != null) layer.norm = Norm(layer.state, layer.norm, layer.since);
                if (layer.next != null) layer.nextNorm = Norm(layer.next, layer.nextNorm, layer.nextSince);
                layer.since = layer.nextSince = Time.time;
            }
        }

        public int GetLayerIndex(string layerName) => Array.IndexOf(layers, layerName);
        public float GetLayerWeight(int layerIndex) => Layers()[layerIndex].weight;
        public void SetLayerWeight(int layerIndex, float weight) => Layers()[layerIndex].weight = weight;

        public float GetFloat(int id)
        {
            Layers();
            return parameters.TryGetValue(id, out float v) ? v : 0f;
        }

        public float GetFloat(string name) => GetFloat(StringToHash(name));

        public void SetFloat(int id, float value)
        {
            Rebase();
            parameters[id] = value;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public bool HasState(int layerIndex, int stateID) => Layers()[layerIndex].known.Contains(stateID);

        // Without a layer, the first layer that lists the state (else the base layer).
        int LayerFor(string stateName, int layer)
        {
            if (layer >= 0) return layer;
            int found = Array.FindIndex(Layers(), l => l.known.Contains(StringToHash(stateName)));
            return Math.Max(found, 0);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Layer l = At(LayerFor(stateName, layer));
            bool same = l.next == null && l.state == stateName;
            float norm = float.IsNegativeInfinity(normalizedTime) ? same ? Norm(l.state, l.norm, l.since) : 0f : normalizedTime;
            l.state = stateName;
            l.norm = norm;
            l.since = Time.time;
            l.next = null;
            l.known.Add(StringToHash(stateName));
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) =>
            Fade(stateName, normalizedTransitionDuration, layer, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset);

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) =>
            Fade(stateName, fixedTransitionDuration, layer, fixedTimeOffset);

        void Fade(string stateName, float seconds, int layer, float offset)
        {
            Layer l = At(LayerFor(stateName, layer));
            l.known.Add(StringToHash(stateName));
            if (seconds <= 0f)
            {
                Play(stateName, layer, offset);
                return;
            }
            l.next = stateName;
            l.nextNorm = offset;
            l.nextSince = l.fadeStart = Time.time;
            l.fadeLength = seconds;
        }

        public bool IsInTransition(int layerIndex) => At(layerIndex).next != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = At(layerIndex);
            return new AnimatorStateInfo
            {
                layerName = layers[layerIndex],
                stateName = l.state,
                normalizedTime = l.state == null ? 0f : Norm(l.state, l.norm, l.since),
            };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            Layer l = At(layerIndex);
            if (l.next == null) return default;
            return new AnimatorStateInfo { layerName = layers[layerIndex], stateName = l.next, normalizedTime = Norm(l.next, l.nextNorm, l.nextSince) };
        }

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
        {
            Layer l = At(layerIndex);
            return l.next == null ? default : new AnimatorTransitionInfo { normalizedTime = (float)(Time.time - l.fadeStart) / l.fadeLength };
        }
    }
}
