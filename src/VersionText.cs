/*
 * Shows the application's version string in the TextMeshPro label on this object, set once in
 * Awake.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class VersionText : MonoBehaviour
{
    private TextMeshProUGUI versionTxt;
    void Awake()
    {
        versionTxt = GetComponent<TextMeshProUGUI>();

        versionTxt.text = Application.version;
    }

}
