/*
 * Runs a character-customisation screen. Start loads hair meshes and player and kart textures from
 * Resources folders. It then restores a saved look from PlayerPrefs when all nine keys exist, and
 * finds each array index by matching the renderer's current asset. After that, Update applies the
 * Cycle-chosen indices, slider colours and kart rotation every frame, so the sliders and indices
 * are the source of truth. SaveDefaultCharacter writes the current asset names and colours back to
 * the keys Start reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class RacerPreferences : MonoBehaviour
{
    /// <summary>
    /// Filled by Resources.LoadAll in Start and read by index. Each array must be non-empty,
    /// because Update indexes all three every frame.
    /// </summary>
    public Mesh[] hairModels;
    public Texture[] playerTextures;
    public Texture[] kartTextures;

    public MeshFilter hairStyle;
    public SkinnedMeshRenderer playerCharacter;
    public SkinnedMeshRenderer playerKart;
    public MeshRenderer playerHair;
    public Transform kartRotator;

    /// <summary>
    /// Indices into the arrays above. Cycle moves them and wraps them, and Update applies them.
    /// </summary>
    public int activeHair = 0;
    public int activePlayerText = 0;
    public int activeKartText = 0;

    /// <summary>
    /// Each slider's value is copied into the float of matching name without the trailing "s" every
    /// frame: hrs into hr, krs into kr, and so on.
    /// </summary>
    public Slider hrs;
    public Slider krs;

    public Slider hgs;
    public Slider kgs;

    public Slider hbs;
    public Slider kbs;

    public Slider rotationSlider;

    /// <summary>
    /// Hair and kart RGB channels, rebuilt from the sliders each frame and written to PlayerPrefs
    /// by SaveDefaultCharacter.
    /// </summary>
    public float hr;
    public float kr;

    public float hg;
    public float kg;

    public float hb;
    public float kb;

    public Color activeHairColor;
    public Color activeKartColor;
    // Start is called before the first frame update
    void Start()
    {
        // Texture2D results fit the Texture[] fields because arrays of a derived type convert to
        // arrays of its base type.
        hairModels = Resources.LoadAll<Mesh>("Hair Models");
        playerTextures = Resources.LoadAll<Texture2D>("Player Textures");
        kartTextures = Resources.LoadAll<Texture2D>("Kart Textures");

        if (CheckCharacterSave())
        {
            // Saved assets are reloaded by name from the same folders LoadAll used, so the saved
            // names must match the files there.
            hairStyle.mesh = (Mesh)Resources.Load("Hair Models/" + PlayerPrefs.GetString("HairStyle"));
            hr = PlayerPrefs.GetFloat("HairColorR");
            hg = PlayerPrefs.GetFloat("HairColorG");
            hb = PlayerPrefs.GetFloat("HairColorB");

            // Accessing .material gives the renderer its own material instance. The later
            // sharedMaterial reads then see this restored texture.
            playerCharacter.material.mainTexture = (Texture2D)Resources.Load("Player Textures/" + PlayerPrefs.GetString("PlayerTexture"));
            playerKart.material.mainTexture = (Texture2D)Resources.Load("Kart Textures/" + PlayerPrefs.GetString("KartTexture"));
            string kartPaint = PlayerPrefs.GetString("KartTexture");
            kr = PlayerPrefs.GetFloat("KartColorR");
            kg = PlayerPrefs.GetFloat("KartColorG");
            kb = PlayerPrefs.GetFloat("KartColorB");

            if (playerHair)
                playerHair.material.color = new Color(hr, hg, hb);

            if (playerKart)
            {
                // Only material slots 0 and 3 are tinted, so the kart renderer needs at least four
                // materials.
                playerKart.materials[0].color = new Color(kr, kg, kb);
                playerKart.materials[3].color = new Color(kr, kg, kb);
            }
        }

        // If no loaded texture matches, the index stays at its previous value, 0 by default.
        // Update will then swap in the first texture.
        for (int i = 0; i < playerTextures.Length; i++)
        {
            if (playerCharacter.sharedMaterial.mainTexture == playerTextures[i])
                activePlayerText = i;
        }

        for (int i = 0; i < kartTextures.Length; i++)
        {
            if (playerKart.sharedMaterial.mainTexture == kartTextures[i])
                activeKartText = i;
        }

        for (int i = 0; i < hairModels.Length; i++)
        {
            if (hairStyle.sharedMesh == hairModels[i])
                activeHair = i;
        }

        // Sliders are seeded from the current colours. Otherwise Update would overwrite the loaded
        // colours with the sliders' starting values. The kart reads use material, which is slot 0.
        hrs.value = playerHair.material.color.r;
        hgs.value = playerHair.material.color.g;
        hbs.value = playerHair.material.color.b;
        krs.value = playerKart.material.color.r;
        kgs.value = playerKart.material.color.g;
        kbs.value = playerKart.material.color.b;

        // The preview starts at Y = 180 degrees, because Update copies this slider into the kart's
        // Y rotation.
        rotationSlider.value = 180f;
    }

    // Update is called once per frame
    void Update()
    {
        // Reassigned every frame, so a change made by Cycle shows on the next frame.
        playerCharacter.material.mainTexture = playerTextures[activePlayerText];
        playerKart.material.mainTexture = kartTextures[activeKartText];
        hairStyle.mesh = hairModels[activeHair];
        hr = hrs.value;
        hg = hgs.value;
        hb = hbs.value;
        kr = krs.value;
        kg = kgs.value;
        kb = kbs.value;
        // Only the Y angle follows the slider. The X and Z angles are kept as they are.
        kartRotator.transform.localEulerAngles = new Vector3(kartRotator.transform.localEulerAngles.x, rotationSlider.value, kartRotator.transform.localEulerAngles.z);
        playerHair.material.color = new Color(hr, hg, hb);
        playerKart.materials[0].color = new Color(kr, kg, kb);
        playerKart.materials[3].color = new Color(kr, kg, kb);
    }

    /// <summary>
    /// Values outside 0 to 5 are ignored. Each step wraps around: with 4 textures, going left from
    /// 0 gives 3, and going right from 3 gives 0.
    /// </summary>
    public void Cycle(int LR)
    {
        if (LR == 0) // Player texture left
        {
            activePlayerText--;
            if (activePlayerText < 0)
                activePlayerText = playerTextures.Length - 1;
        }

        else if (LR == 1) // Player texture right
        {
            activePlayerText++;
            if (activePlayerText >= playerTextures.Length)
                activePlayerText = 0;
        }

        else if (LR == 2) // Hair model left
        {
            activeHair--;
            if (activeHair < 0)
                activeHair = hairModels.Length - 1;
        }

        else if (LR == 3) // Hair model right
        {
            activeHair++;
            if (activeHair >= hairModels.Length)
                activeHair = 0;
        }

        else if (LR == 4) // Kart texture left
        {
            activeKartText--;
            if (activeKartText < 0)
                activeKartText = kartTextures.Length - 1;
        }

        else if (LR == 5) // Kart texture right
        {
            activeKartText++;
            if (activeKartText >= kartTextures.Length)
                activeKartText = 0;
        }
    }

    /// <summary>
    /// A partial save counts as no save, so Start restores only when all nine keys exist.
    /// </summary>
    public bool CheckCharacterSave()
    {
        string[] checkthesePrefs = { "HairStyle", "HairColorR", "HairColorG", "HairColorB", "PlayerTexture", "KartTexture", "KartColorR", "KartColorG", "KartColorB" };

        foreach (string s in checkthesePrefs)
            if (!PlayerPrefs.HasKey(s))
                return false;

        return true;
    }

    public void SaveDefaultCharacter()
    {
        // Shared asset names are stored. Start loads them back with Resources.Load, so they must
        // equal the file names in the matching folders.
        string hairStyleName = hairStyle.sharedMesh.name;
        string PlayerTextureName = playerCharacter.sharedMaterial.mainTexture.name;
        string KartTextureName = playerKart.sharedMaterial.mainTexture.name;

        PlayerPrefs.SetString("HairStyle", hairStyleName);
        // The colour values are the slider values copied by the most recent Update.
        PlayerPrefs.SetFloat("HairColorR", hr);
        PlayerPrefs.SetFloat("HairColorG", hg);
        PlayerPrefs.SetFloat("HairColorB", hb);

        PlayerPrefs.SetString("PlayerTexture", PlayerTextureName);
        PlayerPrefs.SetString("KartTexture", KartTextureName);

        PlayerPrefs.SetFloat("KartColorR", kr);
        PlayerPrefs.SetFloat("KartColorG", kg);
        PlayerPrefs.SetFloat("KartColorB", kb);
    }
}
