/*
 * Trigger collider that recycles objects it passes: trees jump 120 units forward, score effects
 * are deactivated, boost-road diamonds are laid out again in a zigzag while boosting, and blocks
 * are reported to Spawner. The zigzag position and direction are static, so every instance shares
 * them and they persist between runs.
 */
using UnityEngine;

public class Colletor : MonoBehaviour
{
	public static int boost_sign = 1;
	public static float boost_positionX = 0;

	void OnTriggerEnter(Collider col)
	{
		if (col.CompareTag("Tree"))
		{
			col.gameObject.transform.position += Vector3.forward * 120;
		}
		else if (col.CompareTag("ScoreEffect"))
		{
			col.gameObject.SetActive(false);
		}
		else if (col.CompareTag("BoostRoad") && Ball.b.ph.boosting == true)
		{
			// Zigzag: once x has passed 7 in either direction the sign flips and x steps back by
			// 0.7 per diamond.
			if (Mathf.Abs(boost_positionX) > 7)
			{
				boost_sign *= -1;
			}

			boost_positionX += 0.7f * boost_sign;

			// Lifts the diamond 15 units per child of the boost road, which moves it ahead of the
			// others on the road.
			col.gameObject.transform.position = col.gameObject.transform.position.SetPositionXY(boost_positionX + Spawner.s.axisX, col.gameObject.transform.position.y + 15f * Ball.b.ph.boostRoad.transform.childCount);
			col.GetComponent<Diamond>().Show();
		}

		if (col.CompareTag("Block"))
		{
			// Blocks are reported only outside a boost.
			if (!Ball.b.ph.boosting || !GameController.c.isBoost)
			{
                Spawner.s.HitByColector(col.transform.parent.gameObject.name);
            }
		}
	}
}
