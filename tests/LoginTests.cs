/*
 * Exercises the Login and Creator scenes through their UI and through the PlayFab client API.
 * LogInAs loads Login, fills both fields and clicks the login button; UserData and AccountId send
 * PlayFab requests and block in Until until their callbacks fire. Tests check the resulting scene,
 * the logs, the stored user data and the static LoginManager.userId, which some tests reset to
 * null by hand first.
 */
using System.Linq;
using Mirror;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoginTests : EngineTest
{
    const string Png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR4nGP4z8DwH4YZkDkAm34L9XKwuTwAAAAASUVORK5CYII=";
    static string Scene => SceneManager.GetActiveScene().name;

    static void Click(string name)
    {
        // Making the button the EventSystem's selected object before invoking it lets handlers
        // that read the current selection see it as clicked.
        var b = Find<Button>(name);
        EventSystem.current.SetSelectedGameObject(b.gameObject);
        b.onClick.Invoke();
    }

    static void LogInAs(string user, string password = "pw")
    {
        Load("Login");
        Find<InputField>("Username").text = user;
        Find<InputField>("Password").text = password;
        Click("LoginButton");
    }

    static string UserData(string key)
    {
        string value = null;
        bool done = false;
        // Returns null both when the key is missing and when the request fails, because both
        // callbacks set done.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => { value = r.Data.TryGetValue(key, out var v) ? v.Value : null; done = true; }, e => done = true);
        Until(() => done);
        return value;
    }

    static string AccountId()
    {
        string id = null;
        // No error callback is passed, so a failed request leaves id null and Until fails the test
        // after 600 frames.
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(), r => id = r.AccountInfo.PlayFabId, null);
        Until(() => id != null);
        return id;
    }

    [Fact]
    public void FirstLoginOnboardsThenLaterGoesStraightToCreator()
    {
        LoginManager.userId = null;
        LogInAs("ann");
        // A successful submit clears Username at once; the first login writes onboarded=true and
        // logs the update, and a later login skips that write.
        Assert.Equal("", Find<InputField>("Username").text);
        Until(() => Scene == "Creator");
        Assert.Contains("Player data updated", EngineLoop.Logs);
        Assert.Equal("true", UserData("onboarded"));
        string id = AccountId();
        Assert.Equal(id, LoginManager.userId);

        EngineLoop.Logs.Clear();
        LoginManager.userId = null;
        LogInAs("ann");
        Until(() => Scene == "Creator");
        Assert.DoesNotContain("Player data updated", EngineLoop.Logs);
        Assert.Equal(id, LoginManager.userId);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void EmptyFieldsDoNothing()
    {
        // An empty field blocks the login: the scene stays Login, nothing about player data or
        // errors is logged, and Password keeps its text.
        LogInAs("ann", "");
        LogInAs("", "pw");
        for (int i = 0; i < 5; i++) EngineLoop.Frame();
        Assert.Equal("Login", Scene);
        Assert.Equal("pw", Find<InputField>("Password").text);
        Assert.DoesNotContain(EngineLoop.Logs, l => l.Contains("Player data") || l.Contains("went wrong"));
    }

    [Fact]
    public void WrongPasswordLogsTheErrorReport()
    {
        LogIn("bob");
        // After a sign-in with the default password, a login with a different password logs the
        // error line and stays on Login.
        LogInAs("bob", "bad");
        Until(() => EngineLoop.Logs.Contains("Something went wrong with your login"));
        EngineLoop.Frame();
        Assert.Equal("Login", Scene);
    }

    [Fact]
    public void HeadlessServerLogsInToTavern()
    {
        // With NoGraphics set, the same login leads to Tavern instead of Creator.
        EngineLoop.NoGraphics = true;
        LogInAs("server");
        Until(() => Scene == "Tavern");
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void GoogleTokenLogsIn()
    {
        Load("Login");
        Find<LoginManager>("LoginManager").ReceiveGoogleAuthToken("token-1");
        Until(() => Scene == "Creator");
        Assert.Equal("true", UserData("onboarded"));
    }

    [Fact]
    public void SignupButtonOpensSignup()
    {
        Load("Login");
        Click("SignupButton");
        EngineLoop.Frame();
        Assert.Equal("Signup", Scene);
    }

    [Fact]
    public void SelectedAvatarIsWornInTheWorld()
    {
        StartWebServices();
        LogInAs("cat");
        Until(() => Scene == "Creator");
        var api = Find<AvatarAPIHandler>("AvatarScreen");
        // Saves an avatar for the given owner and waits for its id; two belong to the signed-in
        // user and one to another owner, which the list must leave out.
        string Save(string owner)
        {
            string id = null;
            api.StartCoroutine(api.SaveAvatar(owner, Png, r => id = r.id));
            Until(() => id != null);
            return id;
        }
        string a = Save(LoginManager.userId), b = Save(LoginManager.userId), other = Save("someone else");
        // Reloading Creator rebuilds the avatar buttons, which fill in asynchronously, so the test
        // waits for one of them.
        Load("Creator");
        AvatarButton[] Buttons() => Find<SpriteGenerator>("AvatarScreen").GetComponentsInChildren<AvatarButton>();
        Until(() => Buttons().Any(x => x.id == b));
        Assert.Contains(Buttons(), x => x.id == a);
        Assert.DoesNotContain(Buttons(), x => x.id == other);

        var chosen = Buttons().First(x => x.id == b);
        EventSystem.current.SetSelectedGameObject(chosen.gameObject);
        chosen.GetComponent<Button>().onClick.Invoke();
        // After the click the chosen button shows its selected sprite and every other button its
        // unselected sprite; the choice is then stored as SelectedAvatar.
        foreach (var x in Buttons())
            Assert.Same(x == chosen ? x.selectedSprite : x.unSelectedSprite, x.GetComponent<Image>().sprite);
        Until(() => EngineLoop.Logs.Contains("Selected avatar " + b));
        Assert.Equal(b, UserData("SelectedAvatar"));

        Click("LoadWorld");
        // Waits for the saved avatar's texture, with a width of 3, to reach the spawned world
        // player.
        Until(() => NetworkClient.localPlayer && NetworkClient.localPlayer.GetComponent<SpriteRenderer>().sprite.texture.width == 3);
        Assert.Equal(b, NetworkClient.localPlayer.GetComponent<Player>().avatarId);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void LevelTogglesExcludeEachOtherAndRandomizeFillsPrompt()
    {
        Load("Creator");
        Toggle forest = Find<Toggle>("Forest"), dungeon = Find<Toggle>("Dungeon");
        var levels = Find<LevelSelector>("LevelSelector");
        dungeon.isOn = true;
        // The toggles exclude each other: turning one on turns the other off, and turning Forest
        // off turns Dungeon back on.
        Assert.False(forest.isOn);
        Assert.Equal(WorldType.Dungeon, levels.currentWorldType);
        forest.isOn = true;
        Assert.False(dungeon.isOn);
        Assert.Equal(WorldType.Forest, levels.currentWorldType);
        forest.isOn = false;
        Assert.True(dungeon.isOn);

        Click("Randomize");
        // Randomize fills the prompt with one of the listed words.
        Assert.Contains(Find<TMP_InputField>("Prompt").text, new[] { "Icy", "Rainbow", "Fruity", "Dark", "Wizard's", "Haunted", "Unicorn" });
    }

    [Fact]
    public void LoadTavernJoinsTheTavern()
    {
        // Signs in through the API directly, without the Login scene, before Creator loads.
        LogIn("dan");
        Load("Creator");
        Click("LoadTavern");
        Until(() => Scene == "Tavern" && NetworkClient.localPlayer);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
