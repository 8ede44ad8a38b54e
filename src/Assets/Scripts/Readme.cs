/*
 * Stores a readme asset's icon, title, sections with heading, text and link, and a layout flag.
 */
using UnityEngine;

#pragma warning disable 0649
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [System.Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
