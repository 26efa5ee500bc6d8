/*
 * Removes each "(Clone)" and outer whitespace from a GameObject name, either renaming the object
 * or returning the cleaned string.
 */
using UnityEngine;
public static class GameObjectExtensions
{
    public static void RemoveCloneFromName(this GameObject gameObject)
    {
        gameObject.name = gameObject.name.Replace("(Clone)", string.Empty).Trim();
    }

    public static string GetCleanName(this GameObject gameObject)
    {
        return gameObject.name.Replace("(Clone)", string.Empty).Trim();
    }
}
