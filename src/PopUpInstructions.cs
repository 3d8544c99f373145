/*
 * Shows the popup while a Player-tagged collider enters this trigger, and hides it when any
 * collider exits.
 */
using UnityEngine;

public class PopUpInstructions : MonoBehaviour
{
  [SerializeField] GameObject popup;


  private void OnTriggerEnter2D(Collider2D collision)
  {
    if (collision.CompareTag("Player"))
      popup.SetActive(true);
  }

  private void OnTriggerExit2D(Collider2D collision)
  {
    popup.SetActive(false);
  } 
}
