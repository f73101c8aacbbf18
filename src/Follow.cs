/*
 * Camera rig that trails the ball in LateUpdate, after the ball has moved for the frame. x closes
 * a remote-configured fraction of the gap each frame, while z and y close bmp/2500 of it. Upward
 * travel is capped near the ball's camera follow height plus half a block span. During a boost, a
 * glow sprite is also placed on the ball.
 */
using UnityEngine;

public class Follow : MonoBehaviour {
    public static Follow f;
    public RectTransform bgRectTransform;
    public RectTransform overlayRectTransform;
    Vector3 position;
    float deltaY;
    float deltaZ;

    private Vector3 glowEffectPos;
    [HideInInspector]
    public SpriteRenderer glowEffect_0;
	[HideInInspector]
	public SpriteRenderer glowEffect_1;

	[HideInInspector]
	public Camera mainCamera;
    [HideInInspector]
    public Transform explosionEffect;
    void Awake()
    {
        // The first instance to wake becomes the shared f.
        if (f == null)
        {
            f = this;
        }
        // Children are found by name, so the rig's hierarchy must contain these objects.
        glowEffect_0 = this.transform.Find("GlowEffect").gameObject.GetComponent<SpriteRenderer>();
		glowEffect_1 = glowEffect_0.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
		mainCamera = this.transform.Find("Main Camera").gameObject.GetComponent<Camera>();
        explosionEffect = transform.Find("BoostExplosion");
    }


    void LateUpdate() {
        if ((GameController.c.game == true)&&(Ball.b.ph.allowForward ==true) && (GameController.c.isCanControl == true)&&(GameController.c.isSwitchingLevel==false)) {
            position = transform.position;
            // E.g. a follow speed of 0.1 and a 2-unit gap move the camera 0.2 units this frame.
            float deltaX = (Ball.b.transform.position.x - transform.position.x) * RemoteCfg.GetFloat(RemoteCfg.Key.CammeraFollowSpeed);
            position.x += deltaX;
            deltaY = Ball.b.transform.position.y - transform.position.y;
            deltaZ = Ball.b.transform.position.z - transform.position.z;
            // E.g. bmp 125 closes 125/2500 = 5% of the z gap per frame.
            position.z += Spawner.s.bmp / 2500f * deltaZ;

            if (GameController.c.isBoost == true) {
                // Multiplying the y gap by 20 makes the camera catch up fast while boosting.
                deltaY =deltaY * 20f;
            }

            float max = Ball.b.ph.cameraFollowPosition.y + RemoteCfg.GetFloat(RemoteCfg.Key.Block_Span) / 2f;

            // Below max the camera chases the ball. More than 2 above max it sinks at twice the
            // excess per second: max 10, y 13 gives 6 × deltaTime. Between 0 and 2 above, y stays
            // put.
            if (max - transform.position.y > 0f)
                position.y += Spawner.s.bmp / 2500f * deltaY;
            else if (transform.position.y - max > 2f)
                position.y -= (transform.position.y - max) * 2 * Time.deltaTime;

            transform.position = position;
        }


        // Null checks on the singletons keep this safe while the scene is still loading or
        // unloading.
        if (Ball.b && GameController.c && Ball.b.gameObject.activeSelf && GameController.c.isBoost)
        {
            glowEffectPos = Ball.b.transform.position;
            glowEffect_0.transform.SetPosition(glowEffectPos);
        }
    }
}
