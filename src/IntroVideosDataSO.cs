/*
 * Asset listing video references, each with a watched flag. The setters and the getter find the
 * first entry whose reference, or whose reference's videoName, matches. Calls with no match change
 * nothing, and GetVideoWatched returns false for them and for a null reference. RestartVideoData
 * clears every flag.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "VideoStorage", menuName = "ScriptableObjects/Video/Settings")]
public class IntroVideosDataSO : ScriptableObject
{
    public List<IntroVideoStoraged> videoReferences;

    public void SetVideoWatched(VideoReferenceSO videoReferenceSO, bool isWatched)
    {
        // Array.Find searches a copied array of the list and returns null when no entry matches.
        IntroVideoStoraged r = Array.Find(videoReferences.ToArray(), obj => obj.videoReference == videoReferenceSO);

        if (r != null)
        {
            r.videoWatched = isWatched;
        }

    }

    public void SetVideoWatched(string videoReferenceSO, bool isWatched)
    {
        // Matches by the referenced asset's videoName string instead of by the asset itself.
        IntroVideoStoraged r = Array.Find(videoReferences.ToArray(), obj => obj.videoReference.videoName == videoReferenceSO);

        if (r != null)
        {
            r.videoWatched = isWatched;
        }

    }

    public bool GetVideoWatched(VideoReferenceSO videoReferenceSO)
    {
        bool b = false;

        if(videoReferenceSO != null)
        {
            IntroVideoStoraged r = Array.Find(videoReferences.ToArray(), obj => obj.videoReference == videoReferenceSO);

            if (r != null)
            {
                b = r.videoWatched;
            }
        }

        return b;
    }

    public void RestartVideoData()
    {
        foreach (IntroVideoStoraged v in videoReferences)
        {
            v.videoWatched = false;
        }
    }

}

[Serializable]
public class IntroVideoStoraged
{
    public VideoReferenceSO videoReference;
    public bool videoWatched;
}
