using UnityEngine;
using UnityEngine.UI;

namespace GallaTix.FuryCash.UI
{
    public class UI_Quests : MonoBehaviour
    {
       [SerializeField] private Text questText;
        [SerializeField] private RectTransform questsPanel;

        /// <summary>
        /// Muestra la descripción de una misión/objetivo en la caja de mensajes por una duración determinada.
        /// </summary>
        public void ShowQuestMessage(string description, float duration)
        {
            questText.text = description;
            questsPanel.gameObject.SetActive(true); 
            
            // Cancelar si ya hay un Invoke activo para HideMessage
            if (IsInvoking(nameof(HideMessage)))
            {
                CancelInvoke(nameof(HideMessage));
            }
            
            // Programar la desaparición
            Invoke(nameof(HideMessage), duration);
        }

        private void HideMessage()
        {
            questsPanel.gameObject.SetActive(false);
        }
    }
}
