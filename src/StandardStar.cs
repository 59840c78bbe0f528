/*
 * A star that takes its color from the current theme's ironStarColor. It applies the color at Init
 * if the theme is ready, and again whenever EventManager raises OnThemeAssetsReady while the star
 * is enabled.
 */
using UnityEngine;

public class StandardStar : Star
{
    public override void Init(GameController controller, BoundaryShape shape, Transform parent, int formationId, Vector2 position, float velocityAngle, PathData pathData, bool changing, float scale)
    {
        base.Init(controller, shape, parent, formationId, position, velocityAngle, pathData, changing, scale);

        if(ThemeManager.Instance.isCurrentThemeReady)
        {
            ApplyThemeSettings();
        }
    }

    void ApplyThemeSettings()
    {
        // A null ironStarColor falls back to white.
        var color = ThemeManager.Instance.currentThemeData.ironStarColor ?? Color.white;
        SetColor(color, 0f);
    }

    void OnUpdateTheme(string themeId)
    {
        ApplyThemeSettings();
    }

    #region Extended MonoBehaviour Functions
    protected override void OnEnable ()
    {
        base.OnEnable ();

        // The handler is subscribed on enable and removed on disable and on destroy. Removing a
        // handler that is not subscribed does nothing in C#.
        EventManager.OnThemeAssetsReady += OnUpdateTheme;
    }
	
    protected override void OnDisable ()
    {
        base.OnDisable ();

        UnsubscribeEvent();
    }

    protected override void OnDestroy ()
    {
        base.OnDestroy ();

        UnsubscribeEvent();
    }

    void UnsubscribeEvent()
    {
        EventManager.OnThemeAssetsReady -= OnUpdateTheme;
    }
    #endregion

}
