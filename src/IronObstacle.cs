/*
 * Iron variant of Obstacle that tags itself as Iron and tints itself with the theme's iron
 * obstacle colour, or white when the theme sets none.
 */
using UnityEngine;

public class IronObstacle : Obstacle {

    protected override void Awake() {
        // The type is set before base.Awake runs, so it is already in place for the base setup.
        _type = Obstacle.ObstacleType.Iron;

        base.Awake();
    }

    public override void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector3[] points, Vector2 position, float angle, MoveableRotateType rotationType, PathData pathData = null, float speed = -1f, float rotationSpeed = -1f, bool unbinded = false) {
        base.Init(controller, shape, parent, formationId, points, position, angle, rotationType, pathData, speed, rotationSpeed, unbinded);

		// Colour is applied here when the theme is ready; otherwise the OnThemeAssetsReady handler
		// subscribed in OnEnable applies it later.
		if(ThemeManager.Instance.isCurrentThemeReady)
			ApplyThemeSettings();
    }

    private void ApplyThemeSettings() {
		Color? themeColor = ThemeManager.Instance.currentThemeData.ironObstacleColor;

		SetColor(themeColor != null ? (Color)themeColor : Color.white);
    }

    private void OnUpdateTheme(string themeId) {
        ApplyThemeSettings();
    }

    protected override void OnEnable() {
        base.OnEnable();

		EventManager.OnThemeAssetsReady += new EventManager.ThemeAction(OnUpdateTheme);
    }

    protected override void OnDisable() {
        base.OnDisable();

        UnsubscribeEvent();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        UnsubscribeEvent();
    }

    private void UnsubscribeEvent() {
		EventManager.OnThemeAssetsReady -= new EventManager.ThemeAction(OnUpdateTheme);
    }
}
