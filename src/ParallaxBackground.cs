/*
 * Scrolls up to three UI layers leftward every frame at their own speeds, giving a parallax
 * effect. StartParallax shows the two character objects and turns scrolling on; StopParallax only
 * halts movement, leaving positions and characters as they are. With autoStart set, Start begins
 * scrolling by itself; otherwise another script must call StartParallax. Any unassigned layer or
 * character is skipped.
 */
using UnityEngine;

public class ParallaxBackground : MonoBehaviour
{
    [Header("Parallax Layers")]
    [SerializeField] private RectTransform layer0;
    [SerializeField] private RectTransform layer1;
    [SerializeField] private RectTransform layer2;

    [Header("Speed Settings")]
    [SerializeField] private float speed0 = 5f;
    [SerializeField] private float speed1 = 15f;
    [SerializeField] private float speed2 = 30f;

    [Header("Characters")]
    [SerializeField] private GameObject nala;
    [SerializeField] private GameObject pomi;

    [Header("Settings")]
    [Tooltip("Check this for standalone use (e.g. loading screen). Uncheck when controlled by another script.")]
    [SerializeField] private bool autoStart = false;

    private bool isActive = false;

    void Start()
    {
        if (autoStart)
        {
            StartParallax();
        }
    }

    public void StartParallax()
    {
        if (nala) nala.SetActive(true);
        if (pomi) pomi.SetActive(true);
        isActive = true;
    }

    public void StopParallax()
    {
        isActive = false;
    }

    void Update()
    {
        if (!isActive) return;

        float deltaTime = Time.deltaTime;

        // Each layer moves left independently
        if (layer0)
        {
            // Speeds are local units per second, so speed2 = 30 at 60 fps moves layer2 by 0.5
            // units per frame.
            layer0.localPosition += Vector3.left * speed0 * deltaTime;
        }

        if (layer1)
        {
            layer1.localPosition += Vector3.left * speed1 * deltaTime;
        }

        if (layer2)
        {
            layer2.localPosition += Vector3.left * speed2 * deltaTime;
        }
    }
}
