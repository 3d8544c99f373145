/*
 * Trigger zone that spawns one PomiFollow companion when the player enters and hands it the
 * configured speaker name, portrait and message. When the player leaves, it calls ExitScene and
 * drops its reference. The old bird finishes its exit on its own, and re-entering spawns a new
 * one. The null check prevents duplicates while the player stays inside.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class PomiZone : MonoBehaviour
    {
        [SerializeField] private GameObject _birdCompanionPrefab;

        
        
        [Header("Bird Message")]
        [SerializeField] private string _speakerName = "Pomi";
        [SerializeField] private Sprite _speakerPortrait;
        [SerializeField, TextArea] private string _message;

        private PomiFollow _activeBird;
        
        void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player") && _activeBird == null)
            {
                // Instantiated at the prefab's default pose; PomiFollow.Start then moves it
                // off-screen relative to the player.
                var bird = Instantiate(_birdCompanionPrefab);
                _activeBird = bird.GetComponent<PomiFollow>();
                _activeBird.SetMessage(_speakerName, _speakerPortrait, _message);
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag("Player") && _activeBird != null)
            {
                _activeBird.ExitScene();
                _activeBird = null;
            }
        }
    }
}
