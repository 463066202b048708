/*
 * Hosts the add-on's coroutines and calls Panel.Tick every frame from one hidden object that
 * survives scene changes.
 */
using UnityEngine;

namespace AutoBuild
{
    // Dedicated MonoBehaviour on a persistent GameObject: the equip runs are coroutines, and
    // coroutines require a MonoBehaviour. It also ticks the panel every frame.
    internal class Runner : MonoBehaviour
    {
        private static Runner _instance;

        public static Runner Get()
        {
            // Unity's null check also treats a destroyed object as null, so a destroyed runner is
            // replaced by a new one.
            if (_instance == null)
            {
                var go = new GameObject("AutoBuild_Runner");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Runner>();
            }
            return _instance;
        }

        private void Update()
        {
            Panel.Tick(false);
        }
    }
}
