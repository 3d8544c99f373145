// Stand-in for LeanTweenType (tweening library, global namespace): the easing curves a tween can follow.
// notUsed (the value of an unset field) eases linearly.
public enum LeanTweenType
{
    notUsed,
    linear,
    easeOutQuad,
    easeInQuad,
    easeInOutQuad,
    easeInCubic,
    easeOutCubic,
    easeInOutCubic,
    easeInSine,
    easeOutSine,
    easeInOutSine,
    easeInBack,
    easeOutBack,
    easeInOutBack,
    easeShake
}
