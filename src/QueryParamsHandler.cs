/*
 * Wraps two functions linked into the player build. One returns a flag as text, and the other
 * returns JSON text parsed with SimpleJSON.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using SimpleJSON;

public class QueryParamsHandler : MonoBehaviour
{
	[DllImport("__Internal")]
	private static extern string CheckIfBeldaFen();

	[DllImport("__Internal")]
	private static extern string GetMoodleDetails();

	public static bool IsBeldaFen()
	{
		string stringvalue = CheckIfBeldaFen();
		// Only the exact text "true" counts; any other value gives false.
		if (stringvalue == "true")
		{
			return true;
		}
		return false;
	}
	public static JSONNode GetMoodleData()
	{
		var details = GetMoodleDetails();
		var parsedJSON = JSON.Parse(details);
		return parsedJSON;
	}
}
