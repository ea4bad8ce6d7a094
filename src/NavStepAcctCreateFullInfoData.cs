/*
 * Holds Inspector-assigned references for an account-creation details screen, covering name,
 * description, gender, birthday, birth year and country fields plus a saving header and profile
 * picture. It has no logic of its own.
 */
using UnityEngine;
using TMPro;

using DG.Tweening;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;

class NavStepAcctCreateFullInfoData : MonoBehaviour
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
	public GameObject SavingHeader;

	[SerializeField]
	public GameObject ProfilePic;

}
