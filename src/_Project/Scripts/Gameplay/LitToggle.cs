/*
 * Switches level entity prefabs between lit and unlit shaders. UpdatePrefabs copies this
 * instance's settings into static fields, reshades the display renderers of each factory prefab
 * and toggles the child lights. The static Reshade can then be called for any entity and uses
 * whatever settings were last copied. Sprite renderers get the sprite shader, other renderers get
 * the mesh shader, and each material is set to a fixed model-space normal facing -z.
 */
using UnityEngine;

public class LitToggle : MonoBehaviour
{
    public LevelEntityFactory levelEntityFactory;

    public bool isLit;

    public string spriteShaderName = "Sprites/Default";

    public string litShaderName = "Spine/Sprite/Pixel Lit";

    public string unlitShaderName = "Spine/Sprite/Unlit";

    /// <summary>
    /// Lit by default until UpdatePrefabs copies the instance setting.
    /// </summary>
    private static bool s_isLit = true;

    private static string s_unlitShaderName = "Spine/Sprite/Unlit";

    private static string s_spriteShaderName = "Sprites/Default";

    public static void Reshade(LevelEntity entity)
    {
        GameObject display = entity.display;

        if (display == null)
        {
            return;
        }

        Renderer[] renderers = display.GetComponents<Renderer>();

        foreach (var renderer in renderers)
        {
            Reshade(renderer);
        }

        renderers = display.GetComponentsInChildren<Renderer>();

        foreach (var renderer in renderers)
        {
            Reshade(renderer);
        }
    }

    private static void Reshade(Renderer renderer)
    {
        // Editing sharedMaterials changes the material assets themselves, so every renderer
        // sharing them is affected.
        Material[] materials = renderer.sharedMaterials;

        Shader shader = Shader.Find(s_isLit ? "Spine/Sprite/Pixel Lit" : s_unlitShaderName);
        Shader spriteShader = Shader.Find(s_isLit ? "Sprite (Pixel Lit)" : s_spriteShaderName);

        foreach (var material in materials)
        {
            // This is an exact type check, so a subclass of SpriteRenderer would get the mesh
            // shader.
            material.shader = renderer.GetType() == typeof(SpriteRenderer) ? spriteShader : shader;

            material.DisableKeyword("_FIXED_NORMALS_VIEWSPACE");
            material.DisableKeyword("_FIXED_NORMALS_VIEWSPACE_BACKFACE");
            material.DisableKeyword("_FIXED_NORMALS_MODELSPACE_BACKFACE");
            material.EnableKeyword("_FIXED_NORMALS_MODELSPACE");
            // The normal (0,0,-1) points toward a camera looking down +z, lighting flat sprites
            // from the front.
            material.SetVector("_FixedNormal", new Vector4(0f, 0f, -1f, 1f));
        }
        renderer.materials = materials;
    }

    public void UpdatePrefabs()
    {
        s_isLit = isLit;
        s_unlitShaderName = unlitShaderName;
        s_spriteShaderName = spriteShaderName;

        foreach (var prefab in levelEntityFactory.entityPrefabs)
        {
            LevelEntity entity = prefab.GetComponent<LevelEntity>();
            GameObject display = entity.display;

            if (display == null)
            {
                continue;
            }

            Reshade(entity);
        }

        var lights = transform.GetComponentsInChildren<Light>();
        foreach(Light light in lights)
        {
            // Lights under this object follow the same lit flag.
            light.enabled = isLit;
        }
    }
}
