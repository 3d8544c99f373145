/*
 * Holds the backend server address and sign-in API key for each environment and, when SetUrls
 * runs, copies the set chosen by CurrentEnviroment into the four Current fields that callers read.
 * Those fields keep whatever the last call wrote, so SetUrls must run after CurrentEnviroment
 * changes and before they are read.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Enviroment", menuName = "ScriptableObjects/Backend/EnviromentSO")]
public class EnviromentSO : ScriptableObject
{
    /// <summary>
    /// Selects which case of SetUrls is applied; changing it alone does not update the Current
    /// fields.
    /// </summary>
    public EnvironmentType CurrentEnviroment;

    [Space]
    [Header("ServerURLs")]
    public string DevServerUrl = "http://192.168.1.103:3000/local";
    public string QAServerUrl = "https://qa-api.example/qa";
    public string ProdServerUrl = "https://prod-api.example/prod";
    public string LocalServerUrl = "http://localhost:3000";
    
    [Space]
    [Header("FirebaseApiKeys")]
    public string DevFirebaseApiKey = "<FIREBASE_API_KEY_QA>";
    public string QAFirebaseApiKey  = "<FIREBASE_API_KEY_QA>";
    public string ProdFirebaseApiKey  = "<FIREBASE_API_KEY_PROD>";
    public string LocalFirebaseApiKey = "<FIREBASE_API_KEY_QA>"; //QA Key

    // Sign-in service hosts of the remote environments; Local points both at this machine.
    private const string FirebaseAuthBaseUrl = "https://identitytoolkit.googleapis.com";
    private const string FirebaseTokenBaseUrl = "https://securetoken.googleapis.com";

    /// <summary>
    /// Filled only by SetUrls; being public, they are also serialized with the asset, so they may
    /// still hold values from an earlier call.
    /// </summary>
    public string CurrentServerUrl;
    public string CurrentFirebaseApiKey;
    public string CurrentAuthBaseUrl;
    public string CurrentTokenBaseUrl;

    public void SetUrls()
    {
        // A value with no case here leaves all four Current fields as they were.
        switch (CurrentEnviroment)
        {
            case EnvironmentType.Dev:
                CurrentServerUrl = DevServerUrl;
                CurrentFirebaseApiKey = DevFirebaseApiKey;
                // Dev, Qa and Prod all share the same remote auth and token hosts; only the server
                // URL and key differ between them.
                CurrentAuthBaseUrl = FirebaseAuthBaseUrl;
                CurrentTokenBaseUrl = FirebaseTokenBaseUrl;
                break;

            case EnvironmentType.Qa:
                CurrentServerUrl = QAServerUrl;
                CurrentFirebaseApiKey = QAFirebaseApiKey;
                CurrentAuthBaseUrl = FirebaseAuthBaseUrl;
                CurrentTokenBaseUrl = FirebaseTokenBaseUrl;
                break;

            case EnvironmentType.Prod:
                CurrentServerUrl = ProdServerUrl;
                CurrentFirebaseApiKey = ProdFirebaseApiKey;
                CurrentAuthBaseUrl = FirebaseAuthBaseUrl;
                CurrentTokenBaseUrl = FirebaseTokenBaseUrl;
                break;
            // Local points the backend and the sign-in service alike at this machine.
            case EnvironmentType.Local:
                CurrentServerUrl = LocalServerUrl;
                CurrentFirebaseApiKey = LocalFirebaseApiKey;
                CurrentAuthBaseUrl = LocalServerUrl;
                CurrentTokenBaseUrl = LocalServerUrl;
                break;
        }
    }
}
