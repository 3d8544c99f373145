/*
 * Plays an enter feedback when a player character comes into this 2D trigger box, and an exit
 * feedback when the last of that character's colliders leaves. A dictionary keyed by character
 * instance ID counts overlapping colliders per character, so a character with several colliders
 * triggers enter once and exit once. Start also polls on each fixed step, for up to five seconds
 * of physics time, for a player already overlapping the box. The polling stops early once overlaps
 * are being tracked or an OnlyOnce trigger has fired.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using MoreMountains.TopDownEngine;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class MusicZoneTrigger : MonoBehaviour
{
    [Header("Enter")]
    [Tooltip("The MMF_Player that contains the MMF_Playlist feedback for this zone's music")]
    public MMF_Player MusicFeedback;

    [Header("Exit")]
    [Tooltip("The MMF_Player to play when the player leaves this zone (usually the outside area's music)")]
    public MMF_Player ExitMusicFeedback;

    [Header("Options")]
    [Tooltip("Only trigger the enter feedback once?")]
    public bool OnlyOnce = false;

    private bool _hasTriggered = false;
    private BoxCollider2D _collider;

    void Reset()
    {
        // Reset runs when the component is added or reset in the editor; it marks the required box
        // as a trigger so the enter and exit callbacks fire.
        GetComponent<BoxCollider2D>().isTrigger = true;
    }

    System.Collections.IEnumerator Start()
    {
        _collider = GetComponent<BoxCollider2D>();

        // Re-check every physics step until we find a player or OnlyOnce has fired.
        // This handles delayed level initialization where players don't exist yet at Start() time.
        const float timeout = 5f;
        float elapsed = 0f;
        while (elapsed < timeout)
        {
            yield return new WaitForFixedUpdate();
            // Time is counted in fixed steps; at the default step of 0.02 s, the loop runs about
            // 250 times before it stops.
            elapsed += Time.fixedDeltaTime;
            if (_playerOverlapCounts.Count > 0) yield break;
            if (OnlyOnce && _hasTriggered) yield break;
            if (CheckForPlayerAlreadyInside()) yield break;
        }
    }

    /// <summary>
    /// Checks if the player (or any character) is already inside this collider.
    /// Called in Start() to handle the case where the player spawns already
    /// inside the trigger zone.
    /// </summary>
    bool CheckForPlayerAlreadyInside()
    {
        if (OnlyOnce && _hasTriggered) return false; // Already triggered, nothing to do
        if (MusicFeedback == null) return false;

        // If players are already detected overlapping, OnTriggerEnter2D will handle it
        if (_playerOverlapCounts.Count > 0) return false;

        // This query finds every collider overlapping the box's world bounds with no rotation, so
        // a rotated box is tested as its axis-aligned bounds.
        Bounds b = _collider.bounds;
        var hits = Physics2D.OverlapBoxAll(b.center, b.size, 0f);
        foreach (var col in hits)
        {
            if (TryGetPlayerCharacter(col, out Character character))
            {
                int id = character.GetInstanceID();
                // The first player found is recorded with one overlap so its later exit is
                // matched. Only that one character is registered, even if several are inside.
                _playerOverlapCounts[id] = 1;
                MusicFeedback.PlayFeedbacks();
                _hasTriggered = true;
                return true;
            }
        }

        return false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!TryGetPlayerCharacter(other, out Character character))
        {
            return;
        }

        int characterId = character.GetInstanceID();
        // TryGetValue leaves the count at 0 for a new character, so its first collider gives 1 and
        // plays the feedback. A second collider from the same character gives 2 and returns early.
        _playerOverlapCounts.TryGetValue(characterId, out int overlapCount);
        overlapCount++;
        _playerOverlapCounts[characterId] = overlapCount;

        if (overlapCount > 1)
        {
            return;
        }

        // The count is updated before this check so exit tracking stays correct even when the
        // enter feedback is suppressed.
        if (OnlyOnce && _hasTriggered)
        {
            return;
        }

        if (MusicFeedback == null)
        {
            return;
        }

        MusicFeedback.PlayFeedbacks();
        _hasTriggered = true;
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (!TryGetPlayerCharacter(other, out Character character))
        {
            return;
        }

        int characterId = character.GetInstanceID();
        // Exits from characters that were never counted are ignored.
        if (!_playerOverlapCounts.TryGetValue(characterId, out int overlapCount))
        {
            return;
        }

        overlapCount--;
        if (overlapCount > 0)
        {
            _playerOverlapCounts[characterId] = overlapCount;
            return;
        }

        // The entry is removed only when the count reaches zero. The exit feedback then plays on
        // every full exit, whatever OnlyOnce is set to.
        _playerOverlapCounts.Remove(characterId);

        if (ExitMusicFeedback == null)
        {
            return;
        }

        ExitMusicFeedback.PlayFeedbacks();
    }

    bool TryGetPlayerCharacter(Collider2D other, out Character character)
    {
        // The search covers the collider's own object and its parents, so a character's child
        // colliders count as that character. Only characters of Player type qualify.
        character = other.gameObject.GetComponentInParent<Character>();
        return character != null && character.CharacterType == Character.CharacterTypes.Player;
    }

    readonly Dictionary<int, int> _playerOverlapCounts = new Dictionary<int, int>();
}
