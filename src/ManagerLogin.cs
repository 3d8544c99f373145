/*
 * Drives the login scene: email/password sign-in, password-reset email and account deletion
 * against a Firebase-style auth REST endpoint whose base URL and API key come from the environment
 * asset. Button and input events registered in Start lead to coroutines that POST JSON with
 * UnityWebRequest, parse the reply with JsonUtility and turn error codes into on-screen messages
 * or errorController popups. On sign-in success the tokens go to ApiManager, the email is kept in
 * PlayerPrefs and a static property, and the next scene loads. Three CanvasGroup panels (login,
 * reset, delete) share isInLoginScreen, which gates the Enter-key shortcut, and the activator
 * handlers keep one form active at a time.
 */
using System;
using System.Collections;
using System.Text;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Most inspector references are dereferenced without null checks (in Start, Login and the panel
/// methods), so they must be assigned; errorController is the exception and is checked before every
/// use.
/// </summary>
public class ManagerLogin : MonoBehaviour
{
    public ErrorController errorController;
    public TMP_InputField emailInputField;
    public TMP_InputField passwordInputField;
    public TextMeshProUGUI messageText;

    public Button loginButton;
    public Button resetScreenButton;
    public Button loginScreenButton;
    public Button showHidePasswordButton;
    public Button showHideDeletePasswordButton;
    public Button registerButton;
    public Button deleteAccountButton;
    public Button comfirmDeleteAccountButton;
    public Button deleteAccountCancelButton;

    [SerializeField] private EnviromentSO environment;
    [SerializeField] private LoginDataSO loginDataSO;
    [SerializeField] private SelectionGenderUIController genderController;
    [SerializeField] private InputFieldActivatorHandler inputFieldActivatorHandler;
    [SerializeField] private InputFieldActivatorHandler inputEmailRecoverActivatorHandler;
    [SerializeField] private InputFieldActivatorHandler inputDeleteActivatorHandler;
    public string nextSceneName;
    public string registerSceneName;
    public string deleteAccountURL;
    /// <summary>
    /// Static, so subscribers need no reference to this component; it is invoked once per
    /// successful sign-in, after the tokens are saved and the scene load is requested.
    /// </summary>
    public static Action OnLoginSuccess;
    
    /// <summary>
    /// Static, so it survives scene loads for the life of the process; Awake restores it from
    /// PlayerPrefs only when it is still empty.
    /// </summary>
    public static string UserEmail { get; private set; }

    // Token Data
    [System.Serializable]
    private class LoginData
    {
        /// <summary>
        /// JsonUtility writes these public field names verbatim as JSON keys, so their spelling
        /// must match the sign-in request body; returnSecureToken set to true asks the service to
        /// return idToken and refreshToken.
        /// </summary>
        public string email;
        public string password;
        public bool returnSecureToken;
    }
    [System.Serializable]
    private class LoginResponse
    {
        /// <summary>
        /// JsonUtility fills only fields whose names match keys in the reply and ignores the rest,
        /// so a reply without idToken leaves it null, which Login and SubDeleteAccount treat as
        /// failure.
        /// </summary>
        public string idToken;
        public string refreshToken;
    }
    [System.Serializable]
    public class ResetPasswordData
    {
        /// <summary>
        /// Set to PASSWORD_RESET by SendPasswordResetEmail so the sendOobCode endpoint sends a
        /// reset email.
        /// </summary>
        public string requestType;
        public string email;
    }
    [System.Serializable]
    public class DeleteAccountData
    {
        public string token;
    }
    
    [Header("Reset Screen")] 
    public CanvasGroup resetScreen;
    public CanvasGroup loadingScreen;
    public CanvasGroup deleteScreen;
    public Button resetButton;
    public TMP_InputField emailInputResetField;
    public TMP_InputField emailInputDeleteField;
    public TMP_InputField passwordInputDeleteField;
    public TextMeshProUGUI messageResetText;
    public TextMeshProUGUI messageDeleteText;
    /// <summary>
    /// When true, a login click loads nextSceneName directly.
    /// </summary>
    public bool isTesting = false;
 
    /// <summary>
    /// Read by Update to allow Enter-key login. The open-panel methods and OnPasswordResetRequest
    /// set it false; both close methods set it back to true.
    /// </summary>
    public bool isInLoginScreen = true;
    
    /// <summary>
    /// Both visibility flags start false to match the Password content type that Start assigns to
    /// both password fields.
    /// </summary>
    private bool isPasswordVisible;
    private bool isDeletePasswordVisible;
    
    // Error Firebase
    [System.Serializable]
    public class FirebaseErrorResponse
    {
        /// <summary>
        /// Mirrors the error envelope {"error":{"code":..,"message":..}}; message holds the code
        /// string, such as EMAIL_NOT_FOUND, that the switch statements match.
        /// </summary>
        public FirebaseError error;
    }
    
    [System.Serializable]
    public class FirebaseError
    {
        public int code;
        public string message;
    }
    
    private void Awake()
    {
        // URLs are set here, before any coroutine reads CurrentAuthBaseUrl or
        // CurrentFirebaseApiKey.
        environment.SetUrls();
        if (string.IsNullOrEmpty(UserEmail))
        {
            UserEmail = PlayerPrefs.GetString("UserEmail", string.Empty);
        }

        // The ScriptableObject value is only filled in, never overwritten, so a userEmail already
        // set on the asset takes precedence over the stored one.
        if (loginDataSO != null && string.IsNullOrEmpty(loginDataSO.userEmail) && !string.IsNullOrEmpty(UserEmail))
        {
            loginDataSO.userEmail = UserEmail;
        }
    }
    
    private void Start()
    {
        // The loading overlay starts hidden and non-blocking; LoginButtonClicked shows it and each
        // failure branch of Login hides it again.
        loadingScreen.alpha = 0f;
        loadingScreen.blocksRaycasts = false;
        loadingScreen.interactable = false;

        // Configura el campo de texto para mostrar la contraseña como texto oculto
        passwordInputField.contentType = TMP_InputField.ContentType.Password;
        passwordInputDeleteField.contentType = TMP_InputField.ContentType.Password;

        // Actualiza el campo de texto
        passwordInputField.ForceLabelUpdate();

        // Actualiza el texto del botón
        showHidePasswordButton.GetComponentInChildren<TextMeshProUGUI>().text = "Mostrar";
        showHideDeletePasswordButton.GetComponentInChildren<TextMeshProUGUI>().text = "Mostrar";

        // Configura los eventos de botones
        loginButton.onClick.AddListener(LoginButtonClicked);
        showHidePasswordButton.onClick.AddListener(TogglePasswordVisibility);
        showHideDeletePasswordButton.onClick.AddListener(ToggleDeletePasswordVisibility);
        registerButton.onClick.AddListener(RegisterButtonClicked);
        resetButton.onClick.AddListener(OnPasswordResetRequest);
        resetScreenButton.onClick.AddListener(OpenResetScreen);
        loginScreenButton.onClick.AddListener(CloseResetScreen);
        
        inputFieldActivatorHandler.SetActiveForm();
        emailInputField.onValueChanged.AddListener(EmailInputMethod);
        deleteAccountButton.onClick.AddListener(OpenDeleteAccountScreen);
        comfirmDeleteAccountButton.onClick.AddListener(DeleteAccountConfirmed);
        deleteAccountCancelButton.onClick.AddListener(CloseDeleteScreen);

        // ApiManager is a singleton that outlives this component, so OnDestroy removes the same
        // handler to keep the event from calling a destroyed object.
        ApiManager.Instance.SessionExpired += OnSessionExpired;
        
        // Both close calls run together to put the UI into the login state: reset and delete
        // panels invisible and non-blocking, their inputs cleared, the login form active and
        // isInLoginScreen true.
        CloseResetScreen();
        CloseDeleteScreen();
        ConfigureMobileKeyboardAvoidance();
    }
    
    void OnDestroy()
    {
        ApiManager.Instance.SessionExpired -= OnSessionExpired;
    }

    void Update()
    {
        // Without this guard, pressing Enter in the reset or delete panel would also submit the
        // login form.
        if (!isInLoginScreen) return;

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            LoginButtonClicked();
        }
    }

    private void ConfigureMobileKeyboardAvoidance()
    {
    }
    
    /// <summary>
    /// Clears the login message once the user types an email; clearing the field leaves any
    /// existing message as it is.
    /// </summary>
    private void EmailInputMethod(string text)
    {
        // Limpiar el mensaje si el campo de texto tiene contenido
        if (!string.IsNullOrEmpty(text))
        {
            messageText.text = "";
        }
    }
    
    // Panel de Restablecimiento
    private void OpenResetScreen()
    {
        // Deactivating the login and delete forms and activating the recover form keeps a single
        // form active; both message texts are emptied so earlier results do not show.
        isInLoginScreen = false;
        inputFieldActivatorHandler.DesactiveForm();
        inputEmailRecoverActivatorHandler.SetActiveForm();
        inputDeleteActivatorHandler.DesactiveForm(); // Cerrar panel de eliminacion de cuenta
        string emptyMessage = "";
        messageText.text = emptyMessage;
        messageResetText.text = emptyMessage;
        resetScreen.alpha = 1f;
        resetScreen.interactable = true;
        resetScreen.blocksRaycasts = true;
    }

    private void OpenDeleteAccountScreen()
    {
        // Same pattern as OpenResetScreen, but the delete message is also cleared and the delete
        // CanvasGroup is made visible and clickable.
        isInLoginScreen = false;
        inputFieldActivatorHandler.DesactiveForm(); // Cerrar el panel de login
        inputEmailRecoverActivatorHandler.DesactiveForm(); // Cerrar el panel de recuperacion de password
        inputDeleteActivatorHandler.SetActiveForm(); // Abrir el panel de Eliminacion de cuenta
        string emptyMessage = string.Empty;
        messageText.text = emptyMessage;
        messageResetText.text = emptyMessage;
        messageDeleteText.text = emptyMessage;
        deleteScreen.alpha = 1f;
        deleteScreen.interactable = true;
        deleteScreen.blocksRaycasts = true;
    }

    private void CloseResetScreen()
    {
        // Restores the login form and hides the reset panel; clearing the reset email means
        // reopening the panel starts blank.
        isInLoginScreen = true;
        inputFieldActivatorHandler.SetActiveForm();
        inputEmailRecoverActivatorHandler.DesactiveForm();
        inputDeleteActivatorHandler.DesactiveForm();
        emailInputResetField.text = string.Empty;
        resetScreen.alpha = 0f;
        resetScreen.interactable = false;
        resetScreen.blocksRaycasts = false;
    }
    
    private void CloseDeleteScreen()
    {
        // Both delete inputs are wiped on close, so the password typed for deletion does not stay
        // in the field.
        isInLoginScreen = true;
        inputFieldActivatorHandler.SetActiveForm();
        inputEmailRecoverActivatorHandler.DesactiveForm();
        inputDeleteActivatorHandler.DesactiveForm();
        emailInputDeleteField.text = string.Empty;
        passwordInputDeleteField.text = string.Empty;
        deleteScreen.alpha = 0f;
        deleteScreen.interactable = false;
        deleteScreen.blocksRaycasts = false;
    }

    // Login
    void LoginButtonClicked()
    {
        if (isTesting)
        {
            SceneManager.LoadScene(nextSceneName);
        }
        
        string email = emailInputField.text;
        string password = passwordInputField.text;

        // Revisar credenciales
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            messageText.text = "El correo electrónico y la contraseña son obligatorios";
        }
        else
        {
            loadingScreen.alpha = 1f;
            loadingScreen.blocksRaycasts = true;
            loadingScreen.interactable = true;
            StartCoroutine(Login(email, password));
        }
    }
    
    // Restablecer contraseña
    public void OnPasswordResetRequest()
    {
        // Clearing the flag here keeps Enter from triggering a login while the reset request is in
        // flight; CloseResetScreen sets it back.
        isInLoginScreen = false;
        
        string email = emailInputResetField.text;
        StartCoroutine(SendPasswordResetEmail(email));
    }
    
    // Eliminar Cuenta
    private void DeleteAccountConfirmed()
    {
        // Validation of empty values is done inside SubDeleteAccount, so the click passes the raw
        // field text.
        string email = emailInputDeleteField.text;
        string password = passwordInputDeleteField.text;
        StartCoroutine(SubDeleteAccount(email, password));
    }
    
    /// <summary>
    /// Sends a password-reset email. An empty email shows a prompt in the reset panel and sends no
    /// request; otherwise a POST goes to sendOobCode and the reply picks the message.
    /// </summary>
    private IEnumerator SendPasswordResetEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
        {
            messageResetText.text = "Por favor, introduce tu correo electrónico.";
            yield break;
        }

        string url = $"{environment.CurrentAuthBaseUrl}/v1/accounts:sendOobCode?key={environment.CurrentFirebaseApiKey}";

        var postData = new ResetPasswordData
        {
            requestType = "PASSWORD_RESET",
            email = email
        };

        string jsonPostData = JsonUtility.ToJson(postData);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPostData);

        UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        // Result.Success covers 2xx replies; a 4xx from the service reaches the else branch with
        // the error JSON in downloadHandler.text.
        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Password reset email sent successfully.");
            messageResetText.text = "Correo de restablecimiento de contraseña enviado exitosamente. Revisa tu bandeja de entrada.";
        }
        else
        {
            Debug.LogError("Error sending password reset email: " + www.error);
            Debug.LogError("Response: " + www.downloadHandler.text);
            
            string errorMessage = "Error al enviar el correo de restablecimiento de contraseña.";

            // Only yield break appears inside this try block, because C# does not allow yield
            // return inside a try that has a catch clause.
            try
            {
                FirebaseErrorResponse errorResponse = JsonUtility.FromJson<FirebaseErrorResponse>(www.downloadHandler.text);
                if (errorResponse != null && errorResponse.error != null)
                {
                    switch (errorResponse.error.message)
                    {
                        // A missing account is reported inline in the reset panel; throttling and
                        // unknown codes go to errorController. An error body that parses without
                        // an error object shows nothing beyond the logs.
                        case "EMAIL_NOT_FOUND":
                            messageResetText.text = "No se encontró una cuenta asociada a este correo electrónico.";
                            yield break;

                        case "TOO_MANY_ATTEMPTS_TRY_LATER":
                            errorMessage = "Has solicitado demasiados restablecimientos en poco tiempo. Inténtalo más tarde.";
                            if (errorController != null)
                            {
                                errorController.ShowError(errorMessage, www.error);
                            }
                            yield break;

                        default:
                            errorMessage = "Error inesperado: " + errorResponse.error.message;
                            if (errorController != null)
                            {
                                errorController.ShowError(errorMessage, www.error);
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error al procesar la respuesta del servidor: " + e.Message);
                if (errorController != null)
                {
                    errorController.ShowError("Error al procesar la respuesta del servidor.", e.Message ?? "");
                }
            }
        }
    }
    
    /// <summary>
    /// Deletes the account in two steps: a password sign-in to get a fresh idToken, then
    /// ApiManager's authenticated delete request with OnAccountDeleted as callback. Empty email or
    /// password returns before any request or button change.
    /// </summary>
    private IEnumerator SubDeleteAccount(string email, string password)
    {
        if (string.IsNullOrEmpty(email))
        {
            messageDeleteText.text = "Por favor, introduce tu correo electrónico.";
            yield break;
        }
        if (string.IsNullOrEmpty(password))
        {
            messageDeleteText.text = "Por favor, introduce tu contraseña.";
            yield break;
        }

        string url = $"{environment.CurrentAuthBaseUrl}/v1/accounts:signInWithPassword?key={environment.CurrentFirebaseApiKey}";
        // A relative path handed to ApiManager, which resolves it against its own base.
        string deletePasswordUrl = "user/delete";
        string method = "POST";
        
        // Confirm and cancel stay disabled during the request; each failure path below re-enables
        // them, and OnAccountDeleted does so on success.
        comfirmDeleteAccountButton.interactable = false;
        deleteAccountCancelButton.interactable = false;
        messageDeleteText.text = string.Empty;
        
        string jsonData = JsonUtility.ToJson(new LoginData { email = email, password = password, returnSecureToken = true });
        UnityWebRequest www = new UnityWebRequest(url, method);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error en la solicitud: " + www.error);
            Debug.LogError("Respuesta del servidor: " + www.downloadHandler.text);

            string errorMessage = " ";

            // Analizar el código HTTP
            if (www.responseCode == 400)
            {
                messageDeleteText.text = "Correo o contraseña incorrectos.";
            }
            else if (www.responseCode == 403)
            {
                errorMessage = "No tienes permisos para eliminar esta cuenta.";
            }
            else if (www.responseCode == 404)
            {
                messageDeleteText.text = "No se encontró una cuenta con este correo electrónico.";
            }
            else if (www.responseCode == 500)
            {
                errorMessage = "Error interno del servidor. Inténtalo más tarde.";
            }
            else if (www.responseCode == 0)
            {
                errorMessage = "No se pudo conectar con el servidor. Verifica tu conexión.";
            }

            // 400 and 404 already wrote to messageDeleteText, so only the other codes reach
            // errorController.
            if (errorController != null && www.responseCode != 400 && www.responseCode != 404)
            {
                errorController.ShowError(errorMessage,$"{www.responseCode}");
            }
            
            comfirmDeleteAccountButton.interactable = true;
            deleteAccountCancelButton.interactable = true;
            yield break;
        }

        try
        {
            LoginResponse responseData = JsonUtility.FromJson<LoginResponse>(www.downloadHandler.text);

            if (responseData == null || string.IsNullOrEmpty(responseData.idToken))
            {
                if (errorController != null)
                {
                    errorController.ShowError("Error al procesar la respuesta del servidor.", "responseData.idToken null");
                }
                comfirmDeleteAccountButton.interactable = true;
                deleteAccountCancelButton.interactable = true;
                yield break;
            }
            
            // The fresh token is stored first because the delete request that follows is sent as
            // the signed-in user.
            ApiManager.Instance.SaveBearerToken(responseData.idToken, responseData.refreshToken);
            ApiManager.Instance.DeleteRequest(deletePasswordUrl, OnAccountDeleted, true);
        }
        catch (Exception e)
        {
            Debug.LogError("Error al parsear la respuesta: " + e.Message);
            if (errorController != null)
            {
                errorController.ShowError("Error al procesar la respuesta del servidor.", e.Message ?? "");
            }
            comfirmDeleteAccountButton.interactable = true;
            deleteAccountCancelButton.interactable = true;
        }
    }
    
    /// <summary>
    /// Runs as the DeleteRequest callback: it re-enables the buttons disabled in SubDeleteAccount,
    /// clears both delete inputs and confirms in the panel. The message argument is not read.
    /// </summary>
    private void OnAccountDeleted(string message)
    {
        comfirmDeleteAccountButton.interactable = true;
        deleteAccountCancelButton.interactable = true;
        
        string emptyMessage = "";
        emailInputDeleteField.text = emptyMessage;
        passwordInputDeleteField.text = emptyMessage;
        messageDeleteText.text = "Cuenta eliminada correctamente";
    }

    // Login Methods
    IEnumerator Login(string email, string password)
    {
        string url =
            $"{environment.CurrentAuthBaseUrl}/v1/accounts:signInWithPassword?key={environment.CurrentFirebaseApiKey}";
        // The email is saved, and the gender selection and save cache are reset, before the
        // request, so these run on every attempt whether or not sign-in then succeeds.
        PlayerPrefs.SetString("UserEmail", email);
        UserEmail = email;
        SelectionGenderUIController.ResetPendingGenderSelection();
        MMSaveLoadManagerMethodJson.InvalidateCache();
        string jsonData = JsonUtility.ToJson(new LoginData { email = email, password = password, returnSecureToken = true });
        UnityWebRequest www = new UnityWebRequest(url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            try
            {
                LoginResponse responseData = JsonUtility.FromJson<LoginResponse>(www.downloadHandler.text);

                // A 2xx reply counts as a login only when idToken is present; a missing token or a
                // parse exception falls through to the failure lines after the try.
                if (responseData != null && !string.IsNullOrEmpty(responseData.idToken))
                {
                    messageText.text = "Inicio de sesión exitoso";

                    // Guardar el token JWT y Refreshtoken
                    ApiManager.Instance.SaveBearerToken(responseData.idToken, responseData.refreshToken);

                    // LoadScene takes effect at the next frame, so the assignments and the
                    // OnLoginSuccess call below still run on this object first.
                    SceneManager.LoadScene(nextSceneName);
                    loginDataSO.userEmail = email;
                    genderController.Initialize();
                    OnLoginSuccess?.Invoke();
                    yield break;
                }
                else
                {
                    Debug.Log("Error: La respuesta de Firebase no contiene un idToken.");
                    if (errorController != null)
                    {
                        errorController.ShowError("Error desconocido al iniciar sesión.", "La respuesta no contiene un token.");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Error parsing response: " + e.Message);
                // Mostrar error genérico si el parsing falla
                if (errorController != null)
                {
                    errorController.ShowError("Error desconocido al iniciar sesión.", "No se pudo procesar la respuesta del servidor.");
                }
            }
    
            // Reached only after a 2xx reply that had no usable token; hiding the overlay lets the
            // user retry.
            messageText.text = "Inicio de sesión fallido";
            loadingScreen.alpha = 0f;
            loadingScreen.blocksRaycasts = false;
            loadingScreen.interactable = false;
        }
        else
        {
            messageText.text = GetLoginFailureMessage(www);
            loadingScreen.alpha = 0f; 
            loadingScreen.blocksRaycasts = false;
            loadingScreen.interactable = false;
        }
    }

    /// <summary>
    /// Maps a failed request to a user message. No response (null request, ConnectionError or code
    /// 0) gives the connection message; otherwise the service error code decides. Example: a 400
    /// with body {"error":{"message":"INVALID_PASSWORD"}} returns the wrong-credentials text, and
    /// an empty code falls to the generic default.
    /// </summary>
    private string GetLoginFailureMessage(UnityWebRequest request)
    {
        if (request == null || request.result == UnityWebRequest.Result.ConnectionError || request.responseCode == 0)
        {
            return "No se pudo conectar con el servidor. Verifica tu conexión a internet.";
        }

        string firebaseErrorMessage = GetFirebaseErrorMessage(request.downloadHandler != null ? request.downloadHandler.text : null);

        // INVALID_LOGIN_CREDENTIALS, EMAIL_NOT_FOUND and INVALID_PASSWORD share one message, so
        // the text does not reveal whether the email exists.
        switch (firebaseErrorMessage)
        {
            case "INVALID_LOGIN_CREDENTIALS":
            case "EMAIL_NOT_FOUND":
            case "INVALID_PASSWORD":
                return "Correo electrónico o contraseña incorrectos.";

            case "INVALID_EMAIL":
                return "El formato del correo electrónico no es válido.";

            case "TOO_MANY_ATTEMPTS_TRY_LATER":
                return "Demasiados intentos fallidos. Inténtalo de nuevo más tarde.";

            case "USER_DISABLED":
                return "Esta cuenta ha sido deshabilitada.";

            default:
                return "No se pudo iniciar sesión. Inténtalo nuevamente.";
        }
    }

    /// <summary>
    /// Returns the error message string from an error envelope, or an empty string for an empty or
    /// null body, a parse exception or a missing error object; the caller's default case then
    /// handles it.
    /// </summary>
    private string GetFirebaseErrorMessage(string responseText)
    {
        if (string.IsNullOrEmpty(responseText))
        {
            return string.Empty;
        }

        try
        {
            FirebaseErrorResponse errorResponse = JsonUtility.FromJson<FirebaseErrorResponse>(responseText);
            return errorResponse != null && errorResponse.error != null
                ? errorResponse.error.message
                : string.Empty;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Flips between masked and plain text. The first click sets Standard and the label "Ocultar";
    /// the second restores Password and "Mostrar". ForceLabelUpdate redraws the field so the change
    /// shows without further typing.
    /// </summary>
    private void TogglePasswordVisibility()
    {
        isPasswordVisible = !isPasswordVisible;

        // Cambiar el tipo de contenido del campo de entrada
        passwordInputField.contentType = isPasswordVisible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;

        // Actualizar el campo de texto
        passwordInputField.ForceLabelUpdate();

        // Actualizar el texto del botón
        showHidePasswordButton.GetComponentInChildren<TextMeshProUGUI>().text = isPasswordVisible ? "Ocultar" : "Mostrar";
    }
    
    /// <summary>
    /// Same toggle for the delete-panel password, with its own flag, so the two fields are shown or
    /// hidden independently.
    /// </summary>
    private void ToggleDeletePasswordVisibility()
    {
        isDeletePasswordVisible = !isDeletePasswordVisible;

        // Cambiar el tipo de contenido del campo de entrada
        passwordInputDeleteField.contentType = isDeletePasswordVisible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;

        // Actualizar el campo de texto
        passwordInputDeleteField.ForceLabelUpdate();

        // Actualizar el texto del botón
        showHideDeletePasswordButton.GetComponentInChildren<TextMeshProUGUI>().text = isDeletePasswordVisible ? "Ocultar" : "Mostrar";
    }

    // Registro de Usuario
    public void RegisterButtonClicked()
    {
        SceneManager.LoadScene(registerSceneName);
    }

    // Expire Session
    void OnSessionExpired()
    {
        Debug.Log("Session has expired. Please log in again.");
        if (errorController != null)
        {
            errorController.ShowError("Session has expired.", "Please log in again.");
        }
    }
}
