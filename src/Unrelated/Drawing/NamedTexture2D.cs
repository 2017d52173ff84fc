using System;
using UnityEngine;

/// <summary>
/// An example image of the drawing task, with the name that a copy stage picks it by.
/// </summary>
[Serializable]
public class NamedTexture2D
{
    public string Name;
    public Texture2D Texture;
}
