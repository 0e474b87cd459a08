using UnityEngine;

/// <summary>
/// Runs in the editor too, so materials are swapped and recoloured while editing.
/// </summary>
[ExecuteInEditMode]
public class ColorChanger : MonoBehaviour
{
    [ColorSelect("totalVals", "objectColors", "objectTextures")]

    public int totalVals = 1;

    [HideInInspector] public bool valuesAssigned = false;

    [HideInInspector] public bool setColors = false;

    [HideInInspector] public Material colorChangeMat;

    [HideInInspector] public Color[] objectColors;

    [HideInInspector] public Texture[] objectTextures;

    private MeshRenderer rend;

    private Material[] sharedMaterialsCopy;

    private void OnEnable()
    {
        if (gameObject.activeInHierarchy)
        {
            ConvertMaterials();
        }
    }

    private void OnValidate()
    {
        if (gameObject.activeInHierarchy)
        {
            ConvertMaterials();
        }
    }

    public void ConvertMaterials()
    {
        if (GetComponent<MeshRenderer>())
        {
            rend = GetComponent<MeshRenderer>();
        }
        else
        {
            Debug.LogError("The" + gameObject.name + " has no Mesh Renderer. The ColorChanger script will not work on an object without a Mesh Renderer. Please remove this script from the GameObject.");
            return;
        }

        // The slot count follows the renderer's material count and overwrites any inspector value.
        totalVals = rend.sharedMaterials.Length;

        // The getter returns a copy of the array, so slots are changed here and assigned back
        // afterwards.
        sharedMaterialsCopy = rend.sharedMaterials;

        //Get the ColorChangerMat from the Project folder if it hasn't been assigned yet.
        if (!GetColorChangerMat())
        {
            setColors = false;
            Debug.LogError("The ColorChangeMat material could not be found in the project.");
            return;
        }
        else
        {
            setColors = true;
        }

        if (setColors)
        {
            // Original colours and textures are captured only once per slot, so later swaps don't
            // record ColorChangerMat's own values; a slot added later is captured on the next pass.
            if (!valuesAssigned || objectColors.Length != rend.sharedMaterials.Length)
            {
                //Get the current material color values and assign them to the objectColors array.
                objectColors = GetMaterialColor(rend.sharedMaterials);
                //Get the current material texture values and assign them to the objectTextures array.
                objectTextures = GetMaterialTexture(rend.sharedMaterials);

                valuesAssigned = true;
            }

            //Switch the shared materials with the ColorChangerMat material if it has not been switched already.
            for (int i = 0; i < rend.sharedMaterials.Length; i++)
            {
                // Materials are matched by name; a material with any other name is replaced.
                if (rend.sharedMaterials[i].name != "ColorChangerMat" && colorChangeMat)
                {
                    sharedMaterialsCopy[i] = colorChangeMat;
                }
            }
            rend.sharedMaterials = sharedMaterialsCopy;

            //Set the values as defined by the ColorSelect drawer in the inspector
            SetMaterialValues();
        }
    }

    Color[] GetMaterialColor(Material[] materials)
    {
        Color[] colors = new Color[materials.Length];

        for (int i = 0; i < materials.Length; i++)
        {
            colors[i] = valuesAssigned && i < objectColors.Length ? objectColors[i] : rend.sharedMaterials[i].color;
        }

        return colors;
    }

    Texture[] GetMaterialTexture(Material[] materials)
    {
        Texture[] textures = new Texture[materials.Length];

        for (int i = 0; i < materials.Length; i++)
        {
            textures[i] = valuesAssigned && i < objectTextures.Length ? objectTextures[i] : rend.sharedMaterials[i].mainTexture;
        }

        return textures;
    }

    /// <summary>
    /// Property blocks recolour each slot without editing the shared material, which the other
    /// objects using ColorChangerMat share.
    /// </summary>
    void SetMaterialValues()
    {
        for (int i = 0; i < rend.sharedMaterials.Length; i++)
        {
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            rend.GetPropertyBlock(propertyBlock, i);

            propertyBlock.Clear();

            propertyBlock.SetColor("_Color", objectColors[i]);
            // A null texture leaves _MainTex unset, so the material's default shows.
            if (objectTextures[i])
            {
                propertyBlock.SetTexture("_MainTex", objectTextures[i]);
            }

            rend.SetPropertyBlock(propertyBlock, i);
        }
    }

    bool GetColorChangerMat()
    {
        // An unassigned material counts as success; only a wrongly named one is rejected.
        if (colorChangeMat && colorChangeMat.name != "ColorChangerMat")
        {
            colorChangeMat = null;
            return false;
        }
        else
        {
            return true;
        }
    }
}
