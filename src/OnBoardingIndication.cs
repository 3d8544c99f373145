/*
 * One onboarding step, picked out by an ID set in the inspector, that is shown by activating its
 * GameObject and hidden by deactivating it. IndicationItem pairs an Image with an array of
 * sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnBoardingIndication : MonoBehaviour
{
    [SerializeField] private int indicationID;
    [SerializeField] private IndicationItem[] indicationItems;

    public int IndicationID => indicationID;

    public void Initialize()
    {
        gameObject.SetActive(true);
    }
    
    public void Conclude()
    {
        gameObject.SetActive(false);
    }
}

[System.Serializable]
public class IndicationItem
{
    public Image indicationImage;
    public Sprite[] indicationSprites;
}
