using Mirror;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches between playing and editing the map; editing takes the controls from the local player.
/// </summary>
public class ModeSwitcher : MonoBehaviour
{
    public static ModeSwitcher Instance;

    [SerializeField] private Toggle editModeToggle;

    public bool isEditMode { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        editModeToggle.onValueChanged.AddListener(SetEditMode);
    }

    public void SetEditMode(bool value)
    {
        isEditMode = value;
        if (NetworkClient.localPlayer)
            NetworkClient.localPlayer.GetComponent<Player>().SetActiveControl(!isEditMode);
    }
}
