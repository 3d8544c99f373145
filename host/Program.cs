// The start: does the engine's part for the game's scripts (see README). Runs the game's
// [RuntimeInitializeOnLoadMethod] methods, loads the Login scene, types the email and password given
// as arguments, clicks Login and runs frames until a scene load is asked or a message shows.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- <email> <password>");
            return 2;
        }
        Engine.RunRuntimeInitializeMethods(typeof(ManagerLogin).Assembly);
        var login = LoginScene.Register();
        Engine.LoadSceneNow(LoginScene.SceneName);
        Engine.Step();
        Engine.TypeText(login.Login.emailInputField, args[0]);
        Engine.TypeText(login.Login.passwordInputField, args[1]);
        Engine.Click(login.Login.loginButton.gameObject);

        string message = null;
        ManagerLogin.OnLoginSuccess += () => message = login.Login.messageText.text;
        Engine.RunUntil(() => (message ??= Shown(login)) != null || Engine.SceneLoadRequests.Count > 0, 600);
        Engine.RunFrames(30);
        Console.WriteLine("Message: " + (message ?? string.Empty));
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
        return SceneManager.GetActiveScene().name == LoginScene.NextSceneName ? 0 : 1;
    }

    private static string Shown(LoginScene login)
    {
        if (login.Errors && login.Errors.gameObject.activeSelf)
        {
            return login.ErrorMessage.text + " (" + login.ErrorDetail.text + ")";
        }
        return login.Login && !string.IsNullOrEmpty(login.Login.messageText.text) ? login.Login.messageText.text : null;
    }
}
