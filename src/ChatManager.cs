using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chat box: sends the typed line to the server and shows the lines the server sends to all.
/// </summary>
public class ChatManager : MonoBehaviour
{
    public static ChatManager Instance;

    [SerializeField] private TMP_Text chatText;
    [SerializeField] private TMP_InputField messageInput;
    [SerializeField] private Button sendButton;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        sendButton.onClick.AddListener(() =>
        {
            if (string.IsNullOrEmpty(messageInput.text)) return;
            // The server fills in the sender's name.
            NetworkClient.Send(new ChatMessage { message = messageInput.text });
            messageInput.text = "";
        });
    }

    public void SetChatMessage(ChatMessage msg)
    {
        string line = msg.userName + ": " + msg.message;
        chatText.text = string.IsNullOrEmpty(chatText.text) ? line : chatText.text + "\n" + line;
    }
}
