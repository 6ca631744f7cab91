using TMPro;
using UnityEngine;

/// <summary>
/// Copies a text asset into the sibling TextMeshProUGUI once, on Awake.
/// </summary>
public class RulesReader : MonoBehaviour {
	public TextAsset text;
	
	void Awake() {
		GetComponent<TextMeshProUGUI>().text = text.text;
	}

	// Start is called before the first frame update
	void Start() {
		
	}

	// Update is called once per frame
	void Update() {
		
	}
}
