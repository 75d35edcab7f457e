// Stand-in for Unity Cloud Build's manifest: this build has none, so Load finds nothing.
public class UnityCloudBuildManifest
{
	public string buildNumber;
	public string scmCommitId;
	public string buildStartTime;

	public static UnityCloudBuildManifest Load()
	{
		return null;
	}
}
