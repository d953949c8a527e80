// Stand-in for EZGUI's SpriteText, written for this game's scripts.
// Text keeps inline colour tags as written (Color.ToString(): "RGBA(1.000, 0.400, 0.100, 1.000)");
// PlainText gives the text without them. A character is characterSize * 0.5 wide.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    const float CharWidth = 0.5f;    // of characterSize
    const float LineSpacing = 1.1f;  // of characterSize
    static readonly Regex ColorTag = new Regex(@"RGBA\([^)]*\)");

    public string text = "";
    public float characterSize = 1f;
    public float maxWidth;           // 0: no wrapping
    public Color color = Color.white;

    protected virtual void Awake()
    {
        EZCommon.EnsureRenderer(this);
    }

    public new Renderer renderer { get { return EZCommon.EnsureRenderer(this); } }

    public string Text
    {
        get { return text; }
        set { text = value ?? ""; }
    }

    // The text as shown: colour tags removed.
    public string PlainText { get { return Strip(text); } }

    // Shown on screen: object active, renderer on, not on the "Ignore Raycast" layer the popups
    // hide behind, not fully transparent, and some text.
    public bool Shown
    {
        get
        {
            return gameObject.active && renderer.enabled && gameObject.layer != EZCommon.IgnoreRaycastLayer
                && color.a > 0f && PlainText.Trim().Length > 0;
        }
    }

    public Color Color
    {
        get { return color; }
        set { SetColor(value); }
    }

    public void SetColor(Color c)
    {
        color = c;
    }

    public void SetCharacterSize(float size)
    {
        characterSize = size;
    }

    public float LineSpan { get { return characterSize * LineSpacing; } }

    // Width of the widest line of s (colour tags take no room).
    public float GetWidth(string s)
    {
        float widest = 0f;
        foreach (string line in Strip(s ?? "").Split('\n'))
            widest = Math.Max(widest, line.Length * characterSize * CharWidth);
        return widest;
    }

    // Lines after wrapping words at maxWidth.
    public int GetDisplayLineCount()
    {
        float charW = characterSize * CharWidth;
        int count = 0;
        foreach (string line in PlainText.Split('\n'))
        {
            count++;
            if (maxWidth <= 0f || charW <= 0f)
                continue;
            float x = 0f;
            foreach (string word in line.Split(' '))
            {
                float w = word.Length * charW;
                float space = x > 0f ? charW : 0f;
                if (x > 0f && x + space + w > maxWidth)
                {
                    count++;
                    x = w;
                }
                else
                    x += space + w;
            }
        }
        return count;
    }

    static string Strip(string s)
    {
        return ColorTag.Replace(s ?? "", "");
    }
}
