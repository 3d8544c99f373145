// The engine's part for the Login scene: builds, with the game's real classes, the objects the scene holds
// (ManagerLogin with its fields, buttons, texts, panels and form handlers, ApiManager, GameDataSaveLoaderController,
// the error panel and the gender selection controller), as the scene loader would, and registers it as "Login".
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class LoginScene
{
    /// <summary>
    /// SceneName is the key Register passes to Engine.RegisterScene. Program compares the active
    /// scene's name with NextSceneName to pick its exit code, 0 when the login moved on and 1
    /// otherwise.
    /// </summary>
    public const string SceneName = "Login";
    public const string NextSceneName = "FuryCash_Dev_Level1";

    public EnviromentSO Environment { get; private set; }
    public LoginDataSO LoginData { get; private set; }
    public CharacterGenderSelectedSO GenderSettings { get; private set; }
    public ManagerLogin Login { get; private set; }
    public ApiManager Api { get; private set; }
    public GameDataSaveLoaderController SaveLoader { get; private set; }
    public ErrorController Errors { get; private set; }
    public TMP_Text ErrorMessage { get; private set; }
    public TMP_Text ErrorDetail { get; private set; }

    /// <summary>
    /// Index 0 is the male name and index 1 the female one. SetGenderFields reads them by these
    /// indexes, matching the genderIndex values in the UI settings asset.
    /// </summary>
    private GenderNameSO[] _genderNames;
    private SelectGenderUISettingsSO _genderUISettings;

    /// <summary>Registers the Login scene with the engine; the assets outlive scene loads, as project assets do.</summary>
    public static LoginScene Register()
    {
        var scene = new LoginScene();
        // These assets are made once in Register, before any Build, so every object Build wires up
        // shares the same asset instances.
        scene.Environment = Engine.CreateAsset<EnviromentSO>(so => so.CurrentEnviroment = EnvironmentType.Local);
        scene.LoginData = Engine.CreateAsset<LoginDataSO>();
        scene.GenderSettings = Engine.CreateAsset<CharacterGenderSelectedSO>(so => so.savePlayerPrefReference = "GenderSelection");
        var male = Engine.CreateAsset<GenderNameSO>(so => so.genderName = "Masculino");
        var female = Engine.CreateAsset<GenderNameSO>(so => so.genderName = "Femenino");
        scene._genderNames = new[] { male, female };
        scene._genderUISettings = Engine.CreateAsset<SelectGenderUISettingsSO>(so => so.genderData = new[]
        {
            new SelectGenderData { genderIndex = 0, genderName = male },
            new SelectGenderData { genderIndex = 1, genderName = female }
        });
        // Build is handed to the engine instead of being called here, so every scene property
        // stays null until the engine builds the scene. Program loads the scene before it reads
        // Login.
        Engine.RegisterScene(SceneName, scene.Build);
        return scene;
    }

    private void Build()
    {
        // Every panel is a child of this canvas, made through Child, and ManagerLogin is added to
        // the canvas itself.
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));

        var apiObject = new GameObject("ApiManager");
        Api = apiObject.AddComponent<ApiManager>();
        // One Environment asset is shared by ApiManager, the save loader and ManagerLogin, so all
        // three see the same CurrentEnviroment.
        Api.enviroment = Environment;

        // The save loader lives on the persistent ApiManager object, so it still answers SaveGameInCloud in the levels.
        SaveLoader = apiObject.AddComponent<GameDataSaveLoaderController>();
        SaveLoader.enviroment = Environment;
        // The save loader and the gender selection controller get the same four gender fields from
        // SetGenderFields.
        SetGenderFields(SaveLoader);

        var errorPanel = Child(canvas, "ErrorPanel");
        Errors = errorPanel.AddComponent<ErrorController>();
        ErrorMessage = Text(errorPanel, "Message");
        ErrorDetail = Text(errorPanel, "Detail");
        // ErrorController's own errorPanel field is left unset, so ShowError and CloseError switch
        // this ErrorPanel object itself on and off. SetField writes fields by name, so these
        // strings must match the field names declared in ErrorController.
        Engine.SetField(Errors, "messageText", ErrorMessage);
        Engine.SetField(Errors, "detailText", ErrorDetail);
        Engine.SetField(Errors, "closeButton", Button(errorPanel, "Close"));
        // The panel starts hidden because Program's Shown treats an active error panel as the sign
        // that an error was reported.
        errorPanel.SetActive(false);

        var gender = new GameObject("GenderSelection").AddComponent<SelectionGenderUIController>();
        SetGenderFields(gender);
        // The gender controller sits on its own root object, outside the canvas, and receives the
        // same LoginData asset as ManagerLogin.
        Engine.SetField(gender, "loginData", LoginData);

        var loginPanel = Child(canvas, "LoginPanel");
        var resetPanel = Child(canvas, "ResetPanel");
        var deletePanel = Child(canvas, "DeletePanel");
        Login = canvas.AddComponent<ManagerLogin>();
        Login.errorController = Errors;
        Login.nextSceneName = NextSceneName;
        Login.emailInputField = Input(loginPanel, "Email");
        Login.passwordInputField = Input(loginPanel, "Password");
        Login.messageText = Text(loginPanel, "Message");
        Login.loginButton = Button(loginPanel, "Login");
        Login.resetScreenButton = Button(loginPanel, "ForgotPassword");
        Login.showHidePasswordButton = Button(loginPanel, "ShowPassword");
        Login.registerButton = Button(loginPanel, "Register");
        Login.deleteAccountButton = Button(loginPanel, "DeleteAccount");
        Login.emailInputResetField = Input(resetPanel, "ResetEmail");
        Login.messageResetText = Text(resetPanel, "ResetMessage");
        Login.resetButton = Button(resetPanel, "SendReset");
        Login.loginScreenButton = Button(resetPanel, "BackToLogin");
        Login.emailInputDeleteField = Input(deletePanel, "DeleteEmail");
        Login.passwordInputDeleteField = Input(deletePanel, "DeletePassword");
        Login.messageDeleteText = Text(deletePanel, "DeleteMessage");
        Login.showHideDeletePasswordButton = Button(deletePanel, "ShowDeletePassword");
        Login.comfirmDeleteAccountButton = Button(deletePanel, "ConfirmDelete");
        Login.deleteAccountCancelButton = Button(deletePanel, "CancelDelete");
        // The reset and delete panels and a Loading child each get a CanvasGroup, and these are
        // handed to ManagerLogin as its screens.
        Login.resetScreen = resetPanel.AddComponent<CanvasGroup>();
        Login.deleteScreen = deletePanel.AddComponent<CanvasGroup>();
        Login.loadingScreen = Child(canvas, "Loading").AddComponent<CanvasGroup>();
        Engine.SetField(Login, "environment", Environment);
        Engine.SetField(Login, "loginDataSO", LoginData);
        Engine.SetField(Login, "genderController", gender);
        // Each panel gets its own form handler, and each handler's focus chain covers only the
        // input fields passed for that panel.
        Engine.SetField(Login, "inputFieldActivatorHandler", Form(loginPanel, Login.emailInputField, Login.passwordInputField));
        Engine.SetField(Login, "inputEmailRecoverActivatorHandler", Form(resetPanel, Login.emailInputResetField));
        Engine.SetField(Login, "inputDeleteActivatorHandler", Form(deletePanel, Login.emailInputDeleteField, Login.passwordInputDeleteField));
    }

    private void SetGenderFields(MonoBehaviour target)
    {
        Engine.SetField(target, "genderSettings", GenderSettings);
        Engine.SetField(target, "genderUISettings", _genderUISettings);
        // This relies on the order fixed in Register: male at index 0, female at index 1.
        Engine.SetField(target, "maleReference", _genderNames[0]);
        Engine.SetField(target, "femaleReference", _genderNames[1]);
    }

    /// <summary>A form handler over the fields under its panel, focus moving from each field to the next.</summary>
    private static InputFieldActivatorHandler Form(GameObject panel, params TMP_InputField[] fields)
    {
        var handler = panel.AddComponent<InputFieldActivatorHandler>();
        Engine.SetField(handler, "inputFieldParent", panel.transform);
        FormElementReferenceSO next = null;
        // The loop walks backwards, so next always holds the key of the field after i. For
        // example, with Email and Password, i=1 gives Password a null next, then i=0 gives Email
        // the Password key. After the loop, next is the Email key.
        for (int i = fields.Length - 1; i >= 0; i--)
        {
            // Each key asset is named after its field's object name, for example "Email" or
            // "DeletePassword".
            var key = Engine.CreateAsset<FormElementReferenceSO>(so => so.inputFieldName = fields[i].name);
            var reference = fields[i].gameObject.AddComponent<InputFieldReference>();
            Engine.SetField(reference, "elementReference", key);
            Engine.SetField(reference, "nextElementReference", next);
            next = key;
        }
        // With no fields, the loop never runs, so firstElementSelected is set to null.
        Engine.SetField(handler, "firstElementSelected", next);
        return handler;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the new RectTransform's local values as created rather than changing
        // them to hold a world position.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static TextMeshProUGUI Text(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<TextMeshProUGUI>();
    }

    private static TMP_InputField Input(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<TMP_InputField>();
    }

    private static Button Button(GameObject parent, string name)
    {
        var button = Child(parent, name).AddComponent<Button>();
        // Each button gets a TextMeshProUGUI child named Label. The label is not returned, so
        // callers reach it only through the button's object.
        Text(button.gameObject, "Label");
        return button;
    }
}
