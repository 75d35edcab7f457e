// Stand-in for UnityEngine's MonoBehaviour: the scripts' base; the host calls their magic methods and runs their coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
		public void StopCoroutine(IEnumerator routine) => Host.StopCoroutines(this, routine, null);
		public void StopCoroutine(Coroutine routine) { if (routine != null) Host.StopCoroutines(this, null, routine); }
		public void StopAllCoroutines() => Host.StopCoroutines(this, null, null);
	}
}
