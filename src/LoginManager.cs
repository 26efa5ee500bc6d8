/*
 * Signs players into PlayFab, either with a username and password or with a Google access token
 * received from outside. Both paths end in OnLoginSuccess. It reads the user's data and, on a
 * first login, writes an "onboarded" flag before changing scene. Headless builds go to the Tavern
 * scene and other builds go to the character creator scene. Failures at any step are only logged,
 * so the player stays on the login scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Rendering;

public class LoginManager : MonoBehaviour
{
    string AfterLoginScene = "Creator";
    string AfterLoginScene_Server = "Tavern";
    /// <summary>
    /// This is static, so scenes loaded after login can still read the id.
    /// </summary>
    public static string userId;
    bool isServer = false;

    [SerializeField] private InputField usernameInput;
    [SerializeField] private InputField passwordInput;

    private void Start()
    {
        // A headless build calls Login right away. It reads the same input fields, so it proceeds
        // only if those fields already contain text.
        if(SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
        {
            isServer = true;
            Login();
        }
    }

    public void Login()
    {
        string username = usernameInput.text;
        string password = passwordInput.text;

        // Empty input is ignored without feedback, and the fields are cleared only once both are
        // filled.
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            return;

        usernameInput.text = "";
        passwordInput.text = "";

        LoginPlayer(username, password);
    }

    public void OpenSignup()
    {
        SceneManager.LoadScene("Signup");
    }

    public void ConnectWallet()
    {
    }

    public void LoginWithGoogle()
    {
    }

    // Login() -> PlayFab Google Account Login
    public class LoginWithGoogleAccountRequestAccessToken : LoginWithGoogleAccountRequest
    {
        /// <summary>
        /// Carries the Google token alongside the fields inherited from the PlayFab request.
        /// </summary>
        public string AccessToken;
    }
    public void ReceiveGoogleAuthToken(string token)
    {
        // CreateAccount set to true makes PlayFab create an account when the Google identity has
        // none.
        PlayFabClientAPI.LoginWithGoogleAccount(
            new LoginWithGoogleAccountRequestAccessToken()
            {
                AccessToken = token,
                CreateAccount = true,
                TitleId = PlayFabSettings.TitleId
            },
            OnLoginSuccess,
            OnLoginFailure
            );
    }

    public void ReceiveWalletUuid(string uuid)
    {
        Debug.Log("Received Wallet UUID: " + uuid);
    }

    private void LoginPlayer(string username, string password)
    {
        LoginWithPlayFabRequest loginRequest = new LoginWithPlayFabRequest()
        {
            Username = username,
            Password = password
        };

        PlayFabClientAPI.LoginWithPlayFab(loginRequest, OnLoginSuccess, OnLoginFailure);
    }

    private void OnLoginSuccess(LoginResult result)
    {
        PlayFabClientAPI.GetUserData(new GetUserDataRequest() { AuthenticationContext = result.AuthenticationContext }, response => {
            // The id comes from the request's authentication context, and a fixed literal id is
            // used when that context is null.
            userId = response.Request.AuthenticationContext == null ? "123456" : response.Request.AuthenticationContext.PlayFabId;

            // A returning player changes scene immediately. On a first login the scene changes
            // only after the flag has been saved, and a failed save leaves the player where they
            // are.
            if (response.Data.ContainsKey("onboarded")) // check if has "onboarded" key
            {
                SceneManager.LoadScene(isServer ? AfterLoginScene_Server : AfterLoginScene);
            }
            else
            {
                PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest()
                {
                    Data = new Dictionary<string, string>()
                    {
                        {"onboarded", "true" }
                    }
                },
                (_) => {
                    Debug.Log("Player data updated");
                    SceneManager.LoadScene(isServer ? AfterLoginScene_Server : AfterLoginScene);
                },
                (error) => {
                    Debug.Log("Something went wrong with updating player data");
                    Debug.Log(error.GenerateErrorReport());
                });
            }
        },
        (error) => {
            Debug.Log("Something went wrong with getting player data");
            Debug.Log(error.GenerateErrorReport());
        });
    }

    private void OnLoginFailure(PlayFabError error)
    {
        Debug.Log("Something went wrong with your login");
        Debug.Log(error.GenerateErrorReport());
    }
}
