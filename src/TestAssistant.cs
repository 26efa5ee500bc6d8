using UnityEngine;

public enum ClientType { Editor, Headless }

/// <summary>
/// Local test settings; with isTest, an Editor client set as host also runs the server in this
/// process, so the scene's GameManager joins its own server.
/// </summary>
public class TestAssistant : MonoBehaviour
{
    public static TestAssistant getInstance;

    public bool isTest = false;
    [SerializeField] private ClientType clientType = ClientType.Editor;
    public ushort port = 7778;
    public ushort gamePort = 7777;
    public bool editorIsHost = false;

    public ClientType getClientType => clientType;

    void Awake()
    {
        getInstance = this;

        if (isTest && clientType == ClientType.Editor && editorIsHost)
        {
            GameManager[] managers = FindObjectsOfType<GameManager>();
            if (managers.Length > 0) managers[0].StartServer();
        }
    }
}
