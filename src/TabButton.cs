/*
 * A tab button that colors its icon and background by selection state. Selected stores the state,
 * sets the inherited isDisabled flag to the same value and recolors, so a selected tab is also
 * disabled. Size is taken from the background renderer's bounds.
 */
using UnityEngine;

public class TabButton : Button {
    // Exposed variables
    public SpriteRenderer iconRenderer;
    public SpriteRenderer bgRenderer;
    public StoreNewItemBadge badge;
    public Color spriteColorOff = Color.white;
    /// <summary>
    /// spriteColorOn and bgColorOff hold the same value, so a selected icon takes the unselected
    /// background's color.
    /// </summary>
    public Color spriteColorOn = new Color(43f / 255f, 18f / 255f, 4f / 255f);
    public Color bgColorOff = new Color(43f / 255f, 18f / 255f, 4f / 255f);
    public Color bgColorOn = new Color(253f / 255f, 221 / 255f, 62f / 255f);

    // Private variables
    private bool _isSelected;

    // Public properties
    public Sprite icon {
        get {
            return iconRenderer.sprite;
        } set {
            SetIcon(value);
        }
    }

    public bool isSelected {
        get {
            return _isSelected;
        }
    }

    protected override void Awake() {
        base.Awake();
        // Applies the colors for the initial state, which is unselected because _isSelected
        // defaults to false.
        UpdateColors();
    }

    // Public methods
    public void SetIcon(Sprite sprite) {
        iconRenderer.sprite = sprite;
    }

    public void Selected(bool status) {
		// Passing the current state returns early, leaving isDisabled and the colors untouched.
		if (_isSelected == status) {
			return;
		}
        _isSelected = status;
        isDisabled = status;
        UpdateColors();
    }

    // Private methods
    private void UpdateColors() {
        iconRenderer.color = (_isSelected) ? spriteColorOn : spriteColorOff;
        bgRenderer.color = (_isSelected) ? bgColorOn : bgColorOff;
    }

    // Size property
    public override Vector3 size {
        get {
            // Uses the background renderer's world-space bounds rather than the icon's.
            return bgRenderer.bounds.size;
        }
    }
}
