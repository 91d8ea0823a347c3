/*
 * Reveals a sprite by painting on it. The sprite's texture is copied into a new texture whose
 * pixels all get one starting alpha, and dragging with the left mouse button raises pixel alpha to
 * 1 along the pointer's path. Update maps each pointer position into texture pixels using the
 * bounds SpriteSize stores, and FillCompoundPoints joins the previous and current positions with
 * brush marks. Every pixel raised to full alpha adds to a counter. Once that counter passes a set
 * share of all pixels, the BoxCollider2D is disabled and OnPaintingFinishedEvent fires.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class PaintingAlpha : MonoBehaviour
{
    public delegate void OnElementsFound();

    public event OnElementsFound OnPaintingFinishedEvent;

    /// <summary>
    /// Brush radius in texture pixels. It sets the size of the disc and outline marks and how far
    /// outside the texture a pointer may be and still paint.
    /// </summary>
    [SerializeField] [Range(1, 100)] private int _paintingRadius = 30;
    /// <summary>
    /// Share of all texture pixels that must reach full alpha to finish; with 0.4 on a 100x100
    /// texture, finishing needs more than 4000 painted pixels.
    /// </summary>
    [SerializeField] [Range(0.01f, 1f)] private float _alfaPercentForFinish = 0.4f;
    /// <summary>
    /// Alpha given to every pixel of the copied texture before painting starts.
    /// </summary>
    [SerializeField] [Range(0, 1f)] private float _startImageAlfa;

    public PaintingAlpha()
    {
    }

    public PaintingAlpha(int paintingRadius, float alphaPercentToFinish, float startImageAlpha)
    {
        _paintingRadius = paintingRadius;
        _alfaPercentForFinish = alphaPercentToFinish;
        _startImageAlfa = startImageAlpha;
    }

    private SpriteRenderer _spriteRenderer;
    private Texture2D _texture;

    private Vector2 _currentMouseClickPosition;
    /// <summary>
    /// Texture-space pointer position from the previous frame; (0,0) means no stroke is in
    /// progress, so FillCompoundPoints draws nothing from it.
    /// </summary>
    private Vector2 _previousMouseClickPosition;

    private Vector2 _size;

    private float _width;
    private float _height;
    
    /// <summary>
    /// World-space edges of the unrotated sprite, set by SpriteSize and used to scale pointer
    /// positions into pixels.
    /// </summary>
    private float _left;
    private float _right;
    private float _top;
    private float _bottom;

    private int _startX;
    private int _startY;
    private int _finishX;
    private int _finishY;

    /// <summary>
    /// Pixels raised to full alpha by painting, compared against _countPixels, which holds the
    /// texture's total pixel count.
    /// </summary>
    private int _currentCountPixels;
    private int _countPixels;

    private int _angle;


    // Use this for initialization
    private void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();

        CreateNewTexture();
        SpriteSize();
    }

    // Update is called once per frame
    private void Update()
    {
        // Painting runs only while the required Collider2D is enabled.
        if (GetComponent<Collider2D>().enabled)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Bounds are refreshed at each press, so a sprite moved between strokes still maps
                // correctly. On the press frame the previous and current positions match, so only
                // a single disc is drawn.
                SpriteSize();
                _previousMouseClickPosition = GetMousePositionOnTexture();
                ChangeTexture();
            }
            else if (Input.GetMouseButton(0))
            {
                // Carrying the last position forward links consecutive frames into one continuous
                // stroke.
                _previousMouseClickPosition = _currentMouseClickPosition;
                ChangeTexture();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // Resetting to the zero value stops FillCompoundPoints from joining the next press
                // to this stroke.
                _previousMouseClickPosition = new Vector2(0, 0);
            }
        }
    }

    private void CreateNewTexture()
    {
        // A writable copy is made so painting never edits the sprite's own texture; GetPixels
        // needs that source texture to be readable.
        var startSprite = _spriteRenderer.sprite;
        var startTexture = _spriteRenderer.sprite.texture;

        _texture = new Texture2D(startTexture.width, startTexture.height);

        _texture.SetPixels(startTexture.GetPixels());

        // Sprite.Create takes a normalized pivot, so the pixel pivot is divided by the texture
        // size; for example, pivot (128,64) on a 256x256 texture becomes (0.5,0.25).
        var visualCenter = new Vector2(startSprite.pivot.x / startTexture.width, startSprite.pivot.y / startTexture.height);

        _spriteRenderer.sprite = Sprite.Create(_texture, new Rect(Vector2.zero, new Vector2(startTexture.width, startTexture.height)), new Vector2(visualCenter.x, visualCenter.y));

        // Ends as width times height, for example 65536 for a 256x256 texture, the total that the
        // finish share is applied to.
        _countPixels = 0;
        for (var x = 0; x < _texture.width; x++)
        {
            for (var y = 0; y < _texture.height; y++)
            {
                var color = _texture.GetPixel(x, y);
                _texture.SetPixel(x, y, new Color(color.r, color.g, color.b, _startImageAlfa));
                _countPixels++;
            }
        }

        _texture.Apply();
    }

    private void SpriteSize()
    {
        // Edges come from pivot offsets converted to world units through pixelsPerUnit and
        // lossyScale. With position x at 0, pivot 50 on a 100-pixel-wide sprite, 100 pixels per
        // unit and scale 1, _left is -0.5 and _right is 0.5. Rotation is ignored here and is
        // undone on the pointer position instead.
        Sprite sprite = _spriteRenderer.sprite;

        _left = transform.position.x - sprite.pivot.x / sprite.pixelsPerUnit * transform.lossyScale.x;
        _right = transform.position.x + (sprite.rect.width - sprite.pivot.x) / sprite.pixelsPerUnit * transform.lossyScale.x;
        _top = transform.position.y + (sprite.rect.height - sprite.pivot.y) / sprite.pixelsPerUnit * transform.lossyScale.y;
        _bottom = transform.position.y - sprite.pivot.y / sprite.pixelsPerUnit * transform.lossyScale.y;
    }

    private Vector2 RotatePoint(Vector2 pointOfRotation, Vector2 pointPosition, float angle)
    {
        // Rotates pointPosition about pointOfRotation by angle degrees counterclockwise. The point
        // is shifted so the pivot sits at the origin, rotated with x' = x cos - y sin and y' = x
        // sin + y cos, then shifted back. Degrees become radians using 3.14 as pi.
        float localPointX = pointOfRotation.x;
        float localPointY = pointOfRotation.y;

        pointOfRotation = new Vector2(0, 0);
        pointPosition = new Vector2(pointPosition.x - localPointX, pointPosition.y - localPointY);

        var x = pointOfRotation.x + (pointPosition.x - pointOfRotation.x) * Mathf.Cos(angle * 3.14f / 180)
                + (pointOfRotation.y - pointPosition.y) * Mathf.Sin(angle * 3.14f / 180);
        var y = pointOfRotation.x + (pointPosition.x - pointOfRotation.x) * Mathf.Sin(angle * 3.14f / 180)
                + (pointPosition.y - pointOfRotation.y) * Mathf.Cos(angle * 3.14f / 180);


        x += localPointX;
        y += localPointY;

        return new Vector2(x, y);
    }

    /// <summary>
    /// Sets every pixel to full alpha at once; it does not update _currentCountPixels, so it never
    /// triggers the finish event.
    /// </summary>
    public void FillAllTexture()
    {
        for (var x = 0; x < _texture.width; x++)
        {
            for (var y = 0; y < _texture.height; y++)
            {
                var color = _texture.GetPixel(x, y);
                if (color.a < 1)
                {
                    _texture.SetPixel(x, y, new Color(color.r, color.g, color.b, 1f));
                }
            }
        }

        _texture.Apply();
    }

    private Vector2 GetMousePositionOnTexture()
    {
        Vector3 posOfMouse = Input.mousePosition;
        // Rotating by the negative of the object's z angle about its position undoes the object's
        // rotation, so the unrotated bounds from SpriteSize apply.
        Vector2 posInWorld = RotatePoint(transform.position, Camera.main.ScreenToWorldPoint(posOfMouse), -transform.eulerAngles.z);
        // Maps world x from the range _left to _right onto 0 to width, then subtracts 1; with
        // width 100, _left -0.5 and _right 0.5, world x 0 gives 49.
        int newX = Mathf.RoundToInt(_texture.width / (_right - _left) * (posInWorld.x - _left)) - 1;
        int newY = Mathf.RoundToInt(_texture.height / (_top - _bottom) * (posInWorld.y - _bottom)) - 1;
        return new Vector2(newX, newY);
    }

    private void ChangeTexture()
    {
        _currentMouseClickPosition = GetMousePositionOnTexture();

        // Positions up to one brush radius outside the texture are still accepted, since part of
        // the brush can land on the texture.
        if (_currentMouseClickPosition.x < 0 - _paintingRadius)
        {
            return;
        }

        if (_currentMouseClickPosition.y < 0 - _paintingRadius)
        {
            return;
        }

        if (_currentMouseClickPosition.x > _texture.width + _paintingRadius)
        {
            return;
        }

        if (_currentMouseClickPosition.y > _texture.height + _paintingRadius)
        {
            return;
        }

        FillCompoundPoints(_previousMouseClickPosition, new Vector2(_currentMouseClickPosition.x, _currentMouseClickPosition.y));
    }

    private void DrawPointOutline(Vector2 point, int radius)
    {
        var radiusX = 0;
        var radiusY = radius;
        var delta = 1 - 2 * radius;
        var error = 0;

        while (radiusY >= 0)
        {
            int minusX = (int) point.x - radiusX;
            int plusX = (int) point.x + radiusX;

            int minusY = (int) point.y - radiusY;
            int plusY = (int) point.y + radiusY;

            if (_texture.GetPixel(plusX, plusY).a < 1 && plusX < _texture.width && plusY < _texture.height && plusX >= 0 && plusY >= 0)
            {
                Color currentPixel = _texture.GetPixel(plusX, plusY);
                Color newColor = new Color(currentPixel.r, currentPixel.g, currentPixel.b, 1f);
                _texture.SetPixel(plusX, plusY, newColor);
                _currentCountPixels++;
            }

            if (_texture.GetPixel(plusX, minusY).a < 1 && plusX < _texture.width && minusY < _texture.height && plusX >= 0 && minusY >= 0)
            {
                Color currentPixel = _texture.GetPixel(plusX, minusY);
                Color newColor = new Color(currentPixel.r, currentPixel.g, currentPixel.b, 1f);
                _texture.SetPixel(plusX, minusY, newColor);
                _currentCountPixels++;
            }

            if (_texture.GetPixel(minusX, plusY).a < 1 && minusX < _texture.width && plusY < _texture.height && minusX >= 0 && plusY >= 0)
            {
                Color currentPixel = _texture.GetPixel(minusX, plusY);
                Color newColor = new Color(currentPixel.r, currentPixel.g, currentPixel.b, 1f);
                _texture.SetPixel(minusX, plusY, newColor);
                _currentCountPixels++;
            }

            if (_texture.GetPixel(minusX, minusY).a < 1 && minusX < _texture.width && minusY < _texture.height && minusX >= 0 && minusY >= 0)
            {
                Color currentPixel = _texture.GetPixel(minusX, minusY);
                Color newColor = new Color(currentPixel.r, currentPixel.g, currentPixel.b, 1f);
                _texture.SetPixel(minusX, minusY, newColor);
                _currentCountPixels++;
            }

            // Compares the error of the candidate pixels against the ideal circle to choose
            // between stepping x, stepping y or both.
            error = 2 * (delta + radiusY) - 1;

            if (delta < 0 && error <= 0)
            {
                radiusX++;
                delta += 2 * radiusX + 1;
                continue;
            }

            error = 2 * (delta - radiusX) - 1;

            if (delta > 0 && error > 0)
            {
                radiusY--;
                delta += 1 - 2 * radiusY;
                continue;
            }

            radiusX++;
            delta += 2 * (radiusX - radiusY);
            radiusY--;
        }
    }

    private void DrawPoint(Vector2 point, int radius)
    {
        // Fills a disc by scanning the square around the point and keeping offsets where dx²/r² +
        // dy²/r² <= 1. The upper bounds are exclusive, so for point (10,10) and radius 2, x runs
        // from 8 to 11. Rows and columns outside the texture are skipped, and only pixels below
        // full alpha are raised and counted.
        float amX = radius * 1f;
        float amY = radius * 1f;
        for (var curX = (int) point.x - radius; curX < point.x + radius; curX++)
        {
            if ((curX > _texture.width - 1) || (curX < 0))
            {
                continue;
            }

            for (var curY = (int) point.y - radius; curY < point.y + radius; curY++)
            {
                if ((curY > _texture.height - 1) || (curY < 0))
                {
                    continue;
                }

                if (((curX - point.x) * (curX - point.x) / (amX * amX)) + ((curY - point.y) * (curY - point.y) / (amY * amY)) <= 1)
                {
                    Color currentPixel = _texture.GetPixel(curX, curY);
                    if (currentPixel.a < 1)
                    {
                        Color newColor = new Color(currentPixel.r, currentPixel.g, currentPixel.b, 1f);
                        _texture.SetPixel(curX, curY, newColor);
                        _currentCountPixels++;
                    }
                }
            }
        }

        // Uploads the changes at once so each disc shows on screen.
        _texture.Apply();
    }


    private void FillCompoundPoints(Vector2 from, Vector2 to)
    {
        // A zero start means no stroke is in progress; a stroke that really begins at pixel (0,0)
        // is skipped as well.
        if (from == new Vector2(0, 0))
        {
            return;
        }

        // Bresenham line setup: dx and dy are the distances, sx and sy are the step directions,
        // and err is the running error.
        int dx = (int) Mathf.Abs(to.x - from.x);
        int dy = (int) Mathf.Abs(to.y - from.y);
        int sx = from.x < to.x ? 1 : -1;
        int sy = from.y < to.y ? 1 : -1;
        int err = dx - dy;

        // A full disc marks the start of the line; every later step gets only a circle outline.
        DrawPoint(from, _paintingRadius);

        if (from == to)
        {
            return;
        }
        while ((sx > 0 ? from.x <= to.x : from.x > to.x) || (sy > 0 ? from.y <= to.y : from.y > to.y))
        {
            // Checked before each step; with 65536 pixels and a share of 0.4, painting finishes
            // once 26215 pixels are counted.
            if (_currentCountPixels > _countPixels * _alfaPercentForFinish)
            {
                var boxCollider = GetComponent<BoxCollider2D>();
                if (boxCollider)
                {
                    boxCollider.enabled = false;
                }

                if (OnPaintingFinishedEvent != null)
                {
                    OnPaintingFinishedEvent();
                }

                _texture.Apply();
                return;
            }

            DrawPointOutline(from, _paintingRadius);
            
            // A step moves x by sx when e2 > -dy; when e2 < dx instead, it moves y by sy and adds
            // dx to err.
            var e2 = err * 2;
            if (e2 > -dy)
            {
                err -= dy;
                from.x += sx;
                continue;
            }

            if (e2 >= dx)
            {
                continue;
            }

            err += dx;
            from.y += sy;
        }

        _texture.Apply();
    }
}
