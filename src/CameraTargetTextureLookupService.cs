/*
 * Maps names to textures and raises TextureMapped with each newly mapped name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraTargetTextureLookupService
{
    private Dictionary<string, Texture> textureMapping = new Dictionary<string, Texture>();

    public Texture GetTexture(string name)
    {
        Texture texture = null;
        textureMapping.TryGetValue(name, out texture);
        return texture;
    }

    public void MapTexture(string name, Texture texture)
    {
        // Add throws on a duplicate name, so no name is remapped and the event then does not fire.
        textureMapping.Add(name, texture);

        if(TextureMapped != null)
        {
            TextureMapped(name);
        }
    }

    public event Action<string> TextureMapped;
}
