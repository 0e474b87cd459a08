/*
 * Inspector attribute that stores a variable name and a display label, both set by its
 * constructor.
 */
using UnityEngine;

public class BoolToButton : PropertyAttribute
{
    public readonly string variableName = "";
    public readonly string nameDisplay = "";
    public BoolToButton(string varName, string nameDis)
    {
        variableName = varName;
        nameDisplay = nameDis;
    }
}
