/*
 * Converts between Unix timestamps in seconds and UTC DateTime values.
 */
using UnityEngine;
using System;

public class DateHelper : MonoBehaviour
{

	public static DateTime UnixTimeStampToDateTime (double unixTimeStamp)
	{
		// Unix timestamp is seconds past epoch
		System.DateTime dtDateTime = new DateTime (1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
		// Fractional seconds are kept, and negative values give dates before 1970.
		dtDateTime = dtDateTime.AddSeconds (unixTimeStamp);
		return dtDateTime;
	}

	public static double DateTimeToUnixTimestamp (DateTime dateTime)
	{
		// DateTime subtraction ignores Kind, so a local-time value is measured as if it were UTC.
		return (dateTime - new DateTime (1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
	}
}
