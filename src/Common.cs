/*
 * Static helpers for Unix-epoch timestamps kept as strings, number parsing that falls back to a
 * default, and a tablet check based on screen diagonal.
 */
using UnityEngine;
using System;

public class Common{
	public static string NowTimestamp()
	{
		// Seconds since the Unix epoch as text, with the fraction included.
		return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds.ToString();
	}

	public static string ToUTCTimestamp(DateTime dateTime)
	{
		// The caller must pass a UTC time, because local times are not converted.
		return (dateTime - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds.ToString();
	}

	public static DateTime FromTimestampUTC(string ts)
	{
		return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(ts));
	}

	public static int IntParse(string src, int defaultValue = 0)
	{
		int value = 0;
		if (!int.TryParse(src, out value))
		{
			value = defaultValue;
		}
		
		return value;
	}

	public static float FloatParse(string src, float defaultValue = 0f)
	{
		float value = 0f;
		if (!float.TryParse(src, out value))
		{
			value = defaultValue;
		}
		
		return value;
	}

	public static bool CheckDeviceIsTablet()
	{
		bool isTablet = false;
		// Screen.dpi can be 0 on some devices, which makes these infinite, so such a device is not
		// counted as a tablet.
		float _screenWidth = Screen.width/Screen.dpi;
		float _screenHeight = Screen.height/Screen.dpi;
		// Diagonal in inches: 1536x2048 at 264 dpi gives about 5.8 by 7.8, so roughly 9.7, which
		// counts as a tablet.
		float _screenSize = Mathf.Sqrt(Mathf.Pow(_screenWidth,2)+Mathf.Pow(_screenHeight,2));
		if (Screen.dpi > 0 && _screenSize >= 6) {
			isTablet = true;
		}else {
			isTablet = false;
		}
		return isTablet;
	}

}
