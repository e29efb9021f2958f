/*
 * Keeps a UI Text showing the translation of key, set once at Start and again whenever a patch
 * changes the table; it listens for patches only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Text))]
public class TranslationText : MonoBehaviour
{
	private Text targetText;

	public string key;

	void Awake()
	{
		targetText = gameObject.GetComponent<Text>();
	}

	void OnEnable()
	{
		Translation.onUpdateTranslationTable += UpdateText;
	}
	void OnDisable()
	{
		Translation.onUpdateTranslationTable -= UpdateText;
	}

	void Start ()
	{
		UpdateText();
	}

	void UpdateText()
	{
		if(targetText == null)
		{
			return;
		}

		if(string.IsNullOrEmpty(key))
		{
			return;
		}
		targetText.text = Translation.Get(key);
	}
}
