/*
 * Writes the build version into the TextMeshPro text on the same object at Start, preferring the
 * cloud build version and falling back to Version.BUILD_VERSION when that is empty.
 */
using UnityEngine;

namespace com.drarezo.utilities.build
{
    [RequireComponent(typeof(TMPro.TextMeshProUGUI))]
    public class VersionSetter : MonoBehaviour
    {
        private void Start()
        {
			string version = VersionCloudBuild.VERSION;
			if (string.IsNullOrEmpty(version))
			{
				version = Version.BUILD_VERSION;
			}
			GetComponent<TMPro.TextMeshProUGUI>().text = version;
		}
    }
}
