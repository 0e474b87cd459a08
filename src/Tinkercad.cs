/*
 * Sets up a model whose parts are children with "group" in their names: it turns the direct
 * "group" children to a fixed orientation, gives them mesh colliders, and lets up to twenty such
 * renderers be recoloured from the inspector. Awake and OnValidate both run TinkerIt and then
 * PrepAndSet, and OnValidate also updates hierarchy visibility. Recolouring copies each part's
 * original colour into its matching colour slot and swaps in the assigned ColorChangerMat. It then
 * pushes each slot's colour through a per-renderer property block.
 */
using System.Collections.Generic;
using UnityEngine;

[PrimaryObject]

public class Tinkercad : MonoBehaviour
{
    /// <summary>
    /// Forces the next TinkerIt pass even when the child count is unchanged; TinkerIt clears it
    /// again at the end of every call.
    /// </summary>
    public bool reset = false;
    /// <summary>
    /// Holds the number of "group" direct children found by the last TinkerIt pass; it is compared
    /// with the full child count to decide whether to run again.
    /// </summary>
    int children;

    /// <summary>
    /// setColors records whether PrepAndSet last found a usable ColorChangerMat; hiddenChildren
    /// selects which branch HideYoKids takes.
    /// </summary>
    [HideInInspector] public bool getColors = false, setColors = false, hiddenChildren = true;

    /// <summary>
    /// This must be a material named exactly ColorChangerMat; GetColorChangerMat clears any other
    /// assignment, which turns recolouring off.
    /// </summary>
    [HideInInspector] public Material colorChangeMat;

    /// <summary>
    /// This slot serves rends index 0, and colorN serves index N-1; each slot is filled from its
    /// renderer's material when that material is swapped, and is edited freely afterwards.
    /// </summary>
    public Color color1;

    [VariableToggle("totalMats", 2)] public Color color2;
    [VariableToggle("totalMats", 3)] public Color color3;
    [VariableToggle("totalMats", 4)] public Color color4;
    [VariableToggle("totalMats", 5)] public Color color5;
    [VariableToggle("totalMats", 6)] public Color color6;
    [VariableToggle("totalMats", 7)] public Color color7;
    [VariableToggle("totalMats", 8)] public Color color8;
    [VariableToggle("totalMats", 9)] public Color color9;
    [VariableToggle("totalMats", 10)] public Color color10;
    [VariableToggle("totalMats", 11)] public Color color11;
    [VariableToggle("totalMats", 12)] public Color color12;
    [VariableToggle("totalMats", 13)] public Color color13;
    [VariableToggle("totalMats", 14)] public Color color14;
    [VariableToggle("totalMats", 15)] public Color color15;
    [VariableToggle("totalMats", 16)] public Color color16;
    [VariableToggle("totalMats", 17)] public Color color17;
    [VariableToggle("totalMats", 18)] public Color color18;
    [VariableToggle("totalMats", 19)] public Color color19;
    [VariableToggle("totalMats", 20)] public Color color20;

    /// <summary>
    /// Rebuilt by each ChangeColors call with the colours it applied, in rends order.
    /// </summary>
    [HideInInspector] public List<Color> totalColors;

    [HideInInspector] public MeshRenderer[] rends;

    /// <summary>
    /// Set by PrepAndSet to the number of "group" renderers found.
    /// </summary>
    [HideInInspector] public int totalMats = 1;

    void Awake()
    {
        TinkerIt();
        PrepAndSet();

        // If the GameObject has a Collider, set it to be a trigger to avoid accidental player crashes, etc
        if (GetComponent<Collider>())
        {
            GetComponent<Collider>().isTrigger = true;
        }
    }

    void OnValidate()
    {
        // Inactive objects skip setup, but hierarchy visibility below is still updated.
        if (this.gameObject.activeInHierarchy)
        {
            TinkerIt();
            PrepAndSet();
        }
        
        HideYoKids();
    }

    void TinkerIt() //If there's a group of Children, reset the rotation to fit the OG Tinkercad perspective
    {
        // Because children counts only "group" children, any other child keeps this check unequal,
        // so the pass repeats on each call; with no children at all, children keeps its old value.
        if(transform.childCount != children || reset)
        {
            if (transform.childCount != 0)
            {
                children = 0;

                for (int i = 0; i < transform.childCount; i++)
                {
                    if (transform.GetChild(i).name.Contains("group"))
                    {
                        // Only direct children are turned, to a fixed -90 degrees about X; deeper
                        // descendants keep their rotation.
                        transform.GetChild(i).localEulerAngles = new Vector3(-90f, 0f, 0f);

                        // Add a Mesh Collider if possible
                        if (!transform.GetChild(i).gameObject.GetComponent<Collider>() && transform.GetChild(i).gameObject.GetComponent<MeshRenderer>())
                        {
                            transform.GetChild(i).gameObject.AddComponent<MeshCollider>();
                        }

                        children += 1;
                    }
                }
            }
        }
        reset = false;
    }

    void PrepAndSet() // If there's a total of 20 materials or less on all the MeshRenderers, allow color changing
    {
        // Only the "group" renderers, this object's own and deeper descendants included, so index i
        // is colour slot i; indices need not match child order.
        rends = System.Array.FindAll(gameObject.transform.GetComponentsInChildren<MeshRenderer>(), r => r.name.Contains("group")); // Gets the group MeshRenderers from Children
        // rends is already filtered by the same name test, so this count always equals
        // rends.Length.
        int MeshRendNumber = 0;

        foreach (MeshRenderer r in rends)
        {
            if (r.name.Contains("group"))
            {
                MeshRendNumber += 1;
            }
        }

        // An empty result is only logged; with totalMats at 0, the loops below do nothing.
        if (rends.Length == 0)
        {
            Debug.LogError("The" + gameObject.name + " does not have any children with a Mesh Renderer. The Tinkercad script will not work without Mesh Renderers. Please remove this script from the GameObject.");
        }

        totalMats = MeshRendNumber;
        GetColorChangerMat();

        // Returning here also skips the over-twenty check, so that error appears only when a valid
        // ColorChangerMat is assigned.
        if (!colorChangeMat) { setColors = false; return; } else { setColors = true; }

        if (setColors && totalMats <= 20) // cap off a total of 20 mats
        {
            for (int i = 0; i < totalMats; i++)
            {
                // A renderer already using ColorChangerMat is skipped, so its slot is captured
                // only on the first swap and later inspector edits survive revalidation: a part
                // first shown red fills its slot with red, then keeps whatever the slot holds.
                if(rends[i].name.Contains("group") && rends[i].sharedMaterial.name != "ColorChangerMat")
                {
                    GetSpecificColor(i);

                    if (colorChangeMat)
                    {
                        rends[i].sharedMaterial = colorChangeMat;
                    }
                }
            }
            // Runs even when no renderer was swapped, so the current slot colours are reapplied.
            ChangeColors();
        } 
        else if(totalMats > 20)
        {
            Debug.LogError("The " + gameObject.name + " has too many materials on its children, so the Tinkercad script will not work. Please remove this script from the GameObject.");
        }
    }

    void GetSpecificColor(int i)
    {
        // Indices past 19 have no slot; PrepAndSet never passes them because it caps totalMats at
        // 20.
        if(i > 19) { return; }

        if (i == 0) { color1 = rends[i].sharedMaterial.color; } 
        else if(i == 1) { color2 = rends[i].sharedMaterial.color;}
        else if(i == 2) { color3 = rends[i].sharedMaterial.color;}
        else if(i == 3) { color4 = rends[i].sharedMaterial.color;}
        else if(i == 4) { color5 = rends[i].sharedMaterial.color;}
        else if(i == 5) { color6 = rends[i].sharedMaterial.color;}
        else if(i == 6) { color7 = rends[i].sharedMaterial.color;}
        else if(i == 7) { color8 = rends[i].sharedMaterial.color;}
        else if(i == 8) { color9 = rends[i].sharedMaterial.color;}
        else if(i == 9) { color10 = rends[i].sharedMaterial.color;}
        else if (i == 10) { color11 = rends[i].sharedMaterial.color; }
        else if (i == 11) { color12 = rends[i].sharedMaterial.color; }
        else if (i == 12) { color13 = rends[i].sharedMaterial.color; }
        else if (i == 13) { color14 = rends[i].sharedMaterial.color; }
        else if (i == 14) { color15 = rends[i].sharedMaterial.color; }
        else if (i == 15) { color16 = rends[i].sharedMaterial.color; }
        else if (i == 16) { color17 = rends[i].sharedMaterial.color; }
        else if (i == 17) { color18 = rends[i].sharedMaterial.color; }
        else if (i == 18) { color19 = rends[i].sharedMaterial.color; }
        else if (i == 19) { color20 = rends[i].sharedMaterial.color; }
    }

    /// <summary>
    /// Colours go through a MaterialPropertyBlock on material index 0 of each renderer, so the
    /// shared ColorChangerMat is not altered here and parts can differ while sharing it.
    /// </summary>
    void ChangeColors()
    {
        totalColors = new List<Color>();
        totalColors.Clear();

        for (int i = 0; i < totalMats; i++) //Set Colors
        {
            MaterialPropertyBlock props = new MaterialPropertyBlock();
            // Reading the existing block first keeps any other properties already set on it.
            rends[i].GetPropertyBlock(props, 0);

            if (i == 0)
            {
                props.SetColor("_Color", color1);
                totalColors.Add(color1);
            }
            else if (i == 1){ props.SetColor("_Color", color2); totalColors.Add(color2);}
            else if (i == 2){ props.SetColor("_Color", color3); totalColors.Add(color3);}
            else if (i == 3){ props.SetColor("_Color", color4); totalColors.Add(color4);}
            else if (i == 4){ props.SetColor("_Color", color5); totalColors.Add(color5);}
            else if (i == 5){ props.SetColor("_Color", color6);  totalColors.Add(color6);}
            else if (i == 6){ props.SetColor("_Color", color7);  totalColors.Add(color7);}
            else if (i == 7){ props.SetColor("_Color", color8);  totalColors.Add(color8);}
            else if (i == 8){ props.SetColor("_Color", color9);  totalColors.Add(color9);}
            else if (i == 9){ props.SetColor("_Color", color10); totalColors.Add(color10);}
            else if (i == 10){ props.SetColor("_Color", color11); totalColors.Add(color11);}
            else if (i == 11){ props.SetColor("_Color", color12); totalColors.Add(color12);}
            else if (i == 12){ props.SetColor("_Color", color13); totalColors.Add(color13);}
            else if (i == 13){ props.SetColor("_Color", color14); totalColors.Add(color14);}
            else if (i == 14){ props.SetColor("_Color", color15); totalColors.Add(color15);}
            else if (i == 15){ props.SetColor("_Color", color16); totalColors.Add(color16);}
            else if (i == 16){ props.SetColor("_Color", color17); totalColors.Add(color17);}
            else if (i == 17){ props.SetColor("_Color", color18); totalColors.Add(color18);}
            else if (i == 18){ props.SetColor("_Color", color19); totalColors.Add(color19);}
            else if (i == 19){ props.SetColor("_Color", color20); totalColors.Add(color20);}

            rends[i].SetPropertyBlock(props, 0);
        }
    }

    /// <summary>
    /// Only direct children are affected: hiding touches just the "group" children, while unhiding
    /// clears the flags on every direct child.
    /// </summary>
    void HideYoKids()
    {
        if (hiddenChildren)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).name.Contains("group"))
                {
                    transform.GetChild(i).hideFlags = HideFlags.HideInHierarchy;
                }
            }
        } else
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).hideFlags = HideFlags.None;
            }
        }
    }

    /// <summary>
    /// Keeps colorChangeMat only when its name matches exactly; a null field stays null.
    /// </summary>
    void GetColorChangerMat()
    {
        if(colorChangeMat)
        {
            if(!colorChangeMat.name.Equals("ColorChangerMat"))
            {
                colorChangeMat = null;
            }
        }
    }
}
