/*
 * Adds hover feedback to a menu button. On pointer enter it shows a glove marker that swings
 * horizontally around its start position each frame, tweens the button text up in scale and plays
 * a hover sound. On exit it hides the glove and tweens the text back to unit scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using TMPro;

public class MenuButtonHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Selector Glove")]
    [SerializeField] private RectTransform selectorGlove;
    [SerializeField] private float pingPongDistance = 10f;
    [SerializeField] private float pingPongSpeed = 3f;

    [Header("Text Scale")]
    [SerializeField] private float hoverScale = 1.15f;
    [SerializeField] private float scaleDuration = 0.15f;
    
    [Header("Sound")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip hoverSound;

    private TextMeshProUGUI buttonText;
    private Vector3 gloveStartPos;
    private bool isHovering;

    private void Awake()
    {
        buttonText = GetComponentInChildren<TextMeshProUGUI>();
        if (selectorGlove)
        {
            // The rest position is captured once, before the glove is hidden, so every later swing
            // is centred on it.
            gloveStartPos = selectorGlove.localPosition;
            selectorGlove.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (!isHovering || !selectorGlove) return;

        // The offset ranges over plus or minus pingPongDistance; with the defaults of 10 and 3,
        // one full swing takes about 2.09 seconds.
        float pingPong = Mathf.Sin(Time.time * pingPongSpeed) * pingPongDistance;
        selectorGlove.localPosition = new Vector3(
            gloveStartPos.x + pingPong,
            gloveStartPos.y,
            gloveStartPos.z
        );
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;

        if (selectorGlove)
        {
            // The glove snaps back to its rest position before it is shown again.
            selectorGlove.localPosition = gloveStartPos;
            selectorGlove.gameObject.SetActive(true);
        }

        if (buttonText)
        {
            // The tween targets an absolute scale, so repeated enters do not compound the growth.
            LeanTween.scale(buttonText.rectTransform, Vector3.one * hoverScale, scaleDuration);
        }
        
        if (audioSource && hoverSound)
            audioSource.PlayOneShot(hoverSound);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;

        if (selectorGlove)
        {
            selectorGlove.gameObject.SetActive(false);
        }

        if (buttonText)
        {
            // The text returns to unit scale whatever scale it had before the first hover.
            LeanTween.scale(buttonText.rectTransform, Vector3.one, scaleDuration);
        }
    }
}
