/*
 * Holds the world-type names and a menu controller that loads scenes, keeps the forest and dungeon
 * toggles mutually exclusive and fills the prompt field with a random word.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WorldType
{
    /// <summary>
    /// SetToggles compares against these values with string equality, and currentWorldType holds
    /// one of them.
    /// </summary>
    public static string Dungeon = "Dungoen";
    public static string Forest = "Forest";
}

public class LevelSelector : MonoBehaviour
{
    [SerializeField] TMP_InputField promptField;
    [SerializeField] Toggle forestToggle;
    [SerializeField] Toggle dungeonToggle;

    string promptChoice;
    public string currentWorldType = WorldType.Forest;

    public static LevelSelector Instance;

    void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        SetToggles(currentWorldType);
    }

    public void LoadWorld()
    {
        // Forces Forest and shuts down any running client or host before loading "World", which
        // GameManager treats as a game-server scene.
        ToggleForest(true);

        if (GameManager.getInstance)
            GameManager.getInstance.DestroyClient();

        SceneManager.LoadScene("World");
    }

    public void LoadTavern()
    {
        SceneManager.LoadScene("Tavern");
    }

    public void ToggleForest(bool value)
    {
        // Turning one toggle off selects the other, so exactly one stays on.
        if (value)
        {
            SetToggles(WorldType.Forest);
        }
        else
        {
            SetToggles(WorldType.Dungeon);
        }
    }

    public void ToggleDungeon(bool value)
    {
        if (value)
        {
            SetToggles(WorldType.Dungeon);
        }
        else
        {
            SetToggles(WorldType.Forest);
        }
    }

    private void SetToggles(string type)
    {
        // An unrecognised string leaves both toggles unchanged but is still stored as
        // currentWorldType.
        if (type == WorldType.Dungeon)
        {
            dungeonToggle.isOn = true;
            forestToggle.isOn = false;
        }
        else if (type == WorldType.Forest)
        {
            forestToggle.isOn = true;
            dungeonToggle.isOn = false;
        }

        this.currentWorldType = type;
    }

    public void RandomizePrompt()
    {
        string[] options = new string[] { "Icy", "Rainbow", "Fruity", "Dark", "Wizard's", "Haunted", "Unicorn" };

        // Random.Range with an int maximum excludes that maximum, so any of the seven words can be
        // picked.
        promptChoice = options[UnityEngine.Random.Range(0, options.Length)];

        promptField.text = promptChoice;
    }
}
