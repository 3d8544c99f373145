/*
 * Erases all PlayerPrefs when it wakes, in edit mode too, then removes itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class DeleteSaveData : MonoBehaviour
{
    private void Awake()
    {
        PlayerPrefs.DeleteAll();
        Debug.Log("PrefsDeleted");
        DestroyImmediate(this);
    }
}
