using UnityEngine;

/// <summary>
/// Holds the per-environment server addresses and Firebase keys. It copies the chosen pair into the
/// Current fields.
/// </summary>
[CreateAssetMenu(fileName = "Enviroment", menuName = "ScriptableObjects/Backend/EnviromentSO")]
public class EnviromentSO : ScriptableObject
{
    public EnvironmentType CurrentEnviroment;

    [Space]
    [Header("ServerURLs")]
    public string DevServerUrl = "http://192.168.1.103:3000/local";
    public string QAServerUrl = "https://qa-api.example/qa";
    public string ProdServerUrl = "https://prod-api.example/prod";
    
    [Space]
    [Header("FirebaseApiKeys")]
    public string DevFirebaseApiKey = "<FIREBASE_API_KEY_QA>";
    public string QAFirebaseApiKey  = "<FIREBASE_API_KEY_QA>";
    public string ProdFirebaseApiKey  = "<FIREBASE_API_KEY_PROD>";
    public string LocalFirebaseApiKey = "<FIREBASE_API_KEY_QA>"; //QA Key

    public string CurrentServerUrl;
    public string CurrentFirebaseApiKey;

    /// <summary>
    /// Must be called after CurrentEnviroment changes. An environment not listed leaves the Current
    /// fields unchanged.
    /// </summary>
    public void SetUrls()
    {
        switch (CurrentEnviroment)
        {
            case EnvironmentType.Dev:
                CurrentServerUrl = DevServerUrl;
                CurrentFirebaseApiKey = DevFirebaseApiKey;
                break;

            case EnvironmentType.Qa:
                CurrentServerUrl = QAServerUrl;
                CurrentFirebaseApiKey = QAFirebaseApiKey;
                break;

            case EnvironmentType.Prod:
                CurrentServerUrl = ProdServerUrl;
                CurrentFirebaseApiKey = ProdFirebaseApiKey;
                break;
            // Local uses a fixed localhost address rather than a serialized field.
            case EnvironmentType.Local:
                CurrentServerUrl = "http://localhost:3000";
                CurrentFirebaseApiKey = LocalFirebaseApiKey;
                break;
        }
    }
}
