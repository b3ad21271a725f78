/*
 * Holds UI references for the AI debug window and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AIDebugWindow : MonoBehaviour 
{
	public InputField InputField;
	public Text InputFieldText;
	public TextMeshProUGUI OutputLog;
	public TextMeshProUGUI Inputs;
	public TextMeshProUGUI Outputs;

	public TextMeshProUGUI CyclistDataLabel;
}
