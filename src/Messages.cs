using Mirror;

public struct CreateCharacterMessage : NetworkMessage
{
    public string playfabId;
    public string username;
    public int[] inventory;
}

public struct ChatMessage : NetworkMessage
{
    public string userName;
    public string message;
}

public struct TalkMessage : NetworkMessage
{
    public Player player;
    public bool isTalking;
}

public struct MapMessage : NetworkMessage
{
    public byte[] mapArr;
}
