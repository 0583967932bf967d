using UnityEngine;

/// <summary>
/// The water surface: spring nodes across the pool whose rest height follows
/// WaterVolume.remainingWater. Each node has a WaterDetector trigger column that splashes it.
/// </summary>
public class Water : MonoBehaviour {

	public static Water instance;

	public float left = -13.6f;
	public float right = 13.6f;
	// Surface height of an empty and of a full pool.
	public float bottom = -3.0f;
	public float top = 0.0f;
	public int nodeCount = 28;
	public float springConstant = 0.02f;
	public float damping = 0.04f;
	public float spread = 0.05f;
	public int detectorLayer = 4;

	float[] xPositions;
	float[] heights;
	float[] velocities;

	void Awake() {
		instance = this;

		xPositions = new float[nodeCount];
		heights = new float[nodeCount];
		velocities = new float[nodeCount];

		float width = (right - left) / (nodeCount - 1);
		for (int i = 0; i < nodeCount; i++) {
			xPositions[i] = left + width * i;
			heights[i] = RestHeight();

			// A trigger column under each node, so falling objects splash it.
			GameObject column = new GameObject("WaterDetector");
			column.layer = detectorLayer;
			column.transform.parent = transform;
			column.transform.position = new Vector3(xPositions[i], (bottom + top) * 0.5f, 0);
			BoxCollider2D box = column.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(width, top - bottom);
			column.AddComponent<WaterDetector>().parentWater = this;
		}
	}

	float RestHeight() {
		return bottom + (top - bottom) * WaterVolume.remainingWater / 100.0f;
	}

	int NearestNode(float x) {
		int i = Mathf.RoundToInt((x - left) / (right - left) * (nodeCount - 1));
		return i < 0 ? 0 : (i >= nodeCount ? nodeCount - 1 : i);
	}

	/// <summary>
	/// x is the surface height at pos.x, y the surface's vertical speed there.
	/// </summary>
	public Vector2 GetYInfo(Vector3 pos) {
		int i = NearestNode(pos.x);
		return new Vector2(heights[i], velocities[i]);
	}

	public void Splash(float xpos, float velocity) {
		if (xpos < left || xpos > right) {
			return;
		}
		velocities[NearestNode(xpos)] += velocity;
	}

	void FixedUpdate() {
		float rest = RestHeight();
		for (int i = 0; i < nodeCount; i++) {
			float force = springConstant * (heights[i] - rest) + velocities[i] * damping;
			velocities[i] -= force;
			heights[i] += velocities[i];
		}

		// Each node pulls its neighbours, so a splash runs along the surface.
		for (int i = 0; i < nodeCount; i++) {
			if (i > 0) {
				velocities[i - 1] += spread * (heights[i] - heights[i - 1]);
			}
			if (i < nodeCount - 1) {
				velocities[i + 1] += spread * (heights[i] - heights[i + 1]);
			}
		}
	}
}
