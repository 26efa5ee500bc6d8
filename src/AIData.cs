/*
 * Serializable world position of one renderer, sent as JSON to other clients after a generation.
 */
using System;

[Serializable]
public class AIData
{
    public float X;
    public float Y;
    
    public AIData(float X, float Y)
    {
        this.X = X;
        this.Y = Y;
    }
}
