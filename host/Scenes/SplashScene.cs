// The `splash` level (0) as its scene file would hold it: the fading overlay with SplashScreen, its
// images (blank textures) and the objects every starting level holds.
using System;
using System.Reflection;
using UnityEngine;

public static class SplashScene
{
    public static void Build()
    {
        // SplashScreen reads GamePadManager.self; ShipList and MatchInfo come along as in every starting level.
        Common.Persistent();
        GameObject camera = Assets.Obj("Main Camera", null, new Vector3(0f, 0f, -10f), typeof(Camera));
        camera.tag = "MainCamera";

        // Each image is a full-screen GUITexture, hidden until its turn; the overlay above it fades.
        string[] names = { "Studio Logo", "Game Logo" };
        Type imageType = typeof(SplashScreen).GetNestedType("ImageAndTime", BindingFlags.NonPublic);
        Array images = Array.CreateInstance(imageType, names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            GameObject image = Assets.Obj(names[i], null, new Vector3(0.5f, 0.5f, 0f));
            GUITexture texture = image.AddComponent<GUITexture>();
            texture.texture = Assets.Texture(names[i]);
            texture.pixelInset = new Rect(0f, 0f, Screen.width, Screen.height);
            image.SetActive(false);
            object entry = Activator.CreateInstance(imageType);
            entry.Set("image", image).Set("duration", 3f);
            images.SetValue(entry, i);
        }

        GameObject splash = Assets.Obj("Splash", null, new Vector3(0.5f, 0.5f, 1f));
        splash.AddComponent<GUITexture>().texture = Assets.Texture("Fade");
        splash.AddComponent<SplashScreen>().Set("_images", images).Set("_fadeInDuration", 1f).Set("_fadeOutDuration", 1f);
    }
}
