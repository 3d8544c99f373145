/*
 * Scene component exposing one bloom override set asset assigned in the inspector.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Performance
{
    public sealed class FurySceneBloomOverrideSource : MonoBehaviour
    {
        [SerializeField]
        private FurySceneBloomOverrideSet overrideSet;

        public FurySceneBloomOverrideSet OverrideSet => overrideSet;
    }
}
