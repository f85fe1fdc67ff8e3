// Scene building helpers: objects, prefabs and blank placeholder art and sound, as the levels'
// scene files would hold them.
using System;
using UnityEngine;

public static class Assets
{
    public const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 .,:;!?'()-+/*%<>_=";
    static Material _font;

    /// <summary>A new scene object under the given parent at the given local position.</summary>
    public static GameObject Obj(string name, Transform parent = null, Vector3? localPosition = null, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition ?? Vector3.zero;
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>An object taken out of the scene to serve as a prefab.</summary>
    public static GameObject Prefab(GameObject go) { return Runtime.MakeAsset(go); }

    public static Texture2D Texture(string name)
    {
        var t = new Texture2D(1, 1);
        t.name = name;
        return t;
    }

    public static AudioClip Clip(string name, float length = 1f) { return AudioClip.Create(name, length); }

    public static Material Material(string name)
    {
        var m = new Material(Shader.Find("Diffuse"));
        m.name = name;
        return m;
    }

    /// <summary>A quad with a collider and a renderer, as the scene's planes and buttons have.</summary>
    public static GameObject Quad(string name, Transform parent = null, Vector3? localPosition = null)
    {
        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
        go.name = name;
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition ?? Vector3.zero;
        go.GetComponent<Renderer>().sharedMaterial = Material(name);
        return go;
    }

    /// <summary>A 3D text with the game's font: one blank letter texture per known character.</summary>
    public static my3DText Text(GameObject go, string text, Color color, float size = 1f, TextAlign align = TextAlign.Left)
    {
        if (_font == null) _font = Material("Font");
        Type letterType = typeof(my3DText).GetNestedType("myLetter", System.Reflection.BindingFlags.NonPublic);
        Array alphabet = Array.CreateInstance(letterType, Characters.Length);
        for (int i = 0; i < Characters.Length; i++)
        {
            object letter = Activator.CreateInstance(letterType, true);
            letter.Set("texture", Texture("Letter " + Characters[i]));
            alphabet.SetValue(letter, i);
        }
        return go.AddComponent<my3DText>()
            .Set("characterList", Characters).Set("_fontMaterial", _font).Set("_alphabet", alphabet)
            .Set("_Text", text).Set("_textColor", color).Set("_fontSize", size).Set("_alignment", align);
    }

    /// <summary>A child object holding a 3D text.</summary>
    public static my3DText Text(string name, Transform parent, Vector3 localPosition, string text, Color color, float size = 1f, TextAlign align = TextAlign.Left)
    {
        return Text(Obj(name, parent, localPosition), text, color, size, align);
    }
}
