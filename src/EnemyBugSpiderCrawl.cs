/*
 * Obsolete EnemyGround subclass holding wall-crawl settings its own code never reads.
 */
using UnityEngine;

[System.Obsolete]
public class EnemyBugSpiderCrawl : EnemyGround {

    public bool isOntheWall = false;
    public bool isMoveClockwise = true;
    public Directions faceDirection = Directions.RIGHT;

}
