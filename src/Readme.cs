/*
 * A ScriptableObject asset that holds a title, an icon, three style sheets, an ordered array of
 * heading, text and link sections, and a layout flag.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class Readme : ScriptableObject
{
    public StyleSheet commonStyle;
    public StyleSheet darkStyle;
    public StyleSheet lightStyle;
    public Texture2D icon;
    public string title;

    [Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }

    public Section[] sections;
    public bool loadedLayout;
}
