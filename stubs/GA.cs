// Stand-in for the GameAnalytics SDK (GA.API): each event prints one line; nothing is sent.
using UnityEngine;

public static class GA {
	public static class API {
		public static class Design {
			public static void NewEvent(string eventName) { Debug.Log("GA Design: " + eventName); }
			public static void NewEvent(string eventName, float value) { Debug.Log("GA Design: " + eventName + " = " + value); }
		}

		public static class Business {
			public static void NewEvent(string eventName, string currency, int amount) { Debug.Log("GA Business: " + eventName + " " + currency + " " + amount); }
		}
	}
}
