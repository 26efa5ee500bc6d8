/*
 * Plain serializable shapes for JSON replies, read by Newtonsoft. Each root pairs a status string
 * with an output object whose payload is a file table, a description or a remapped string.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class SDOutput
{
    public string ip;
    /// <summary>
    /// A nested list where each inner list is a row of strings with no fixed width.
    /// </summary>
    public List<List<string>> file;
}
[System.Serializable]
public class SDRoot
{
    public string status;
    public SDOutput output;
}


#region Getting Item Description
[System.Serializable]
public class DescOutput
{
    public string description;
}

[System.Serializable]
public class DescRoot
{
    public string status;
    public DescOutput output;
}
#endregion

#region Change Colour Of Image
[System.Serializable]
public class ColourOutput
{
    public string remapped;
}

[System.Serializable]
public class ColourRoot
{
    public string status;
    public ColourOutput output;
}

[System.Serializable]
public class BGRemOutput
{
    public string remapped;
}

[System.Serializable]
public class BGRemRoot
{
    public string status;
    public BGRemOutput output;
}

#endregion
