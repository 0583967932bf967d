using UnityEngine;

/// <summary>
/// A dialog that closes with a result.
/// </summary>
public class PopupDialog : MonoBehaviour {

	// -1 while the dialog is open.
	[System.NonSerialized]
	public int result = -1;

	protected void Awake() {
		result = -1;
	}

	public void DismissWithResult(int dialogResult) {
		result = dialogResult;
		gameObject.SetActive(false);
	}
}
