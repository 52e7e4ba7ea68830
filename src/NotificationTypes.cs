/*
 * The names of notification events, kept as strings in one place.
 */
using UnityEngine;

public class NotificationTypes : MonoBehaviour {
	public const string onGameLevelChanged = "OnGameLevelChanged";
	public static string onUpdateTradePrices = "OnUpdateTradePrices";
}
