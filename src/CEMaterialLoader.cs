/*
 * Loads a Material from Resources by path and assigns it either to the listed renderers or, when
 * none are listed, to the Renderer on the same object. When m_useQualityManager is set,
 * initialization takes the path from CEQualityManager's table for the current quality level and
 * applies it at once.
 */
using UnityEngine;

public class CEMaterialLoader : FlashReadyMonoBehaviour 
{
    public Renderer[] m_renderers = null;
    public int m_materialIdxToReplace = 0;
	public bool m_useQualityManager = false;
	public int m_qualityManagerShaderToLoad = 0;
    
    public override void InitializeComponent()
    {
		if( m_useQualityManager )
			{
			ApplyMaterialFromResources( Singleton<CEQualityManager>.Instance.m_shadersPerQuality[ m_qualityManagerShaderToLoad ].shaderNamePerQuality[ CEQualityManager.GetQualitySettings() ] );
			}
    }

    void OnDestroy()
    {
        if( m_renderers != null )
            {
            System.Array.Clear( m_renderers, 0, m_renderers.Length );
            m_renderers = null;
            }
    }

    // set material on all renderers of this gameObject
    public void ApplyMaterialFromResources( string path )
    {
        // No renderers set: use the renderer of this gameObject
        if( m_renderers == null || (m_renderers.Length == 0) )
            {
            Material material = Resources.Load<Material>( path );
            Renderer renderer = gameObject.GetComponent<Renderer>();
            if( renderer != null )
                {
                // Slot 0 uses sharedMaterial. Any other slot copies the sharedMaterials array,
                // replaces that entry and assigns the array back, because changing the returned
                // array alone has no effect. A slot past the end of the array throws.
                if( m_materialIdxToReplace != 0)
                    {
                    Material[] materials = renderer.sharedMaterials;
                    materials[ m_materialIdxToReplace ] = material;
                    renderer.sharedMaterials = materials;
                    }
                else
                    renderer.sharedMaterial = material;
                }
            return;
            }

        // Loaded once and shared by every renderer in the list.
        Material loadedMaterial = Resources.Load<Material>( path );

        for( int i = 0; i < m_renderers.Length; i++ )
            {
            if( m_materialIdxToReplace != 0 )
                {
                Material[] materials = m_renderers[ i ].sharedMaterials;
                materials[ m_materialIdxToReplace ] = loadedMaterial;
                m_renderers[ i ].sharedMaterials = materials;
                }
            else
                m_renderers[ i ].sharedMaterial = loadedMaterial;
            }
    }

    public void ApplyMaterialFromResources( string path, int firstRender, int lastRenderer )
    {
        if( m_renderers != null && (m_renderers.Length != 0) )
            {
            Material loadedMaterial = Resources.Load<Material>( path );
            // firstRender is included and lastRenderer excluded, so (path, 2, 5) changes renderers
            // 2, 3 and 4. With no listed renderers nothing changes, unlike the single-path
            // overload.
            for( int i = firstRender; i < lastRenderer; i++ )
                {
                if( m_materialIdxToReplace != 0 )
                    {
                    Material[] materials = m_renderers[ i ].sharedMaterials;
                    materials[ m_materialIdxToReplace ] = loadedMaterial;
                    m_renderers[ i ].sharedMaterials = materials;
                    }
                else
                    m_renderers[ i ].sharedMaterial = loadedMaterial;
                }
            }
    }
}
