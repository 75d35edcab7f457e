// Stand-in for Steamworks.NET's SteamManager sample script: the Steam client never runs here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized
	{
		get { return false; }
	}
}
