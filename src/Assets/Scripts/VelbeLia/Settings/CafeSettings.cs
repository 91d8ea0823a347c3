/*
 * Static fields that any script can read and write directly, holding shared state and fixed scene
 * coordinates for three cafe mini-games, grouped by region. Their values persist between scenes
 * until something changes them. ReleaseCafeSorter sets the sorter's progress fields back to their
 * starting values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelbeLia.Settings
{
    public static class CafeSettings
	{
		#region CAFE-SORTER
		public static string pizzaName = "NONE";
		public static string spawnClientName = "NONE";
		public static List<string> lastSpawnClient = new List<string>();
		public static Vector2 clientPos;
		public static bool isSpawnClient;
		public static bool endOfGame;
		public static int countServicedClients;
		/// <summary>
		/// Vector3 literals convert implicitly to Vector2 here and drop z; index 0 is the left
		/// chair and index 1 the right.
		/// </summary>
		public static List<Vector2> targetPosChair = new List<Vector2>
        {
			new Vector3 (-1.79f, -1.783248f, 0f), //left chair
			new Vector3 (2.55f, -1.783248f, 0f),  //right chair
		};
		/// <summary>
		/// By the inline notes this list runs right then left, the reverse of targetPosChair, so
		/// one index does not point to the same side in both lists.
		/// </summary>
		public static List<Vector2> clientSitPos = new List<Vector2>
		{
			new Vector3 (2.441f, -1.324f, 0f), //right pos client
			new Vector3 (-1.737f, -1.3f, 0f)   //left pos client
		};
		public static List<Vector3> clientLeavePos = new List<Vector3>
		{
			new Vector3 (9.55f, -1.25f, 0f),
			new Vector3 (-10.31f, -1.25f, 0f),
		};
		public static List<Vector3> salverTargetPos = new List<Vector3>
		{
			new Vector3 (1.024f, -1.24f, 0f),
			new Vector3 (-0.254f, -1.2f, 0f),
		};
		public static List<Vector3> middleTargetPos = new List<Vector3>
		{
			new Vector3 (-4.25f, -0.65f, 0),
			new Vector3 (4.95f, -0.65f, 0)
		};
		public static List<Vector3> dessertOrdersPos = new List<Vector3>
		{
			new Vector3(-2.97f, 5.74f, 0),
			new Vector3(2.34f , 5.74f, 0),
			new Vector3(-2.97f, 1.82f, 0),
			new Vector3(2.34f , 1.82f, 0)
		};
		public static List<Vector3> coffeeOrdersPos = new List<Vector3>
		{
			new Vector3(-4.17f, 6.49f, 0),
			new Vector3(0.29f , 6.49f, 0),
			new Vector3(-4.17f, 3.14f, 0),
			new Vector3(0.29f , 3.14f, 0)
		};
		public static int randomCountClients = 3;
		#endregion CAFE-SORTER

		#region CAFE-COOKIES
		public static List<Vector3> lostThingsPos = new List<Vector3>
		{
			new Vector3(-0.78f, 0.12f, 0),
			new Vector3(0.58f , -0.01f, 0),
		};
		#endregion CAFE-COOKIES

		#region CAFE-RESTAURANT
		public static List<Vector3> targetsPos = new List<Vector3>
		{
			new Vector3(-13.4f, -1.25f, 0),
			new Vector3(4.05f , -2.35f, 0),
			new Vector3(6.1f , -1.65f, 0)
		};
		#endregion CAFE-RESTAURANT

		/// <summary>
		/// Resets only the progress fields. clientPos, randomCountClients and every coordinate list
		/// keep their values. lastSpawnClient is cleared in place, so other references to that list
		/// stay valid.
		/// </summary>
		public static void ReleaseCafeSorter()
		{
			pizzaName = "NONE";
			spawnClientName = "NONE";
			lastSpawnClient.Clear();
			isSpawnClient = false;
			endOfGame = false;
			countServicedClients = 0;
		}
	}
}
