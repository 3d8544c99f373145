/*
 * Keeps a per-tutorial "seen" flag in PlayerPrefs. Each key combines the stored user email and the
 * current save id, so each account and save keeps separate flags. A null or empty id counts as not
 * seen and is never stored.
 */
using UnityEngine;

public static class TutorialPanelSeenState
{
    private const string KeyPrefix = "CashRPG.TutorialPanelSeen";

    public static bool HasSeen(string tutorialId)
    {
        if (string.IsNullOrEmpty(tutorialId))
            return false;

        return PlayerPrefs.GetInt(GetKey(tutorialId), 0) == 1;
    }

    public static void MarkSeen(string tutorialId)
    {
        if (string.IsNullOrEmpty(tutorialId))
            return;

        PlayerPrefs.SetInt(GetKey(tutorialId), 1);
        PlayerPrefs.Save();
    }

    private static string GetKey(string tutorialId)
    {
        string email = PlayerPrefs.GetString("UserEmail", "default");
        string saveId = string.IsNullOrEmpty(GameDataSaveLoaderController.SaveId) ? "default" : GameDataSaveLoaderController.SaveId;
        // With email "a", save id "s" and tutorial "intro", the key is KeyPrefix + ".a.s.intro"; a
        // missing email or save id becomes "default".
        return KeyPrefix + "." + email + "." + saveId + "." + tutorialId;
    }
}
