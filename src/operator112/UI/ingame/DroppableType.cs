namespace com.drarezo.operator112.UI.ingame
{
	/// <summary>
	/// What a drop target is, set on its Droppable in the inspector. TEAMMEMBER_TAG is the name the
	/// gear drag reads for the same target.
	/// </summary>
	public enum DroppableType
	{
		TeamMemberTag,
		AssignTeamMemberButton,
		DistrictLabel,
		TEAMMEMBER_TAG = TeamMemberTag
	}
}
