using Mirror;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Talk toggle: tells the server when this player talks and shows who is talking.
/// </summary>
public class VoiceManager : MonoBehaviour
{
    public static VoiceManager Instance;

    [SerializeField] private Toggle talkToggle;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // The server fills in the speaking player.
        talkToggle.onValueChanged.AddListener(value => NetworkClient.Send(new TalkMessage { isTalking = value }));
    }

    public void SetTalkMessage(TalkMessage msg)
    {
        msg.player.SetTalkState(msg.isTalking);
    }
}
