/*
 * Shows the fishing icon while a 2D collider is inside this trigger. Colliders are not filtered,
 * and any exit hides the icon.
 */
using UnityEngine;

public class FishingPopUp : MonoBehaviour
{
    [SerializeField] GameObject fishingIcon;

    private void Start()
    {
        fishingIcon.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        fishingIcon.SetActive(true);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        fishingIcon.SetActive(false);
    }

}
