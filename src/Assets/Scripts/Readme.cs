using UnityEngine;

#region Disable Warnings

// When SetActive(), Instantiate() or Awake() functions are marked by "CS0109 warning", Unity simply forget to hide it in api generator
// See: https://forum.unity.com/threads/cs0108-and-cs0114-warnings-on-monobehaviour-methods.525667/
#pragma warning disable CS0109

#endregion

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    /// <summary>
    /// Serializable so that Unity stores the sections array inside the asset.
    /// </summary>
    [System.Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
