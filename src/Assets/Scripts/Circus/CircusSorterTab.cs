/*
 * Builds one entry per Info value by cloning a template under a grid, then moves a highlight
 * outline between entries with DOTween and slides the tab in and out. The constructor needs the
 * children Grid_Food, Item_Prefab and Image_Outline, and each clone needs FoodIcon and Text
 * children. currentIndex is set by each outline move and read by GetCurrentInfo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class CircusSorterTab
{
	public class Item
	{
		/// <summary>
		/// A plain value pair; being a struct, it is copied on assignment, so each Item holds its
		/// own copy.
		/// </summary>
		public struct Info
		{
			public Info(string name, Sprite icon) {
				this.name = name;
				this.icon = icon;
			}

			public string name { get; set; }
			public Sprite icon { get; set; }
		}

		private Text _text;
		private Image _iconImage;
		private Image _backgroundImage;

		private Info _info;

		public Item(RectTransform transform, Info info) {
			this.transform = transform;

			_backgroundImage = transform.GetComponent<Image>();

			_iconImage = transform.Find("FoodIcon").GetComponent<Image>();
			_text = transform.Find("Text").GetComponent<Text>();

			// Assigned only after the component lookups, because the info setter writes to both
			// the label and the icon image.
			this.info = info;
		}

		public RectTransform transform { get; private set; }
		public Info info {
			get { return _info; }
			set {
				_info = value;
				_text.text = info.name;
				_iconImage.sprite = info.icon;
			}
		}

		public string name {
			get { return info.name; }
			set {
				// Writes through the _info field because Info is a struct; assigning through the
				// info property would change only a returned copy.
				_info.name = value;
				_text.text = info.name;
			}
		}
		
		public Sprite icon {
			get { return info.icon; }
			set {
				_info.icon = value;
				_iconImage.sprite = info.icon;
			}
		}

		public Sprite background {
			get {
				return _backgroundImage.sprite;
			}

			set {
				_backgroundImage.sprite = value;
			}
		}
	}
	
	public CircusSorterTab(RectTransform transform, List<Item.Info> itemsInfo) {
		this.transform = transform;

		grid = transform.Find("Grid_Food").GetComponent<GridLayoutGroup>();
		itemPrefab = grid.transform.Find("Item_Prefab").GetComponent<RectTransform>();
		outlineTransform = grid.transform.Find("Image_Outline").GetComponent<RectTransform>();
		
		items = new List<Item>();
		currentIndex = 0;
		
		int length = itemsInfo.Count;
		for (int i = 0; i < length; ++i) {
			Item.Info info = itemsInfo[i];
			
			// Clones are made while the template is still active, so they start active; the
			// template is hidden only after the loop.
			RectTransform itemTransform = (RectTransform)Object.Instantiate(itemPrefab, grid.transform);
			itemTransform.name = info.name;
			
			items.Add(new Item(itemTransform, info));
		}

		outlineEaseType = Ease.OutElastic;
		outlineMoveDuration = 0.5f;
		
		itemPrefab.gameObject.SetActive(false);
		// Moved to the last child so the outline draws over the item clones.
		outlineTransform.SetAsLastSibling();
	}

	public RectTransform transform { get; private set; }
	public RectTransform outlineTransform { get; private set; }

	public List<Item> items { get; private set; }
	public RectTransform itemPrefab { get; private set; }
	public GridLayoutGroup grid { get; private set; }

	public float outlineMoveDuration { get; private set; }
	public Ease outlineEaseType { get; private set; }
	
	public int currentIndex { get; private set; }

	private void MoveOutlineAt(int index, Ease ease, float duration) {
		currentIndex = index;

		Item item = items[index];
		
		Vector3 position = item.transform.localPosition;
		// Only the item's local y and z are used; x is pinned to 0.
		position.x = 0;
		
		outlineTransform.DOLocalMove(position, outlineMoveDuration).SetEase(ease);
	}

	public void MoveOutlineAt(int index) {
		Ease easeType = outlineEaseType;
		// With 5 items, indices 0 and 4 get OutCubic, and 1 to 3 get outlineEaseType, which the
		// constructor sets to OutElastic.
		if (index == 0 || index == (items.Count - 1)) {
			easeType = Ease.OutCubic;
		}

		MoveOutlineAt(index, easeType, this.outlineMoveDuration);
	}

	public void MoveOutlineAt(string itemName, bool caseIgnored = true) {
		if (caseIgnored) {
			// A name with no match gives -1 from FindIndex, and the list indexer then throws.
			MoveOutlineAt(items.FindIndex(item => item.name.ToLower() == itemName.ToLower()));
		}
		else {
			MoveOutlineAt(items.FindIndex(item => item.name == itemName));
		}
	}
	
	public void RollBack() {
		// Slides the tab to anchored x 400 over one second and keeps its y.
		transform.DOAnchorPos(new Vector2(400, transform.anchoredPosition.y), 1f);
	}

	public void RollOut() {
		Image image = outlineTransform.GetComponent<Image>();
		Color color = image.color;
		// The outline is turned white and shrunk to zero scale before the tab slides to x -8.
		image.color = Color.white;
		
		Vector3 origLocalScale = outlineTransform.localScale;
		outlineTransform.localScale = Vector3.zero;
		
		transform.DOAnchorPos(new Vector2(-8, transform.anchoredPosition.y), 1f).OnComplete(() => {
		});
	}

	public Item GetCurrentInfo() {
		return items[currentIndex];
	}
}
