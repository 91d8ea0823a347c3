/*
 * A findable forest item that can be re-skinned as different item types. InitItemObject records
 * its starting parent, local position, sorting data, collider and Transform, and must run before
 * InitTypeItem or ResetTypeItem use them. InitTypeItem takes the sprite, scale and collider radius
 * for an ItemsToFind value from the NewForestFindController and puts the item back at its start.
 * ResetTypeItem blanks the item, and berry types play a falling sound on entering a fallinTrigger.
 */
using DG.Tweening;
using UnityEngine;
using Object = System.Object;
using Random = UnityEngine.Random;

public class ForestFindItem: MonoBehaviour
{
    [SerializeField] private NewForestFindController _mainController;

    public SpriteRenderer spriteRenderer { get; private set; }

    public ItemsToFind TypeOfItem { get; private set; }

    private Transform _startParent;
    private Vector3 _startLocalPosition;
    private string _startLayerName;
    private int _startSortingOrder;

    private CircleCollider2D _collider;
    public Transform Transform { get; set; }

    public void InitItemObject()
    {
        _startParent = transform.parent;
        _startLocalPosition = transform.localPosition;
        spriteRenderer = GetComponent<SpriteRenderer>();
        _startLayerName = spriteRenderer.sortingLayerName;
        _startSortingOrder = spriteRenderer.sortingOrder;
        _collider = GetComponent<CircleCollider2D>();
        Transform = GetComponent<Transform>();
    }

    public void InitTypeItem(ItemsToFind type, bool isColliderEnabled =false)
    {
        // Scale is set while the item has no parent. SetParent keeps the world transform by
        // default, so the GetItemScale value holds in world space after reparenting.
        transform.SetParent(null);
        TypeOfItem = type;
        name = type.ToString();
        spriteRenderer.sprite = _mainController.GetItemSprite(type);
        transform.localScale = _mainController.GetItemScale(type);
        _collider.radius = _mainController.GetItemColliderRadius(type);
        transform.SetParent(_startParent);
        transform.localPosition = _startLocalPosition;
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-30, 30)));
        // Off by default; Bush switches it on when the item falls.
        _collider.enabled = isColliderEnabled;
    }

    public void ResetTypeItem()
    {
        // The name "empty" marks an unused item.
        name = "empty";
        spriteRenderer.sprite = null;
        transform.SetParent(_startParent);
        transform.localPosition = _startLocalPosition;
        spriteRenderer.sortingOrder = _startSortingOrder;
        _collider.enabled = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only these berry types play the sound; every other type ignores triggers here.
        if (TypeOfItem == ItemsToFind.FOREST_BLACKBERRY || TypeOfItem == ItemsToFind.FOREST_BLUEBERRIES || TypeOfItem == ItemsToFind.FOREST_CHAMAEMORUS || TypeOfItem == ItemsToFind.FOREST_RUBUS || TypeOfItem == ItemsToFind.FOREST_CRATAEGUS ||
            TypeOfItem == ItemsToFind.FOREST_HIPPOPHAE || TypeOfItem == ItemsToFind.FOREST_RASPBERRY || TypeOfItem == ItemsToFind.FOREST_RIBES) {
            if (collision.name.Contains("fallinTrigger"))
            {
                AudioPlayer.Instance.Play("berry_falling");
            }
        }
    }
}
