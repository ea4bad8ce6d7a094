/*
 * Holds Inspector-assigned references for a full profile editing screen: name text, first and last
 * name, description, gender, birthday, birth year, country and email fields, default and saving
 * headers, a profile picture, a submit button and FBText. It only stores references and has no
 * logic.
 */
using UnityEngine;
using TMPro;

using DG.Tweening;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

class NavStepEditFullProfileData : MonoBehaviour
{

	[SerializeField]
	public GameObject NameText;

	[SerializeField]
	public GameObject FirstNameInputField;

	[SerializeField]
	public GameObject LastNameInputField;

	[SerializeField]
	public GameObject DescriptionInputField;

	[SerializeField]
	public GameObject GenderField;

	[SerializeField]
	public GameObject BirthdayField;

	[SerializeField]
	public GameObject BirthyearField;

	[SerializeField]
	public GameObject CountryField;

	[SerializeField]
	public GameObject DefaultHeader;

	[SerializeField]
	public GameObject SavingHeader;
	
	[SerializeField]
	public GameObject ProfilePic;

	[SerializeField]
	public GameObject EmailField;

	[SerializeField]
	public Button SubmitButton;

	[SerializeField]
	public TMP_Text FBText;

}
