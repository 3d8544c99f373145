using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TMPLinkHandler : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private TextMeshProUGUI tmpText;

    //Ligas establecidas para Autorización de privacidad y política de tratamiento de datos
    private readonly string autorizationLink = "https://www.foundation.example/docs/consent-clause.pdf";
    /// <summary>
    /// The two addresses are opened only through the link IDs checked below.
    /// </summary>
    private readonly string privacyPolicyLink = "https://www.foundation.example/game-privacy-policy/";

    public void OnPointerClick(PointerEventData eventData)
    {
        // Detecta si se hizo clic sobre algún link dentro del texto TMP
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(tmpText, eventData.position, null);

        // FindIntersectingLink gives -1 when the click does not land on a link tag, so clicks on
        // plain text do nothing.
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = tmpText.textInfo.linkInfo[linkIndex];
            string linkID = linkInfo.GetLinkID(); // Ej: "tratamiento", "privacidad"

            // The IDs must match the link tags in the TMP text exactly; any other ID is ignored
            // with no message.
            if(linkID == "tratamiento")
            {
                Debug.Log("Abrir autorización de tratamiento de datos");
                Application.OpenURL(autorizationLink);
            }
            else if(linkID == "privacidad")
            {
                Debug.Log("Abrir política de privacidad");
                Application.OpenURL(privacyPolicyLink);
            }
        }
    }
}
