/*
 * Declares Unity PropertyAttribute types that only store the strings, flags and values passed to
 * their constructors, for inspector code to read.
 */
using UnityEngine;
using System;

public class ColorSelect : PropertyAttribute
{
    public readonly string totalColors = "";
    public readonly string colorArray = "";
    public readonly string textureArray = "";

    public ColorSelect(string colorCount, string arrayOfColors)
    {
        totalColors = colorCount;
        colorArray = arrayOfColors;

    }

    /// <summary>
    /// With the two-argument constructor, textureArray keeps its empty-string initializer rather
    /// than null.
    /// </summary>
    public ColorSelect(string colorCount, string arrayOfColors, string arrayOfTextures )
    {
        totalColors = colorCount;
        colorArray = arrayOfColors;
        textureArray = arrayOfTextures;

    }
}

[AttributeUsage(AttributeTargets.Field)]
public class Incrementor : PropertyAttribute
{
    public readonly string variableName;
    public readonly string floatName;
    public readonly bool isRotation;
    /// <summary>
    /// This is the only field here that is not readonly, so it can change after the attribute is
    /// built.
    /// </summary>
    public int mySelection;

    public Incrementor( string varName, string floatName, bool isRotation)
    {
        variableName = varName;
        this.floatName = floatName;
        this.isRotation = isRotation;
    }
}

// Attribute decorator for read only values in the inspector
public class ReadOnly : PropertyAttribute
{
    public ReadOnly() {}
}

public class VariableToggle : PropertyAttribute
{
    public readonly string variableName;
    /// <summary>
    /// Each constructor sets just one of these flags true. The hide value it does not take stays at
    /// its default, false or 0.
    /// </summary>
    public readonly bool hideByBool;
    public readonly bool hideByInt;
    public readonly bool hideBool;
    public readonly int hideInt;

    // Constructors
    public VariableToggle(string varName, bool state)
    {
        variableName = varName;
        hideBool = state;
        hideByBool = true;
    }

    public VariableToggle(string varName, int val)
    {
        variableName = varName;
        hideInt = val;
        hideByInt = true;
    }
}
