/*
 * Keeps a notifications on/off flag in PlayerPrefs and schedules one-shot local notifications
 * through the NPBinding notification service. A flag that was never saved counts as on. Turning
 * the flag on reschedules alerts from the player's current fuel and bounty energy, and turning it
 * off cancels every pending local notification. SetEnergyNotifications cancels all pending
 * notifications before scheduling, so repeated calls do not stack duplicates.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public static class NotificationController
{
	public static bool IsNotificationEnabled()
	{
		// A missing key reads as 1; any stored value other than 1 counts as off.
		int notificationState = PlayerPrefs.GetInt("Notifications", 1);
		if (notificationState == 1)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static void SetNotificationsState(bool newState)
	{
		// The flag is saved first: SetEnergyNotifications schedules nothing while it is off.
		int state = newState == false ? 0 : 1;
		PlayerPrefs.SetInt("Notifications", state);

		if (newState == true)
		{
			SetEnergyNotifications();
		}
		else
		{
			ClearAllNotifications();
		}
	}

	public static void ClearAllNotifications()
	{
		NPBinding.NotificationService.CancelAllLocalNotification();
	}

	public static void SetEnergyNotifications()
	{
		if (IsNotificationEnabled() == false)
		{
			return;
		}

		ClearAllNotifications();

		if (GameState.me.energy < GameState.me.maxEnergy)
		{
			int energyDifference = GameState.me.maxEnergy - GameState.me.energy;
			// Seconds until fuel is full: missing points times fuelRegenRate. For example, 3
			// missing points at a rate of 600 gives a notification 1800 seconds from now.
			long timeToFull = energyDifference * GameState.fuelRegenRate;

			// A rate of 0 gives a product of 0, and the notification is then skipped instead of
			// firing at once.
			if (timeToFull > 0)
			{
				CreateNotification("Star Battleships", "Your Fuel tanks are full.", timeToFull, eNotificationRepeatInterval.NONE);
			}
		}
		
		// Checked separately from fuel, so both notifications can be scheduled together, each at
		// its own time.
		if (GameState.me.energyPvp < GameState.me.maxEnergyPvp)
		{
			int energyDifference = GameState.me.maxEnergyPvp - GameState.me.energyPvp;
			long timeToFull = energyDifference * GameState.energyRegenRate;

			if (timeToFull > 0)
			{
				CreateNotification("Star Battleships", "New Bounty Contracts have arrived.", timeToFull, eNotificationRepeatInterval.NONE);
			}
		}
	}
	
	public static void SetTestNotifications()
	{
		if (IsNotificationEnabled() == false)
		{
			return;
		}

		ClearAllNotifications();

		// The test notification fires three seconds after it is scheduled.
		long timeToFull = 3;
		CreateNotification("Star Battleships", "Your Fuel tanks are full.", timeToFull, eNotificationRepeatInterval.NONE);
	}

	public static void CreateNotification(string titleText, string bodyText, long _fireAfterSec, eNotificationRepeatInterval _repeatInterval = eNotificationRepeatInterval.NONE)
	{
		//Schedule Local Notification
		var _userInfo 	= new System.Collections.Generic.Dictionary<string, string>()
		{
			{ "data", string.Empty}
		};

		// The title is set as the iOS AlertAction and as the Android ContentTitle; the body text
		// is shared by both.
		CrossPlatformNotification.iOSSpecificProperties _iosProperties	= new CrossPlatformNotification.iOSSpecificProperties();
		_iosProperties.HasAction		= true;
		_iosProperties.AlertAction		= titleText;

		CrossPlatformNotification.AndroidSpecificProperties _androidProperties	= new CrossPlatformNotification.AndroidSpecificProperties();
		_androidProperties.ContentTitle			= titleText;

		CrossPlatformNotification _notification	= new CrossPlatformNotification();
		_notification.AlertBody					= bodyText;
		// The fire time is local time now plus _fireAfterSec seconds.
		_notification.FireDate					= System.DateTime.Now.AddSeconds(_fireAfterSec);
		_notification.RepeatInterval			= _repeatInterval;
		_notification.UserInfo					= _userInfo;
		_notification.iOSProperties				= _iosProperties;
		_notification.AndroidProperties			= _androidProperties;

		NPBinding.NotificationService.ScheduleLocalNotification(_notification);
	}
}
