using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trigger that lifts the player onto another height, such as a hanging bridge deck. While the
/// player stands in it, the player's object takes the layer of the zone's ground mask and, when
/// asked, its renderers move to the zone's sorting layer with an order offset; the bridge sway is
/// told a player is on it. Where zones overlap, the one with the highest priority decides (the
/// latest entered on a tie). Leaving the last zone restores the player's own layer and sorting.
/// </summary>
public class HeightLayerZone : MonoBehaviour
{
    [SerializeField] private LayerMask groundMask;
    [Tooltip("Obstacles that count while in the zone; kept for the movement's obstacle checks.")]
    [SerializeField] private LayerMask obstaclesMask;
    [Tooltip("Layers not collided with while in the zone; kept for the movement's collision checks.")]
    [SerializeField] private LayerMask ignoreWhileInZoneMask;
    [SerializeField] private int priority;
    [SerializeField] private bool overridePlayerSorting;
    [SerializeField] private string sortingLayer = "Default";
    [SerializeField] private int sortingOrderOffset;
    [SerializeField] private HangingBridgeSway sway;
    [SerializeField] private string playerTag = "Player";

    /// <summary>
    /// What a player had before its first zone, and the zones it stands in, in entry order.
    /// </summary>
    private class PlayerState
    {
        public readonly List<HeightLayerZone> Zones = new List<HeightLayerZone>();
        public HeightLayerZone Applied;
        public int Layer;
        public Renderer[] Renderers;
        public string[] SortingLayers;
        public int[] SortingOrders;
    }

    private static readonly Dictionary<GameObject, PlayerState> _players = new Dictionary<GameObject, PlayerState>();

    private readonly List<GameObject> _occupants = new List<GameObject>();

    public void Configure(LayerMask ground, LayerMask obstacles, LayerMask ignoreWhileOnBridge, int priority, bool overridePlayerSorting, string sortingLayer, int sortingOrderOffset, HangingBridgeSway sway)
    {
        groundMask = ground;
        obstaclesMask = obstacles;
        ignoreWhileInZoneMask = ignoreWhileOnBridge;
        this.priority = priority;
        this.overridePlayerSorting = overridePlayerSorting;
        this.sortingLayer = sortingLayer;
        this.sortingOrderOffset = sortingOrderOffset;
        this.sway = sway;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        GameObject player = GetPlayer(other);
        if (player == null || _occupants.Contains(player))
            return;

        _occupants.Add(player);
        if (sway != null)
            sway.AddPlayerOnBridge();

        if (!_players.TryGetValue(player, out PlayerState state))
        {
            // Players destroyed while in a zone are forgotten.
            var destroyed = new List<GameObject>();
            foreach (var known in _players.Keys)
            {
                if (known == null)
                    destroyed.Add(known);
            }

            foreach (var known in destroyed)
                _players.Remove(known);

            state = new PlayerState
            {
                Layer = player.layer,
                Renderers = player.GetComponentsInChildren<Renderer>(true)
            };

            state.SortingLayers = new string[state.Renderers.Length];
            state.SortingOrders = new int[state.Renderers.Length];
            for (int i = 0; i < state.Renderers.Length; i++)
            {
                state.SortingLayers[i] = state.Renderers[i].sortingLayerName;
                state.SortingOrders[i] = state.Renderers[i].sortingOrder;
            }

            _players[player] = state;
        }

        state.Zones.Add(this);
        ApplyWinningZone(player, state);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        GameObject player = GetPlayer(other);
        if (player != null)
            Leave(player);
    }

    /// <summary>
    /// A zone that goes away lets go of everyone in it.
    /// </summary>
    private void OnDisable()
    {
        for (int i = _occupants.Count - 1; i >= 0; i--)
            Leave(_occupants[i]);
    }

    private void Leave(GameObject player)
    {
        if (!_occupants.Remove(player))
            return;

        if (sway != null)
            sway.RemovePlayerOnBridge();

        if (!_players.TryGetValue(player, out PlayerState state))
            return;

        state.Zones.Remove(this);
        if (state.Zones.Count == 0)
        {
            RestoreState(player, state);
            _players.Remove(player);
            return;
        }

        ApplyWinningZone(player, state);
    }

    private static void ApplyWinningZone(GameObject player, PlayerState state)
    {
        HeightLayerZone winner = null;
        foreach (var zone in state.Zones)
        {
            if (winner == null || zone.priority >= winner.priority)
                winner = zone;
        }

        if (winner == state.Applied)
            return;

        // Each zone applies over the player's own values, never over another zone's.
        RestoreState(player, state);
        state.Applied = winner;
        if (player == null || winner == null)
            return;

        // The player takes the lowest layer of the ground mask.
        for (int layer = 0; layer < 32; layer++)
        {
            if ((winner.groundMask.value & (1 << layer)) != 0)
            {
                player.layer = layer;
                break;
            }
        }

        if (winner.overridePlayerSorting)
        {
            for (int i = 0; i < state.Renderers.Length; i++)
            {
                if (state.Renderers[i] == null)
                    continue;
                state.Renderers[i].sortingLayerName = winner.sortingLayer;
                state.Renderers[i].sortingOrder = state.SortingOrders[i] + winner.sortingOrderOffset;
            }
        }
    }

    private static void RestoreState(GameObject player, PlayerState state)
    {
        if (state.Applied == null || player == null)
        {
            state.Applied = null;
            return;
        }

        player.layer = state.Layer;
        for (int i = 0; i < state.Renderers.Length; i++)
        {
            if (state.Renderers[i] == null)
                continue;
            state.Renderers[i].sortingLayerName = state.SortingLayers[i];
            state.Renderers[i].sortingOrder = state.SortingOrders[i];
        }

        state.Applied = null;
    }

    /// <summary>
    /// The player's root: the object of the collider's rigidbody when it has one, else the
    /// collider's own object; either must carry the player tag.
    /// </summary>
    private GameObject GetPlayer(Collider2D other)
    {
        if (other == null)
            return null;

        Rigidbody2D body = other.attachedRigidbody;
        if (body != null && body.CompareTag(playerTag))
            return body.gameObject;

        return other.CompareTag(playerTag) ? other.gameObject : null;
    }
}
