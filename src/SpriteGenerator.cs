/*
 * Start asks the AvatarAPIHandler for the ids owned by LoginManager.userId and makes one
 * AvatarButton per id under avatarButtonParent, with each button's click calling its own Select.
 * SelectSprite reads the clicked button from the EventSystem's current selection, marks only that
 * button selected, gives every child button its matching sprite, and then stores that button's id
 * in the PlayFab user data.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Avatar screen: lists the logged-in user's avatars as buttons and saves the one picked as the
/// account's "SelectedAvatar".
/// </summary>
public class SpriteGenerator : MonoBehaviour
{
    [SerializeField] private AvatarAPIHandler avatarAPIHandler;
    [SerializeField] private GameObject avatarButtonPrefab;
    [SerializeField] private Transform avatarButtonParent;

    void Start()
    {
        StartCoroutine(avatarAPIHandler.GetAvatarIdsOf(LoginManager.userId, ids =>
        {
            // With a null list no buttons are made.
            if (ids == null) return;

            foreach (AvatarAPIHandler.AvatarId avatarId in ids)
            {
                AvatarButton button = Instantiate(avatarButtonPrefab, avatarButtonParent).GetComponent<AvatarButton>();
                button.id = avatarId.id;
                button.GetComponent<Button>().onClick.AddListener(button.Select);
            }
        }));
    }

    public void SelectSprite()
    {
        // This relies on the clicked AvatarButton still being the EventSystem's selected object,
        // as it is right after a Button click.
        AvatarButton selected = EventSystem.current.currentSelectedGameObject.GetComponent<AvatarButton>();

        // GetComponentsInChildren finds only buttons below this object, so the sprite swap reaches
        // the buttons only if avatarButtonParent is this object or one of its descendants.
        foreach (AvatarButton button in GetComponentsInChildren<AvatarButton>())
        {
            button.selected = button == selected;
            button.GetComponent<Image>().sprite = button.selected ? button.selectedSprite : button.unSelectedSprite;
        }

        // The write finishes asynchronously, and only the SelectedAvatar key is replaced, so other
        // user data stays as it was.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>() { { "SelectedAvatar", selected.id } }
        },
        _ => Debug.Log("Selected avatar " + selected.id),
        error => Debug.Log(error.GenerateErrorReport()));
    }
}
