// Stand-in for the Beautify post-processing effect: a component that draws nothing.
using UnityEngine;

namespace BeautifyEffect
{
	public class Beautify : MonoBehaviour
	{
	}
}
