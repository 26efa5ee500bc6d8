/*
 * Networked player that spawns a pet on clients and shows its name and avatar. Init or RpcInit
 * stores the PlayFab id and display name, then requests the user's PlayFab data. The
 * SelectedAvatar value is sent to the server by command and written to the avatarId SyncVar. The
 * change hook then reapplies the avatar sprite of every Player in the scene. Other methods toggle
 * the speaking indicator, and they enable or dim player control.
 */
using Mirror;
using UnityEngine;
using TMPro;
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine.Events;

public class Player : NetworkBehaviour
{
    [SerializeField] private PlayerController controller;
    [SerializeField] private SpriteChanger spriteChanger;
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] private GameObject petPrefab;
    [SerializeField] private GameObject speaker;
    public SyncEditing syncEditing;
    private string playfabId;
    [SyncVar] public string displayName;
    [SyncVar(hook = nameof(OnAvatarIdChanged))] public string avatarId;
    // Mirror's weaver generates these for the SyncVars; the avatar id's setter calls its hook.
    public string NetworkdisplayName{
        get{
            return displayName;
        }
        set{
            displayName = value;
        }
    }
    public string NetworkavatarId{
        get{
            return avatarId;
        }
        set{
            string old = avatarId;
            avatarId = value;
            // The hook fires only on a real change, so assigning the same id again does nothing.
            if(old != value)OnAvatarIdChanged(old, value);
        }
    }

    private GameObject petObj;
    public bool isTalking = false;
    public Vector3 positionAtOldScene = Vector3.zero;

    private void Start(){
        if(isClient){
            // The pet survives scene loads, and OnDestroy removes it together with this player.
            petObj = Instantiate(petPrefab, transform.position, Quaternion.identity);
            DontDestroyOnLoad(petObj);
            Animal targetScript = petObj.GetComponent<Animal>();
            // The pet is given this player's transform as its target.
            targetScript.SetTarget(transform);
        }
        // The label is set here only if the name has already synced; RpcInit sets it directly,
        // because the displayName SyncVar has no hook.
        if(!string.IsNullOrEmpty(displayName))usernameText.text = displayName;
    }

    private void OnDestroy(){
        if(petObj)Destroy(petObj);
    }

    private void OnAvatarIdChanged(string oldAvatarId, string newAvatarId){
        // Every player's sprite is refreshed from its current avatarId, not only this one.
        Player[] players = FindObjectsOfType<Player>();

        foreach (var item in players)
        {
            item.spriteChanger.setAvatar(item.avatarId);
        }
    }

    #region network

    public void Init(string playfabId, string displayName){
        this.playfabId = playfabId;
        this.NetworkdisplayName = displayName;
        GetSelectedAvatarId();
    }

    [Command]
    private void CmdChangeAvatarId(string newId){
        // Runs on the server, and going through the property also runs the hook there when the id
        // changes.
        this.NetworkavatarId = newId;
    }

    [ClientRpc]
    public void RpcInit(string playfabId, string displayName){
        this.playfabId = playfabId;
        this.NetworkdisplayName = displayName;
        this.usernameText.text = displayName;
        
        GetSelectedAvatarId();
    }

    private void GetSelectedAvatarId(){
        GetUserDataRequest request = new GetUserDataRequest();

        PlayFabClientAPI.GetUserData(request,
            result => {
                // When the key is missing, the result is only logged and avatarId keeps its
                // previous value.
                if(result.Data != null && result.Data.ContainsKey("SelectedAvatar")) {
                    string id = result.Data["SelectedAvatar"].Value;

                    CmdChangeAvatarId(id);
                }
                else
                    Debug.Log("Avatar data not complete");
            },
            error => {
                Debug.Log(error);
            });
    }
    #endregion

    #region custom

    public void SetTalkState(bool value){
        isTalking = value;
        speaker.SetActive(value);
    }
    public void SetActiveControl(bool active){

        controller.isEnabled = active;
        // A disabled player is tinted 40% grey at full alpha, and an enabled player is drawn
        // untinted.
        gameObject.GetComponent<SpriteRenderer>().color = active?new Color(1f,1f,1f,1f):new Color(.4f,.4f,.4f,1f);
    }

    #endregion
    [System.Serializable]
    public class AvatarData{
        public string id;
        public string data;
        public AvatarData(string id, string data){
            this.id = id;
            this.data = data;
        }
    }
}
