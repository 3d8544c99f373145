/*
 * Quest track template that remembers whether it has already been shown, so the tracker can skip
 * showing it again.
 */
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class StandardUIQuestTrackTemplateExtended : StandardUIQuestTrackTemplate
{
    protected bool _questShowed;
    public bool QuestShowed { get {  return _questShowed; } }

    public virtual void SetQuestShowed(bool showed)
    {
        _questShowed = showed;
    }
}
