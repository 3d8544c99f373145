/*
 * Handles the gender selection screen. UI events open or close the view or pick male or female,
 * and a pick is written to the settings asset, to the save loader for the resolved user and to
 * static fields. The static genderId and HasExplicitGenderSelection are shared by all instances
 * and cleared on each enable; an explicit pick sets the flag, a loaded value clears it. The user
 * email for saving falls back from the login asset to ManagerLogin to PlayerPrefs.
 */
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SelectionGenderUIController : ControllerBase, MMEventListener<UIEvent>
{
    [Header("Dependencies")]
    [SerializeField] protected SelectGenderUIView selectGenderView;

    [Header("Settings")]
    [SerializeField] protected CharacterGenderSelectedSO genderSettings;
    [SerializeField] protected SelectGenderUISettingsSO genderUISettings;
    [SerializeField] protected LoginDataSO loginData;
    [SerializeField] protected GenderNameSO maleReference;
    [SerializeField] protected GenderNameSO femaleReference;

    [Header("Effects")]
    [SerializeField] protected AudioSource _audioSource;
    [SerializeField] protected AudioClip _audioButton;

    /// <summary>
    /// Null means no selection is pending; the three static methods below keep it and
    /// HasExplicitGenderSelection in step.
    /// </summary>
    public static int? genderId;
    public static bool HasExplicitGenderSelection { get; private set; }

    public override void OnEnable()
    {
        RestartGenderData();
        EventRegister.MMEventStartListening<UIEvent>(this);
    }

    public override void OnDisable()
    {
        EventRegister.MMEventStopListening<UIEvent>(this);
    }

    public virtual void RestartGenderData()
    {
        ResetPendingGenderSelection();
    }
    public virtual void Initialize()
    {
        InitializeForUser(loginData.userEmail);
    }

    /// <summary>
    /// Points the saver at this user, then either writes an already chosen selection under that
    /// user's key or, when none is flagged, loads the user's stored one.
    /// </summary>
    public virtual void InitializeForUser(string userEmail)
    {
        if (loginData != null)
        {
            loginData.userEmail = userEmail;
        }

        genderSettings.InitializeSaver(userEmail);
        if (genderSettings.genderSelected)
        {
            genderSettings.SaveData();
        }
        else
        {
            genderSettings.LoadData();
        }
    }
    public virtual void LoadData()
    {
        genderSettings.LoadData();
    }
    public virtual void MaleGenderSelected()
    {
        // The index comes from the UI settings entry matched to the male reference asset, so
        // changing that reference changes which index is saved.
        int genderSelected = genderUISettings.GetGenderData(maleReference).genderIndex;
        _audioSource.PlayOneShot(_audioButton);
        SaveGender(genderSelected);
        PersistSelectedGender(genderSelected);
        SetExplicitGenderSelection(genderSelected);

    }

    public virtual void FemaleGenderSelected()
    {
        int genderSelected = genderUISettings.GetGenderData(femaleReference).genderIndex;
        _audioSource.PlayOneShot(_audioButton);
        SaveGender(genderSelected);
        PersistSelectedGender(genderSelected);
        SetExplicitGenderSelection(genderSelected);
    }

    public static void SetExplicitGenderSelection(int selection)
    {
        genderId = selection;
        HasExplicitGenderSelection = true;
    }

    public static void SetLoadedGenderSelection(int selection)
    {
        genderId = selection;
        HasExplicitGenderSelection = false;
    }

    public static void ResetPendingGenderSelection()
    {
        genderId = null;
        HasExplicitGenderSelection = false;
    }

    public virtual void ShowSelectGenderView()
    {
        if (selectGenderView != null)
        {
            selectGenderView.ShowSelectGenderView();
        }
    }
    public virtual void HideSelectGenderView()
    {
        if (selectGenderView != null)
        {
            selectGenderView.Disable();
        }
        // Closing always loads the Login scene by name, even when no view is assigned.
        SceneManager.LoadScene("Login");
    }

    protected virtual void SaveGender(int selection)
    {
        // The saver is re-pointed only when an email resolves; otherwise the save goes to the key
        // the settings asset already targets.
        string userEmail = ResolveUserEmailForGenderSave();
        if (!string.IsNullOrEmpty(userEmail))
        {
            genderSettings.InitializeSaver(userEmail);
        }

        genderSettings.genderSelection = selection;
        genderSettings.genderSelected = true;
        genderSettings.SaveData();
    }

    protected virtual void PersistSelectedGender(int selection)
    {
        string userEmail = ResolveUserEmailForGenderSave();
        if (!string.IsNullOrEmpty(userEmail))
        {
            GameDataSaveLoaderController.SetLastGenderForUser(userEmail, selection);
            GameDataSaveLoaderController.SaveGenderToLocalGameDataForUser(userEmail, selection);
            return;
        }

        // With no email at all, the gender is stored for the save loader's current user instead of
        // a named one.
        GameDataSaveLoaderController.SetLastGenderForCurrentUser(selection);
    }

    protected virtual string ResolveUserEmailForGenderSave()
    {
        // The first non-empty source wins; if all three are empty the result is an empty string,
        // which callers treat as no user.
        if (loginData != null && !string.IsNullOrEmpty(loginData.userEmail))
        {
            return loginData.userEmail;
        }

        if (!string.IsNullOrEmpty(ManagerLogin.UserEmail))
        {
            return ManagerLogin.UserEmail;
        }

        return PlayerPrefs.GetString("UserEmail", string.Empty);
    }

    public void OnMMEvent(UIEvent eventType)
    {
        switch (eventType.EventType)
        {
            case UIEventTypes.Open:
                ShowSelectGenderView();
                break;
            case UIEventTypes.SelectMale:
                MaleGenderSelected();
                break;
            case UIEventTypes.SelectFemale:
                FemaleGenderSelected();   
                break;
            case UIEventTypes.Close:
                HideSelectGenderView();
                break;
        }
    }
}
