/*
 * Flips the sprite renderer's visibility at random intervals while this component is enabled.
 */
using UnityEngine;
using System.Collections;

public class BlinkSprite : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }

    IEnumerator Blink()
    {
        while (true)
        {
            // Each wait lasts between one and three seconds.
            float interval = Random.Range(1f, 3f);
            spriteRenderer.enabled = !spriteRenderer.enabled;

            yield return new WaitForSeconds(interval);
        }
    }

    void OnEnable()
    {
        // OnEnable runs before Start, so Blink's immediate first toggle relies on the renderer
        // found in Awake.
        StartCoroutine(Blink());
    }

    void OnDisable()
    {
        // The sprite stays in whatever state it was last toggled to.
        StopAllCoroutines();
    }
}
