/*
 * Runs the login scene against a local server started on a free port with one known account. It
 * covers sign-in, error messages, password reset, account deletion, token refresh and the cloud
 * save round trip. Each test gets its own server, which Dispose shuts down. Static login and save
 * state is cleared before the scene loads. The helpers wait a bounded number of frames for a scene
 * load, a UI message or a request the server received.
 */
using System;
using System.Linq;
using Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Sign-in, cloud save and telemetry against the backend stand-in on loopback.</summary>
    public class LoginTests : GameTest
    {
        private const string Email = "ana@example.com";
        private const string Password = "secret123";
        /// <summary>
        /// Port 0 makes the server pick a free port; BaseUrl is read from it later. The account is
        /// given as email:password.
        /// </summary>
        private readonly RunningServer _server = ServerApp.Start(0, Email + ":" + Password);
        private LoginScene _scene;

        public LoginTests()
        {
            // Static state would otherwise carry over from an earlier test, so it is cleared
            // before the scene is built.
            ManagerLogin.OnLoginSuccess = null;
            GameDataSaveLoaderController.ResetRuntimeLoadState();
            StartGame();
        }

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        private void StartGame()
        {
            _scene = LoginScene.Register();
            // Points the game at this test's server before the scene loads, so its requests go
            // there.
            _scene.Environment.LocalServerUrl = _server.BaseUrl;
            Engine.LoadSceneNow(LoginScene.SceneName);
            Engine.Step();
        }

        private void SignIn(string email, string password)
        {
            Engine.TypeText(_scene.Login.emailInputField, email);
            Engine.TypeText(_scene.Login.passwordInputField, password);
            Engine.Click(_scene.Login.loginButton.gameObject);
            // Stops on success, when a scene load is requested, or on failure, when the loading
            // screen fades back to alpha 0. It gives up after 600 frames.
            Engine.RunUntil(() => Engine.SceneLoadRequests.Count > 0 || _scene.Login.loadingScreen.alpha == 0f, 600);
        }

        private bool RunUntilReceived(string kind, int count = 1)
        {
            // Counts the requests of one kind that the server recorded; it returns false if the
            // count is not reached within 600 frames.
            return Engine.RunUntil(() => _server.State.Received(kind).Count >= count, 600);
        }

        [Fact]
        public void SignInKeepsTheTokenAndTheEmailAndLoadsTheNextScene()
        {
            SignIn(Email, Password);
            // One more step lets the requested scene become the active one.
            Engine.Step();

            Assert.Equal(LoginScene.NextSceneName, SceneManager.GetActiveScene().name);
            // The server must still accept the stored token; it must also match the token saved in
            // PlayerPrefs.
            Assert.NotNull(_server.State.Authenticate(ApiManager.Instance.bearerToken, out _));
            Assert.Equal(ApiManager.Instance.bearerToken, PlayerPrefs.GetString("BearerToken"));
            Assert.Equal(Email, PlayerPrefs.GetString("UserEmail"));
            Assert.Equal(Email, ManagerLogin.UserEmail);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void WrongOrMissingCredentialsStayOnLoginWithAMessage()
        {
            // With both fields empty, the required-fields message is shown before any request is
            // sent.
            Engine.Click(_scene.Login.loginButton.gameObject);
            Assert.Equal("El correo electrónico y la contraseña son obligatorios", _scene.Login.messageText.text);

            SignIn(Email, "wrong");
            Assert.Equal("Correo electrónico o contraseña incorrectos.", _scene.Login.messageText.text);
            Assert.Empty(Engine.SceneLoadRequests);
            // No scene change and no save upload follow a failed sign-in.
            Assert.Empty(_server.State.Received("save"));
        }

        [Fact]
        public void PasswordResetIsSentForAKnownEmailOnly()
        {
            Engine.Click(_scene.Login.resetScreenButton.gameObject);
            Engine.TypeText(_scene.Login.emailInputResetField, "nobody@example.com");
            Engine.Click(_scene.Login.resetButton.gameObject);
            // The unknown email gets its message once the reply arrives; the text stays empty
            // until then.
            Engine.RunUntil(() => _scene.Login.messageResetText.text.Length > 0, 600);
            Assert.Equal("No se encontró una cuenta asociada a este correo electrónico.", _scene.Login.messageResetText.text);

            Engine.TypeText(_scene.Login.emailInputResetField, Email);
            Engine.Click(_scene.Login.resetButton.gameObject);
            Assert.True(RunUntilReceived("password-reset"));
            Engine.RunUntil(() => _scene.Login.messageResetText.text.StartsWith("Correo de restablecimiento"), 600);
            Assert.StartsWith("Correo de restablecimiento", _scene.Login.messageResetText.text);
        }

        [Fact]
        public void DeletingTheAccountSignsInAgainThenRemovesIt()
        {
            Engine.Click(_scene.Login.deleteAccountButton.gameObject);
            Engine.TypeText(_scene.Login.emailInputDeleteField, Email);
            Engine.TypeText(_scene.Login.passwordInputDeleteField, Password);
            // Deletion signs in again with the given credentials before the account is removed on
            // the server.
            Engine.Click(_scene.Login.comfirmDeleteAccountButton.gameObject);
            Engine.RunUntil(() => _scene.Login.messageDeleteText.text.Length > 0, 600);

            Assert.Equal("Cuenta eliminada correctamente", _scene.Login.messageDeleteText.text);
            Assert.False(_server.State.HasAccount(Email));
            Engine.Click(_scene.Login.deleteAccountCancelButton.gameObject);
            SignIn(Email, Password);
            Assert.Equal("Correo electrónico o contraseña incorrectos.", _scene.Login.messageText.text);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheQueuedTelemetryArrives()
        {
            SignIn(Email, Password);
            string firstToken = ApiManager.Instance.bearerToken;
            // Moving the server's clock two hours ahead makes the current token count as expired.
            _server.State.UtcNow = () => DateTime.UtcNow.AddHours(2);

            ApiManager.Instance.PostRequest("actions", JsonUtility.ToJson(new ActionData { type = "quest", action = "start" }));
            // The post is held, the token refreshed and the request sent again. The server then
            // records it.
            Assert.True(RunUntilReceived("actions"));

            Assert.NotEqual(firstToken, ApiManager.Instance.bearerToken);
            Assert.Contains("\"action\":\"start\"", _server.State.Received("actions")[0].ToJsonString());
            // The queue is empty after the resend.
            Assert.Equal(0, ApiManager.Instance.PendingRequestCount);
        }

        [Fact]
        public void ACloudSaveIsUploadedAndFetchedAgainAfterTheNextSignIn()
        {
            SignIn(Email, Password);
            // SaveId is filled in some frames after sign-in, so the test waits for it.
            Engine.RunUntil(() => GameDataSaveLoaderController.SaveId != string.Empty, 300);
            string saveId = GameDataSaveLoaderController.SaveId;
            bool? saved = null;
            GameDataSaveLoaderController.OnGameSavedInCloud += ok => saved = ok;

            GameDataSaveLoaderController.SaveGameInCloud();
            Assert.True(Engine.RunUntil(() => saved != null, 600));
            Assert.True(saved);

            // Local data is wiped, so the save id seen after the next sign-in can only come from
            // the cloud.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Restart();
            ManagerLogin.OnLoginSuccess = null;
            GameDataSaveLoaderController.ResetRuntimeLoadState();
            StartGame();
            SignIn(Email, Password);
            Assert.True(Engine.RunUntil(() => GameDataSaveLoaderController.SaveId == saveId, 600));
            // The fetched save is stored under "GameData" plus the email.
            Assert.Contains(saveId, PlayerPrefs.GetString("GameData" + Email));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
