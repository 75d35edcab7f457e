/*
 * Singleton that keeps squad labels in step with campaign progress and with a view-only mode.
 * Labels register here. LockSquadFeaturesByProgress applies both the progress-data locks and the
 * current view-only locks to one label, and SetBlockByOnlyViewMode stores the mode and pushes it
 * to every registered label. Each lock call carries a reason value, so progress locks and
 * view-only locks are set separately on the label.
 */
using System.Collections.Generic;
using com.drarezo.operator112.UI.common;
using com.drarezo.operator112.UI.management;
using UnityEngine;

namespace com.drarezo.operator112.gamelogic {
    public class ProgressController : MonoBehaviourSingleton<ProgressController> {
        private bool viewOnlny;
        private List<NewSquadLabel> listLabel = new List<NewSquadLabel>();
        
        public void AddNewLabel(NewSquadLabel label) {
            // A duplicate is logged but still added. List.Remove drops only the first copy, so a
            // label added twice gets each view-only update twice and needs two removals.
            if (listLabel.Contains(label)) {
                Debug.LogError("you adding secondTime");
            }
            listLabel.Add(label);
        }

        /// <summary>
        /// Does not register the label; only labels passed to AddNewLabel receive later view-only
        /// changes.
        /// </summary>
        public void LockSquadFeaturesByProgress(NewSquadLabel label) {
            ProgressData progressData = LevelDataHelper.GetProgressData();
            label.SetUsableByDispatcherToggleState(progressData.dispatchersUnlocked);
            label.SetLockSquadDelete(progressData.newSquadUnlocked, EButtonInteractableReson.ReasonProgresData);
            label.SetLockVehicleSwap(progressData.vehicleSwapUnlocked, EButtonInteractableReson.ReasonProgresData);
            label.SetLockTeammateSwap(progressData.teamMemberSwapUnlocked, EButtonInteractableReson.ReasonProgresData);
            label.SetLockGearSwap(progressData.gearSwapUnlocked, EButtonInteractableReson.ReasonProgresData);
            
            // Passes the negated flag, so the value is true outside view-only mode, which matches
            // the progress flags that are true when a feature is unlocked.
            label.SetLockSquadDelete(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
            label.SetLockVehicleSwap(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
            label.SetLockTeammateSwap(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
            label.SetLockGearSwap(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
            label.SetLockAddNewMember(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
        }
        public void RemoveFromList(NewSquadLabel label) {
            listLabel.Remove(label);
        }
        public void SetBlockByOnlyViewMode(bool _viewOnlny) {
            viewOnlny = _viewOnlny;
            foreach (var label in listLabel) {
                label.SetLockSquadDelete(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
                label.SetLockVehicleSwap(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
                label.SetLockTeammateSwap(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
                label.SetLockGearSwap(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
                label.SetLockAddNewMember(!viewOnlny,EButtonInteractableReson.ReasonOnlyView);
            }
        }

        
    }
}
