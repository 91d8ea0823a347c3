/*
 * Keeps per-location progress in PlayerPrefs. The static constructor makes one LocationInfo for
 * every LocationType value, and each one reads back its opened flag and its opened and finished
 * game types. OpenGameType and FinishGameType raise the static events, record the game type and
 * save the list at once. Each key is the location's enum name followed by a fixed suffix, and game
 * type lists are saved as integers joined by spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class DataController {
	public delegate void OnAction();
	public delegate void OnLocation(LocationType location);
	public delegate void OnLocationGameType(LocationType location, GameType gameType);

	public static event OnLocation OnLocationOpened;
	public static event OnLocationGameType OnGameTypeOpened;
	public static event OnLocationGameType OnGameTypeFinished;

	public class LocationInfo {
		private bool _isOpened = false;
		
		/// <summary>
		/// The stacks are only pushed, searched with Contains and copied out for saving, so their
		/// order never changes a result.
		/// </summary>
		private Stack<GameType> _gameTypesOpened;
		private Stack<GameType> _gameTypesFinished;

		public LocationInfo(LocationType location) {
			this.location = location;
			
			this._gameTypesOpened = new Stack<GameType>();
			this._gameTypesFinished = new Stack<GameType>();

			LoadIsOpened();
			LoadOpenedGameTypes();
			LoadFinishedGameTypes();
		}

		public LocationType location { get; private set; }
		
		public bool IsOpened() {
			return this._isOpened;
		}
		
		public void Open() {
			this._isOpened = true;
			SetIsOpened();

			if (DataController.OnLocationOpened != null) {
				DataController.OnLocationOpened(this.location);
			}
		}

		private void SetIsOpened() {
			PlayerPrefs.SetInt(this.location + _PREFIX_LOCATION_OPENED, this._isOpened ? 1 : 0);
		}

		private void LoadIsOpened() {
			// A missing key reads as 0, so a location that was never saved starts closed.
			this._isOpened = (PlayerPrefs.GetInt(this.location + _PREFIX_LOCATION_OPENED) == 1);
		}

		private void SetOpenedGameTypes() {
			// Stack.ToArray lists the newest push first. Pushing 1 then 2 saves "2 1", a reload
			// pushes 2 then 1, and the next save writes "1 2", so the order flips on each cycle.
			int[] gameTypes = Array.ConvertAll<GameType, int>(this._gameTypesOpened.ToArray(), value => (int) value);
			string serializedGameTypes = string.Join(_INFO_SEPARATOR.ToString(), Array.ConvertAll(gameTypes, value => value.ToString()));

			PlayerPrefs.SetString(this.location + _PREFIX_GAMETYPES_OPENED, serializedGameTypes);
		}

		private void SetFinishedGameTypes() {
			int[] gameTypes = Array.ConvertAll<GameType, int>(this._gameTypesFinished.ToArray(), value => (int) value);
			string serializedGameTypes = string.Join(_INFO_SEPARATOR.ToString(), Array.ConvertAll(gameTypes, value => value.ToString()));

			PlayerPrefs.SetString(this.location + _PREFIX_GAMETYPES_FINISHED, serializedGameTypes);
		}

		private void LoadOpenedGameTypes() {
			string serializedGameTypes = PlayerPrefs.GetString(this.location + _PREFIX_GAMETYPES_OPENED, string.Empty);
			// An empty or missing value leaves the stack empty; any token that is not an integer
			// makes Convert.ToInt32 throw.
			if (serializedGameTypes.Length > 0) {
				int[] gameTypes = serializedGameTypes.Split(_INFO_SEPARATOR).Select(n => Convert.ToInt32(n)).ToArray();

				int length = gameTypes.Length;
				for (int i = 0; i < length; ++i) {
					this._gameTypesOpened.Push((GameType) gameTypes[i]);
				}
			}
		}

		private void LoadFinishedGameTypes() {
			string serializedGameTypes = PlayerPrefs.GetString(this.location + _PREFIX_GAMETYPES_FINISHED, string.Empty);
			if (serializedGameTypes.Length > 0) {
				int[] gameTypes = serializedGameTypes.Split(_INFO_SEPARATOR).Select(n => Convert.ToInt32(n)).ToArray();

				int length = gameTypes.Length;
				for (int i = 0; i < length; ++i) {
					_gameTypesFinished.Push((GameType) gameTypes[i]);
				}
			}
		}
		
		public bool IsGameTypeOpen(GameType gameType) {
			return this._gameTypesOpened.Contains(gameType);
		}

		public bool IsGameTypeFinished(GameType gameType) {
			return this._gameTypesFinished.Contains(gameType);
		}

		public void OpenGameType(GameType gameType) {
			// A closed location is opened first, so OnLocationOpened fires before
			// OnGameTypeOpened.
			if (!this._isOpened) {
				this.Open();
			}

			// Fires on every call, even when the game type is already open; the duplicate check
			// guards only the stack.
			if (DataController.OnGameTypeOpened != null) {
				DataController.OnGameTypeOpened(this.location, gameType);
			}
			
			if (!this._gameTypesOpened.Contains(gameType)) {
				this._gameTypesOpened.Push(gameType);
			}

			SetOpenedGameTypes();
		}
		
		public void FinishGameType(GameType gameType, bool force = true) {
			// Only a call with force false records the active scene's name under
			// lastFinishedLocation. Finishing never marks the location or the game type as opened.
			if (!force) {
				PlayerPrefs.SetString("lastFinishedLocation", SceneManager.GetActiveScene().name);
			}
			
			if (DataController.OnGameTypeFinished != null) {
				DataController.OnGameTypeFinished(this.location, gameType);
			}

			if (!this._gameTypesFinished.Contains(gameType)) {
				this._gameTypesFinished.Push(gameType);
			}

			SetFinishedGameTypes();
		}
	}

	public static Dictionary<LocationType, LocationInfo> levelsInformation { get; private set; }
	/// <summary>
	/// Runs on first use of DataController, which is when PlayerPrefs are read, once per location.
	/// </summary>
	static DataController() {
		DataController.levelsInformation = new Dictionary<LocationType, LocationInfo>();
		foreach (LocationType location in System.Enum.GetValues(typeof(LocationType))) {
			DataController.levelsInformation.Add(location, new LocationInfo(location));
		}
	}

	public static LocationInfo GetLocationInfo(LocationType location) {
		LocationInfo info = null;
		if (DataController.levelsInformation.TryGetValue(location, out info)) {
			return info;
		}

		// Every declared enum value is added at startup, so a miss means a value cast from an int
		// outside them; the method logs and returns null.
		Logger.Error("No info found.");
		return null;
	}

	private const char _INFO_SEPARATOR = ' ';
	private const string _PREFIX_LOCATION_OPENED = "_is_location_opened";
	private const string _PREFIX_GAMETYPES_OPENED = "_gametypes_opened";
	private const string _PREFIX_GAMETYPES_FINISHED = "_gametypes_finished";
}
