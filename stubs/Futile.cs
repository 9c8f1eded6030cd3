// Stand-in for Futile, the sprite library Rain World draws with: nodes, sprites and containers as plain properties, and an atlas of loaded element names.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FNode
{
    public float x, y, rotation, scaleX = 1f, scaleY = 1f, alpha = 1f;
    public bool isVisible = true;
    public FContainer container;
    public float scale { get => scaleX; set => scaleX = scaleY = value; }

    public void RemoveFromContainer() => container?.RemoveChild(this);
}

public class FSprite : FNode
{
    public readonly string elementName;
    public float anchorX = 0.5f, anchorY = 0.5f;
    public Color color = Color.white;

    public FSprite(string elementName, bool quadType = true)
    {
        if (!Futile.atlasManager.DoesContainElementWithName(elementName))
            throw new FutileException($"Couldn't find element named '{elementName}'");
        this.elementName = elementName;
    }
}

public class FContainer : FNode
{
    public readonly List<FNode> children = new();

    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }

    public void RemoveChild(FNode node)
    {
        children.Remove(node);
        node.container = null;
    }
}

public class FAtlasManager
{
    readonly Dictionary<string, byte[]> elements = new() { ["Futile_White"] = new byte[0] };

    /// <summary>
    /// Only records the PNG bytes under the name and makes no texture; Futile's own LoadImage takes
    /// an image path instead.
    /// </summary>
    public void LoadImage(string name, byte[] png) => elements[name] = png;
    public bool DoesContainElementWithName(string name) => elements.ContainsKey(name);
}

public static class Futile
{
    public static readonly FAtlasManager atlasManager = new();
}

public class FutileException(string message) : Exception(message);
