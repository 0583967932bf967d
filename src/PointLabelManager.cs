using UnityEngine;

/// <summary>
/// Shows pooled PointLabels on the canvas where points were won.
/// </summary>
public class PointLabelManager : MonoBehaviour {

	public static PointLabelManager instance;

	public GameObject labelPrefab;

	public int poolSize = 10;

	PointLabel[] labels;

	int labelIndex;

	RectTransform canvasRect;

	void Awake() {
		instance = this;
		canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

		labels = new PointLabel[poolSize];
		for (int i = 0; i < poolSize; i++) {
			GameObject label = (GameObject)Instantiate(labelPrefab, Vector3.zero, Quaternion.identity);
			label.transform.parent = transform;
			label.SetActive(false);
			labels[i] = label.GetComponent<PointLabel>();
		}
	}

	public void DisplayPoints(int points, Vector3 worldPos) {
		PointLabel label = labels[labelIndex];
		labelIndex = (labelIndex + 1) % poolSize;

		// Viewport 0..1 is mapped to canvas units around the canvas centre, as GameScreen places
		// its tips.
		Vector2 vp = Camera.main.WorldToViewportPoint(worldPos);
		label.xForm.anchoredPosition = new Vector2((vp.x - 0.5f) * canvasRect.sizeDelta.x, (vp.y - 0.5f) * canvasRect.sizeDelta.y);
		label.label.text = points.ToString();
		label.gameObject.SetActive(false);
		label.gameObject.SetActive(true);
	}
}
