/*
 * Serializable schedule entry whose start is a "year-month-day" date at a whole hour and whose
 * length is hours plus minutes, e.g. 2 h 30 min gives 150.
 */
using UnityEngine;
using System;

[Serializable]
public class CardEventScheduleItem
{
	public string friendlyID;
	public string startDate;
	public int startTime;
	public int durationHours;
	public int durationMinutes;
	public string groupName;


	ServerTime resolvedStartDate;
	public ServerTime StartDate()
	{
		// Parsed on every call, but the ServerTime is created only once, so later field changes
		// are ignored.
		string[] subDate = startDate.Split('-');
		int year =int.Parse(subDate[0]);
		int month =int.Parse(subDate[1]);
		int day =int.Parse(subDate[2]);
		int hour = startTime;

		DateTime singleDate = new DateTime(year, month, day, hour, 0,0);

		if(resolvedStartDate == null)
		{
			resolvedStartDate = new ServerTime(singleDate);

		}

		return resolvedStartDate;

	}

	public int TotalMinutes()
	{
		return (durationHours * 60) + durationMinutes;
	}

}
