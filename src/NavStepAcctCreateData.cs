/*
 * Holds Inspector-assigned references to a name field, email field and speech text.
 */
using UnityEngine;

class NavStepAcctCreateData : MonoBehaviour
{

	[SerializeField]
	public GameObject NameInputField;

	[SerializeField]
	public GameObject EmailInputField;

	[SerializeField]
	public GameObject SpeechText;

}
