/*
 * Obstacle variant that only marks its type as Wood before base Awake.
 */
using UnityEngine;

public class WoodObstacle : Obstacle {

    protected override void Awake() {
        _type = ObstacleType.Wood;

        base.Awake();
    }
}
