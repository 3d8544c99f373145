/*
 * Keeps a map sprite given by callers and shows the map by activating the assigned UI object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapInteractor : MonoBehaviour
{
    [SerializeField] private GameObject mapUI;

    private Sprite mapSprite;

    public void SetMapImage(Sprite currentMapSprite)
    {
        mapSprite = currentMapSprite;
    }

    public void ShowMap()
    {
        mapUI.SetActive(true);
    }
}
