/*
 * Places this object at a viewport position of a GUI camera and sizes it as a fraction of that
 * camera's pixel size. InitializeComponent picks the path: objects without a UIButton go through
 * ResizeMesh, which turns screen fractions into pixel sizes and hands them to MeshUtils, while
 * buttons go through ResizeButton, which rescales the transform with ScaleButtonToFitScreen. Both
 * paths store the camera and transform in fields that PutInFrontOfCamera and SetAngleZ later read,
 * so one of them must run first.
 */
using UnityEngine;

public class CEMeshGui : FlashReadyMonoBehaviour 
{
    [SerializeField]
    private Vector2 m_v2TextureScreenPercent;
    [SerializeField]
    private Vector3 m_viewportPosition;
    [SerializeField]
    private Camera m_guiCamera;
    private Transform m_transform;
    [SerializeField]
    protected AxisSizeFit m_eSizeFit;
    private UIButton m_button;

    /// <summary>
    /// When set, the texture's aspect ratio decides the axis that the fit does not drive.
    /// </summary>
    public bool m_keepRatio = true;
	
    public override void InitializeComponent()
    {
        m_button = GetComponent<UIButton>();
		
        if( m_button == null ) {
            ResizeMesh();
        }
        else {
            ResizeButton();
        }
    }

    void OnDestroy()
    {
        m_guiCamera = null;
        m_transform = null;
    }

    [ContextMenu( "ResizeMesh" )]
    public void ResizeMesh( Camera uiCamera = null )
    {
        // An explicit camera replaces the stored one; otherwise the stored camera, or Camera.main
        // as a last resort, is used.
        if( uiCamera != null ) {
            m_guiCamera = uiCamera;
        }

        if( m_guiCamera == null ) {
            m_guiCamera = Camera.main;
        }

        m_transform = transform;

        // For example, 0.5 by 0.2 on a 1920 by 1080 camera gives 960 by 216 pixels.
        float width = m_v2TextureScreenPercent.x * m_guiCamera.pixelWidth;
        float height = m_v2TextureScreenPercent.y * m_guiCamera.pixelHeight;

        Vector3 worldPosition = m_guiCamera.ViewportToWorldPoint( m_viewportPosition );
        // Overwrites the depth from ViewportToWorldPoint so the world z equals the serialized z.
        worldPosition.z = m_viewportPosition.z;
        m_transform.position = worldPosition;
		
        float ratio = 1.0f;

        if( m_eSizeFit != AxisSizeFit.None ) {
            if( m_eSizeFit == AxisSizeFit.X ) {
                if( m_keepRatio ) {
                    Texture texture = GetComponent<Renderer>().sharedMaterial.mainTexture;
                    // Height follows width: a 256 by 128 texture gives ratio 0.5, so a 960 wide
                    // mesh gets 480 high.
                    ratio = (texture.height * 1.0f) / texture.width;
                }
                MeshUtils.ResizeMeshToFitScreenSize( GetComponent<Renderer>(), width, width * ratio, m_guiCamera );
            }
            else if( m_eSizeFit == AxisSizeFit.Y ) {
                if( m_keepRatio ) {
                    Texture texture = GetComponent<Renderer>().sharedMaterial.mainTexture;
                    // Width follows height: the same 256 by 128 texture gives ratio 2, so 216 high
                    // becomes 432 wide.
                    ratio = (texture.width * 1.0f) / texture.height;
                }
                MeshUtils.ResizeMeshToFitScreenSize( GetComponent<Renderer>(), height * ratio, height, m_guiCamera );
            }
            else {
                if( m_keepRatio ) {
                    Texture texture = GetComponent<Renderer>().sharedMaterial.mainTexture;
                    // The shorter texture side keeps its screen size: a 128 by 256 texture sets
                    // height to twice the width, while a wider texture sets width from height.
                    if( texture.width < texture.height ) {
                        ratio = (texture.height * 1.0f) / texture.width;
                        height = width * ratio;
                    }
                    else {
                        ratio = (texture.width * 1.0f) / texture.height;
                        width = height * ratio;
                    }
                }
                MeshUtils.ResizeMeshToFitScreenSize( GetComponent<Renderer>(), width, height, m_guiCamera );
            }
        }
    }

    [ContextMenu( "ResizeButton" )]
    public void ResizeButton( Camera uiCamera = null )
    {
        if( uiCamera != null ) {
            m_guiCamera = uiCamera;
        }

        if( m_guiCamera == null ) {
            m_guiCamera = Camera.main;
        }

        m_transform = transform;

        Vector3 worldPosition = m_guiCamera.ViewportToWorldPoint( m_viewportPosition );
        worldPosition.z = m_viewportPosition.z;
        m_transform.position = worldPosition;

        // Buttons are rescaled only for a fit on both axes, using the UIButton's own width and
        // height found in InitializeComponent.
        if( m_eSizeFit != AxisSizeFit.None && m_eSizeFit != AxisSizeFit.X && m_eSizeFit != AxisSizeFit.Y ) {
            ScaleButtonToFitScreen( GetComponent<Renderer>(), m_button.width, m_button.height, m_guiCamera, true );
        }
    }

    public void PutInFrontOfCamera( Vector3 v3CameraPosition )
    {
        m_transform.position = m_guiCamera.ViewportToWorldPoint( m_viewportPosition );
    }

    /// <summary>
    /// Keeps the x and y Euler angles and replaces only the z rotation.
    /// </summary>
    public void SetAngleZ( float angle )
    {
        Vector3 angles = m_transform.eulerAngles;
        angles.z = angle;
        m_transform.eulerAngles = angles;
    }
    
    public static void ScaleButtonToFitScreen( Renderer renderer, float newWidth, float newHeight, Camera mainCamera, bool keepRatio = false )
    {
        Transform transform = renderer.transform;
        // Reset first so the new scale never compounds with an earlier one.
        transform.localScale = Vector3.one;
        float aspect = mainCamera.aspect;
        // Full visible size of an orthographic camera in world units: orthographic size 5 at a
        // 16:9 aspect gives about 17.8 by 10.
        Vector2 screenSize = new Vector2( mainCamera.orthographicSize * aspect, mainCamera.orthographicSize ) * 2.0f;
        Vector3 newScale = Vector3.one;

        if( keepRatio ) {
            if( screenSize.x < screenSize.y ) {
                // Both axes get one factor, so proportions hold: a 200 by 50 button is wider than
                // 50 times the aspect, so it gets 10 / 50 = 0.2. Z stays at one, and without
                // keepRatio the scale stays all ones.
                if( newWidth > newHeight * aspect ) {
                    newScale.x = screenSize.y / newHeight;
                    newScale.y = screenSize.y / newHeight;
                }
                else {
                    newScale.x = screenSize.x / newWidth;
                    newScale.y = screenSize.x / newWidth;
                }
            }
            else {
                if( newWidth > newHeight * aspect ) {
                    newScale.x = screenSize.y / newHeight;
                    newScale.y = screenSize.y / newHeight;
                }
                else {
                    newScale.x = screenSize.x / newWidth;
                    newScale.y = screenSize.x / newWidth;
                }
            }
        }

        transform.localScale = Utils.AbsVector( newScale );
    }
}
