/*
 * Asset that stores an animation name and converts it to its Animator hash on request.
 */
#nullable enable
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Animation/Parameter", fileName = "Animation")]
public class AnimationParameterSO : ScriptableObject
{
    public string animationName = string.Empty;

    private int animationHash;

    public int GetAnimationHash()
    {
        animationHash = Animator.StringToHash(animationName);
        return animationHash;
    }
}
