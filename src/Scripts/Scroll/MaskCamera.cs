/*
 * Runs a scratch-to-clean effect while the cooking controller's startCleaning flag is set. Holding
 * the mouse on the background collider inside the dust sprite's bounds records a hole position on
 * a 100×75 grid. After this camera renders, the eraser material is drawn at that spot and the grid
 * is read back; once at least 30% of its pixels have non-zero alpha, the dust fades out over one
 * second. When the fade ends, cleaning is switched off, the collider is disabled and
 * OnStopCleaning fires, which Start wires to the controller's MoveMenuToTable.
 */
using System;
using UnityEngine;

public class MaskCamera : MonoBehaviour {
    public static  MaskCamera Instance;

    public GameObject _dust;
    public Material _eraserMaterial;
    public Collider2D _backgroundCollider;

    #region Custom Events
    public delegate void StopCleaning();
    public event StopCleaning OnStopCleaning;
    #endregion Custom Events

    private int _width = 100;
    private int _height = 75;
    
    private float _percentToShow = 0.3f;
    private float _showingTime = 1.0f;
    private float _scale = 5.5f;
    

    /// <summary>
    /// Grid coordinates of the hole to draw after the next render; null means there is nothing to
    /// draw.
    /// </summary>
    private Nullable<Vector2> _newHolePosition = null;
    private Rect _screenRect;

    private bool _imageShown;
    private bool _imageShowing;

    private bool _clearGl;
    private float _curTime = 0.0f;

    private void Awake() {
        Instance = this;
    }

    void Start() {
        _dust.transform.localScale = Vector3.one;

        // World-space rectangle of the dust renderer, measured after its scale is reset to one;
        // mouse positions are mapped into it.
        var _bounds = _dust.GetComponent<Renderer>().bounds;
        _screenRect.x = _bounds.min.x;
        _screenRect.y = _dust.GetComponent<Renderer>().bounds.min.y;
        _screenRect.width = _dust.GetComponent<Renderer>().bounds.size.x;
        _screenRect.height = _dust.GetComponent<Renderer>().bounds.size.y;

        _dust.GetComponent<Renderer>().material.SetFloat("_Alpha", 1.0f);

        OnStopCleaning += VelbeLia.Controllers.CookingPizzaController.Instance.MoveMenuToTable;


        _imageShowing = false;
        _imageShown = false;

        _imageShowing = false;
        _imageShown = false;
        _clearGl = true;
        _newHolePosition = null;
        _dust.SetActive(true);       
    }
    
    /// <summary>
    /// The hole is cleared at the start of every frame, so a hole is drawn only for frames in which
    /// the button is held.
    /// </summary>
    void Update() {
        if(VelbeLia.Controllers.CookingPizzaController.Instance.startCleaning) {
            _newHolePosition = null;

            if(!_imageShowing && !_imageShown) {
                Collider2D hitCollider  = 
                    Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                if (Input.GetMouseButton(0) &&  hitCollider == _backgroundCollider) {
                    Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    Rect curScreenRect = _screenRect;

                    if(curScreenRect.Contains(mousePos)) {
                        // Maps the world point into the grid: with xMin 0 and width 10, x 2.5
                        // gives 100·2.5/10 = 25.
                        _newHolePosition = 
                            new Vector2((_width * (mousePos.x - curScreenRect.xMin)) / curScreenRect.width, 
                                        (_height * (mousePos.y - curScreenRect.yMin)) / curScreenRect.height);
                    }
                }
            } else if(_imageShowing) {
                _curTime += Time.deltaTime;
                // The fade starts at alpha 0.5, not at the 1.0 set in Start, and reaches 0 at one
                // second.
                _dust.GetComponent<Renderer>().material.SetFloat("_Alpha", 
                                                                 Mathf.Lerp(0.5f, 0f, _curTime / _showingTime));               

                if(_curTime >= _showingTime) {
                    _imageShowing = false;
                    _imageShown = true;
                    VelbeLia.Controllers.CookingPizzaController.Instance.startCleaning = false;
                    _backgroundCollider.enabled = false;
                    if(OnStopCleaning != null)
                        OnStopCleaning();
                }
            }
        }
    }

    /// <summary>
    /// Fraction of the 100×75 grid whose alpha is non-zero, so 2250 of 7500 pixels gives 0.3.
    /// </summary>
    private float CleaningPercent(Texture2D texture) {
        int cleanNum = 0;
        for(int i = 0; i < _width; i++) {
            for(int j = 0; j < _height; j++) {
                if(texture.GetPixel(i, j).a != 0f) {
                    cleanNum++;
                }
            }
        }

        return (float)cleanNum / (_width * _height);
    }

    /// <summary>
    /// Draws the eraser as a quad in the 0..1 orthographic space, centred on the hole and sized as
    /// the eraser texture divided by 5.5, relative to the grid. A 55-pixel-wide texture gives 10
    /// grid units, so a hole at x 25 spans 0.2 to 0.3. The lower-left 100×75 pixels of the current
    /// render target are then read into a new texture, which the caller must destroy.
    /// </summary>
    private Texture2D CutHole(Vector2 imageSize, Vector2 imageLocalPosition) {
        Rect textureUV = new Rect(0f, 0f, 1f, 1f);
        Rect pixelUV;

        pixelUV = new Rect(
        (imageLocalPosition.x - (0.5f * (_eraserMaterial.mainTexture.width/_scale))) / imageSize.x, 
        (imageLocalPosition.y - (0.5f * (_eraserMaterial.mainTexture.height/_scale))) / imageSize.y, 
         _eraserMaterial.mainTexture.width/(imageSize.x * _scale), 
         _eraserMaterial.mainTexture.height/(imageSize.y * _scale));
        
        GL.PushMatrix();
        GL.LoadOrtho();
        
        for (int i = 0; i < _eraserMaterial.passCount; ++i) {
            _eraserMaterial.SetPass(i);
            GL.Begin(GL.QUADS);
		
            GL.Color(Color.red);
		
            GL.TexCoord2( textureUV.xMin, textureUV.yMax );
            GL.Vertex3( pixelUV.xMin, pixelUV.yMax, 0.0f);
		
            GL.TexCoord2( textureUV.xMax, textureUV.yMax );
            GL.Vertex3( pixelUV.xMax, pixelUV.yMax, 0.0f);
		
            GL.TexCoord2( textureUV.xMax, textureUV.yMin );
            GL.Vertex3( pixelUV.xMax, pixelUV.yMin, 0.0f);
		
            GL.TexCoord2( textureUV.xMin, textureUV.yMin );
            GL.Vertex3( pixelUV.xMin, pixelUV.yMin, 0.0f);			
            
            GL.End();
        }

        GL.PopMatrix();

        Texture2D res = new Texture2D(_width, _height);
        res.ReadPixels(new Rect(0f, 0f, _width, _height), 0, 0);
        res.Apply(false);
        res.Compress(false);
        RenderTexture.active = null;

        return res;
    }

    public void ShowImage() {
        _imageShowing = true;
        _imageShown = false;
        _curTime = 0.0f;
    }

    /// <summary>
    /// Runs after the camera renders, so the quad and the readback use this camera's output. The
    /// target is cleared to transparent once, on the first such call.
    /// </summary>
    public void OnPostRender() {
        if(!_imageShown && !_imageShowing) {
            if(_clearGl) {
                _clearGl = false;
                GL.Clear(false, true, new Color(0f, 0f, 0f, 0f));
            }
            if(_newHolePosition != null) {
                Texture2D _tempTexture = CutHole(new Vector2(_width, _height), (Vector2)_newHolePosition);
                 
                if(CleaningPercent(_tempTexture) >= _percentToShow)
                    ShowImage();

                Destroy(_tempTexture);
            
            }
        }
    }
}
