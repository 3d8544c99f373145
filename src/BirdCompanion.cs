/*
 * Empty MonoBehaviour: Start and Update exist but do nothing.
 */
using UnityEngine;

public class BirdCompanion : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
