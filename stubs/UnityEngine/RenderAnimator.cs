// Stand-in for the Unity engine (UnityEngine): Animator, holding parameters, layer weights and speed; it plays no clips.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>No controller is here: the animator keeps what the code sets and fires no animation events.
    /// Its layers are the base layer and every layer the code has given a weight (lists, so that an Instantiate copy
    /// gets its own).</summary>
    [BlankPlaceholder]
    public class Animator : Behaviour
    {
        List<string> boolNames = new List<string>();
        List<bool> boolValues = new List<bool>();
        List<float> layerWeights = new List<float> { 1f };
        string stateName;

        public float speed { get; set; } = 1f;
        public int layerCount => layerWeights.Count;

        public void SetBool(string name, bool value)
        {
            int i = boolNames.IndexOf(name);
            if (i < 0) { boolNames.Add(name); boolValues.Add(value); }
            else boolValues[i] = value;
        }

        public bool GetBool(string name)
        {
            int i = boolNames.IndexOf(name);
            return i >= 0 && boolValues[i];
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            while (layerWeights.Count <= layerIndex) layerWeights.Add(0f);
            layerWeights[layerIndex] = weight;
        }

        public float GetLayerWeight(int layerIndex) => layerIndex < layerWeights.Count ? layerWeights[layerIndex] : 0f;

        public string GetLayerName(int layerIndex) => layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;

        /// <summary>Records the state's name; no clip plays.</summary>
        public void Play(string stateName, int layer, float normalizedTime) => this.stateName = stateName;
    }
}
