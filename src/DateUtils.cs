/*
 * Formats server timestamps for display: as a plain date-time, as localized "time ago" text, as a
 * short chat age, or as a countdown. The relative results are measured against
 * GameState.serverTime rather than the device clock, except GetDaysDifferenceFromToday, which uses
 * DateTime.Today.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

public static class DateUtils {
	/// <summary>
	/// On a parse failure the input is returned unchanged after a warning, so the caller still gets
	/// displayable text.
	/// </summary>
	public static string ConvertGoDate(string dateString) {
		DateTime parsedDate;
		if (DateTime.TryParseExact (dateString, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate)) {
			// do nothing
		} else {
			Debug.LogWarning (dateString + "is not in an acceptable format.");
			return dateString;
		}
		return parsedDate.ToString("yyyy-MM-dd HH:mm:ss");
	}

	public static string ConvertGoDateToRemainingDate(string dateString) {
		DateTime parsedDate = XmlConvert.ToDateTime (dateString, XmlDateTimeSerializationMode.Utc);

		DateTime serverTimeNow = GameState.serverTime;
		TimeSpan timeSinceLastSeen = serverTimeNow.Subtract (parsedDate);

		// The thresholds are strict: a gap of exactly 24 hours is not over one day and reads as 24
		// hours, a 45-day gap is capped at the 30-day text, and one hour or less shows the lime
		// NOW_ONLINE text.
		if (timeSinceLastSeen.TotalDays > 1) {
			int totalDays = (int)timeSinceLastSeen.TotalDays;
			if (totalDays > 30) {
				return string.Format(LocalizationPackage.Language.Get("MORE_THAN_X_DAYS_AGO"), 30);
			} else {
				return string.Format(LocalizationPackage.Language.Get("X_DAYS_AGO"), totalDays);
			}
		} else if (timeSinceLastSeen.TotalHours > 1) {
			int totalHours = (int)timeSinceLastSeen.TotalHours;
			return string.Format(LocalizationPackage.Language.Get("X_HOURS_AGO"), totalHours);
		} else {
			return "<color=lime>" + LocalizationPackage.Language.Get("NOW_ONLINE") + "</color>";
		}	
	}

	// 이 함수는 글 쓴 시간을 변환한다. 예 - 1일전/2시간전/2분전/3초전
	public static string ConvertDateTimeToChatTime(string dateString) {
		DateTime parsedDate;
		try {
			parsedDate = XmlConvert.ToDateTime (dateString, XmlDateTimeSerializationMode.Utc);
		} catch {
			return string.Empty;
		}

		DateTime serverTimeNow = GameState.serverTime;
		TimeSpan timeSinceLastSeen = serverTimeNow.Subtract (parsedDate);

		// Example: 90 minutes gives TotalHours 1.5 and "1h"; exactly 60 minutes fails the hour
		// test and gives "60m"; one minute or less gives "0s".
		if (timeSinceLastSeen.TotalDays >= 1) {   // 1일 이상이면
			int back_day = (int)timeSinceLastSeen.TotalDays;    // 몇일전인가?  

			if (back_day > 1)
				return ">1d";   // 2일 이상은 >1d로 표시
			else
				return "1d";    // 1일전은 1d로 표시
		} else if (timeSinceLastSeen.TotalHours > 1) {   // 단위가 시간이면
			int total_time = (int)timeSinceLastSeen.TotalHours; 
			return total_time + "h";   // 시간으로 표시
		} else if(timeSinceLastSeen.TotalMinutes > 1){  // 단위가 분이면
			int total_time = (int)timeSinceLastSeen.TotalMinutes;  
			return total_time + "m";   // 분으로 표시
		} else {   
			return "0s";
		}
	}

	public static string ConvertDateTimeToCountdownTime(string laterDateString) {

		DateTime laterParsedDate;
		try {
			laterParsedDate = XmlConvert.ToDateTime (laterDateString, XmlDateTimeSerializationMode.Utc);
		} catch (Exception) {
			return string.Empty;
		}

		DateTime curServerTime = GameState.serverTime;
		TimeSpan timeRemaining = laterParsedDate.Subtract (curServerTime);

		// Truncating to whole seconds makes anything under one second left show zeros; hours come
		// from TotalHours, so 26 h 5 min 3 s prints "26:05:03" instead of wrapping at a day.
		int range = (int)timeRemaining.TotalSeconds;

		if (range <= 0) {
			return "00:00:00";
		}

		return string.Format("{0:D2}:{1:D2}:{2:D2}",
			(int)(timeRemaining.TotalHours),
			timeRemaining.Minutes,
			timeRemaining.Seconds);
	}

	public static int GetDaysDifferenceFromToday(string startString) {
		DateTime parsedDate;
		if (DateTime.TryParseExact (startString, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate)) {
		} else {
			return 0;
		}
		// The result is positive when the start lies in the past, and Convert.ToInt32 rounds the
		// fractional day to the nearest integer; an unparseable string yields 0, the same as
		// today.
		return Convert.ToInt32( (DateTime.Today - parsedDate).TotalDays);
	}
}
