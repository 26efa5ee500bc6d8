/*
 * Serializable dropdown entry: display name, preview sprite, and the URL and Type passed on to
 * generation.
 */
using System;
using UnityEngine;

[Serializable]
public class InputImageObj
{
    public string Name;
    public Sprite InputImage;
    public string URL;
    public string Type;
}
