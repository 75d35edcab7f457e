using UnityEngine;

namespace com.drarezo.operator112.utils
{
/// <summary>
/// Has no behaviour of its own.
/// </summary>
public class MapClicker : MonoBehaviour {


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}
}
}
