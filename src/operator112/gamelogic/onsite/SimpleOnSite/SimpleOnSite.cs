/*
 * Drives an onsite overview panel listing squads with their members and the scene's items. While
 * the pointer hovers a member or item tag, it draws red elbow lines to the items or members linked
 * through workingMembers. Connect subscribes Refresh to scene status updates and UpdateLines to
 * scrolling. Refresh rebuilds both lists, rereads the tag maps and hooks hover callbacks.
 * Disconnect unsubscribes, unhooks the callbacks and clears the maps and lines.
 */
using System.Collections.Generic;
using System.Linq;
using com.drarezo.operator112.gamelogic.squads;
using com.drarezo.operator112.gamelogic.teammembers;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using Object = UnityEngine.Object;

namespace com.drarezo.operator112.gamelogic.onsite.SimpleOnSite
{
    public class SimpleOnSite : MonoBehaviour
    {
        /// <summary>
        /// Filled by Refresh from the list views and used to find each tag's RectTransform for line
        /// endpoints.
        /// </summary>
        private Dictionary<TeamMember, SimpleOnSiteTeamMemberTag> teamMemberTags = new Dictionary<TeamMember, SimpleOnSiteTeamMemberTag>();
        private Dictionary<OnsiteItemObject, SimpleOnSiteItemTag> itemTags = new Dictionary<OnsiteItemObject, SimpleOnSiteItemTag>();
        
        private OnsiteScene currentOnsiteScene;
        /// <summary>
        /// Both are deferred LINQ queries, so each enumeration re-reads the scene with its current
        /// squads and items.
        /// </summary>
        private IEnumerable<Squad> currentOnsiteSquads;
        private IEnumerable<OnsiteItemObject> currentOnsiteItemObjects;

        /// <summary>
        /// Lines currently on screen; ClearLines destroys them.
        /// </summary>
        private List<VectorLine> vectorLines = new List<VectorLine>();


        public SimpleOnSiteSquadList squadList;
        public SimpleOnSiteItemList sceneItemList;
        public Canvas lineCanvas;
        public ScrollRect scrollRect;

        /// <summary>
        /// Last hovered member or item, kept so UpdateLines can redraw after a scroll; ClearLines
        /// resets both.
        /// </summary>
        private TeamMember lastTeamMemberForLine;
        private OnsiteItemObject lastItemForLine;

        /// <summary>
        /// Refresh is called at once so the panel fills without waiting for the first status
        /// update.
        /// </summary>
        public void Connect(OnsiteScene onsiteScene)
        {
            currentOnsiteScene = onsiteScene;
            onsiteScene.OnOnsiteStatusUpdated += Refresh;
            scrollRect.onValueChanged.AddListener(UpdateLines);
            Refresh();
        }

        public void Disconnect()
        {
            if (currentOnsiteScene != null)
            {
                if (currentOnsiteScene.OnOnsiteStatusUpdated != null)
                    currentOnsiteScene.OnOnsiteStatusUpdated -= Refresh;
                scrollRect.onValueChanged.RemoveListener(UpdateLines);
                Clear();
                currentOnsiteScene = null;
            }
        }

        /// <summary>
        /// Unblocked items sort before blocked ones (false orders before true), and items being
        /// transported are hidden.
        /// </summary>
        private void Refresh()
        {
            if (currentOnsiteScene == null)
                return;

            currentOnsiteSquads = currentOnsiteScene.GetSquads().Select(s => s.squad);
            currentOnsiteItemObjects = currentOnsiteScene.GetOnsiteItems().OrderBy(o => o.IsBlocked)
                .Where(o => !o.IsBeingTransported());

            squadList.UpdateList(currentOnsiteSquads.ToList());
            sceneItemList.UpdateList(currentOnsiteItemObjects.ToList());
            

            // Must follow UpdateList, because the maps are read from the tags the lists just
            // built.
            teamMemberTags = squadList.GetTeamMemberTags();
            itemTags = sceneItemList.GetItemTags();
            
            AssignCallbacks();
        }

        private void Clear()
        {
            UnassignCallbacks();
            teamMemberTags = null;
            itemTags = null;
            ClearLines();
        }

        /// <summary>
        /// Draws one line from each working member's tag to this item's tag. A member without a tag
        /// in teamMemberTags makes the lookup throw.
        /// </summary>
        private void DrawAllLinesForItem(OnsiteItemObject itemObject)
        {
            ClearLines();
            var teamMembers = itemObject.onsiteItem.workingMembers;

            for (var i = 0; i < teamMembers.Count; i++)
            {
                var vectorLine = VectorLine.SetLine(Color.red,
                    CalculateLinePoints(teamMemberTags[teamMembers[i].member].RectTransform,
                        itemTags[itemObject].RectTransform));

                vectorLine.lineType = LineType.Continuous;
                vectorLine.joins = Joins.Fill;
                vectorLine.lineWidth = 5f;
                vectorLine.SetCanvas(lineCanvas);
                vectorLine.Draw();
                vectorLines.Add(vectorLine);
            }

            lastItemForLine = itemObject;
        }

        /// <summary>
        /// Scans the listed items for any whose workingMembers contain this member and draws one
        /// line to each.
        /// </summary>
        private void DrawTeamMemberLine(TeamMember teamMember)
        {
            ClearLines();
            foreach (var currentOnsiteItemObject in currentOnsiteItemObjects)
                if (currentOnsiteItemObject.onsiteItem.workingMembers.Any(tm => tm.member == teamMember))
                {
                    var vectorLine = VectorLine.SetLine(Color.red, CalculateLinePoints(
                        teamMemberTags[teamMember].RectTransform,
                        itemTags[currentOnsiteItemObject].RectTransform));
                    vectorLine.lineType = LineType.Continuous;
                    vectorLine.joins = Joins.Fill;
                    vectorLine.lineWidth = 5f;
                    vectorLine.SetCanvas(lineCanvas);
                    vectorLine.Draw();
                    vectorLines.Add(vectorLine);
                }

            lastTeamMemberForLine = teamMember;
        }

        /// <summary>
        /// Resetting the last-hovered fields stops UpdateLines from redrawing once the pointer has
        /// left.
        /// </summary>
        private void ClearLines()
        {
            VectorLine.Destroy(vectorLines);
            lastItemForLine = null;
            lastTeamMemberForLine = null;
        }

        /// <summary>
        /// Builds a three-segment elbow through the horizontal midpoint. Example: member at
        /// (100,50) with width 40 and item at (300,80) with width 60 give xDiff 100 and points
        /// (120,50), (200,50), (200,80), (270,80).
        /// </summary>
        private Vector2[] CalculateLinePoints(RectTransform teamMemberRectTransform, RectTransform itemRectTransform)
        {
            var teamMembervector = (Vector2) teamMemberRectTransform.position;
            var itemvector = (Vector2) itemRectTransform.position;

            var xDiff = (itemvector.x - teamMembervector.x) / 2;

            var v1 = new Vector2(teamMembervector.x + teamMemberRectTransform.sizeDelta.x / 2, teamMembervector.y);
            var v2 = new Vector2(teamMembervector.x + xDiff, teamMembervector.y);
            var v3 = new Vector2(v2.x, itemvector.y);
            var v4 = new Vector2(itemvector.x - itemRectTransform.sizeDelta.x / 2, itemvector.y);

            return new[] {v1, v2, v3, v4};
        }

        /// <summary>
        /// Hooks hover events on every tag currently in the maps; entering draws lines and leaving
        /// clears them.
        /// </summary>
        private void AssignCallbacks()
        {
            foreach (var keyValuePair in teamMemberTags)
            {
                keyValuePair.Value.OnMouseLeft += ClearLines;
                keyValuePair.Value.OnMouseEntered += DrawTeamMemberLine;
            }

            foreach (var keyValuePair in itemTags)
            {
                keyValuePair.Value.OnMouseLeft += ClearLines;
                keyValuePair.Value.OnMouseEntered += DrawAllLinesForItem;
            }
        }

        /// <summary>
        /// Runs in Clear before the maps are nulled, because it iterates them.
        /// </summary>
        private void UnassignCallbacks()
        {
            foreach (var keyValuePair in teamMemberTags)
            {
                if (keyValuePair.Value.OnMouseLeft != null)
                    keyValuePair.Value.OnMouseLeft -= ClearLines;
                if (keyValuePair.Value.OnMouseEntered != null)
                    keyValuePair.Value.OnMouseEntered -= DrawTeamMemberLine;
            }

            foreach (var keyValuePair in itemTags)
            {
                if (keyValuePair.Value.OnMouseLeft != null)
                    keyValuePair.Value.OnMouseLeft -= ClearLines;
                if (keyValuePair.Value.OnMouseEntered != null)
                    keyValuePair.Value.OnMouseEntered -= DrawAllLinesForItem;
            }
        }

        /// <summary>
        /// Scrolling moves the tags, so the last hovered set is redrawn at the new positions.
        /// </summary>
        private void UpdateLines(Vector2 pos)
        {
            if (lastItemForLine != null)
                DrawAllLinesForItem(lastItemForLine);
            if (lastTeamMemberForLine != null)
                DrawTeamMemberLine(lastTeamMemberForLine);
        }
    }
}
