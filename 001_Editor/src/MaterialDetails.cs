/*
 * Holds one material with three flags, all false from the constructor, and the lists of renderers
 * and UI graphics it was found in; both lists start empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaterialDetails
{
    public Material material;

    public bool instance;

    public List<Renderer> FoundInRenderers = new List<Renderer>();

    public List<Graphic> FoundInGraphics = new List<Graphic>();

    public bool isgui;

    public bool isSky;

    public MaterialDetails()
    {
        this.instance = false;
        this.isgui = false;
        this.isSky = false;
    }
}
